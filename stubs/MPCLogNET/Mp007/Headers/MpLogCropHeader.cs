// Stand-in for MPCLogNET.Mp007.Headers.MpLogCropHeader of the outside MPCLogNET library: the
// header record in front of the saved high-level events of a crop file (see Mp007OutputStream).
namespace MPCLogNET.Mp007.Headers
{
    public class MpLogCropHeader
    {
    }
}
