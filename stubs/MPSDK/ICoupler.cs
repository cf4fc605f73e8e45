// Stand-in for MPSDK.ICoupler of the outside MPSDK library: a coupler (capture device) that the
// viewer asks for its spy stream.
using System.IO;

namespace MPSDK
{
    public interface ICoupler
    {
        /// <summary>Starts spying and returns the stream of what the device captures.</summary>
        Stream GetSpyStream();

        /// <summary>Stops the spy stream started by GetSpyStream.</summary>
        void StopSpyStream();
    }
}
