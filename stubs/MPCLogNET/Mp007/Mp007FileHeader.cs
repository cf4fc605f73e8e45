// Stand-in for MPCLogNET.Mp007.Mp007FileHeader of the outside MPCLogNET library: the header record
// in front of the trace of an MP007 capture file (see Mp007OutputStream).
using System.Collections.Generic;

namespace MPCLogNET.Mp007
{
    public class Mp007FileHeader
    {
        public int FileVersion { get; set; }

        /// <summary>The licences of the device, sealed with the file's key from version 2 on.</summary>
        public List<string> Licenses { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>The creation date, formatted yyyyMMddHHmmss.</summary>
        public string CreationDate { get; set; }
    }
}
