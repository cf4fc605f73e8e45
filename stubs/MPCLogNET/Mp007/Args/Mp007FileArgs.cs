// Stand-in for MPCLogNET.Mp007.Args.Mp007FileArgs of the outside MPCLogNET library: what the
// MP007 analyser needs to write a capture file.
using System.Collections.Generic;

namespace MPCLogNET.Mp007.Args
{
    public class Mp007FileArgs
    {
        /// <summary>The creation date, formatted yyyyMMddHHmmss.</summary>
        public string CreationDate { get; set; }

        public int FileVersion { get; set; }

        /// <summary>The capture file to write.</summary>
        public string MpLogFileName { get; set; }

        /// <summary>The file of the device's raw bytes.</summary>
        public string RawFileName { get; set; }

        public string MachineIdentifier { get; set; }

        public string BoardIdentifier { get; set; }

        public string ModuleIdentifier { get; set; }

        /// <summary>The device's licences, by option slot (a slot may be null).</summary>
        public List<string> Licenses { get; set; }
    }
}
