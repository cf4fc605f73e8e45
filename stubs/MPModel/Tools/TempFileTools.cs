// Stand-in for MPModel.Tools.TempFileTools of the host's MPModel library.
using System.IO;

namespace MPModel.Tools
{
    public static class TempFileTools
    {
        /// <summary>Creates an empty temporary file and returns its path.</summary>
        public static string GetTempFileName()
        {
            return Path.GetTempFileName();
        }
    }
}
