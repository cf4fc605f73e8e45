// Stand-in for MPModel.Tools.Ini.MPManagerIniFile of the host's MPModel library: the viewer
// switches of the host's ini file. They are read from Host.ini in the base folder (ProductInfo)
// when it exists, as "Key=true|false" lines ([sections] and ;/# comments are skipped). Keys
// absent from the file keep the defaults, which show everything.
using System;
using System.Collections.Generic;
using System.IO;
using MPModel.Resources;

namespace MPModel.Tools.Ini
{
    public class MPManagerIniFile
    {
        private const string IniFileName = "Host.ini";

        private static readonly Lazy<MPManagerIniFile> _instance = new Lazy<MPManagerIniFile>(() => new MPManagerIniFile());

        private readonly Dictionary<string, bool> _switches = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static MPManagerIniFile Instance
        {
            get { return _instance.Value; }
        }

        private MPManagerIniFile()
        {
            var file = Path.Combine(ProductInfo.Instance.GetCommonAppDataPath, IniFileName);
            if (!File.Exists(file))
            {
                return;
            }

            foreach (var rawLine in File.ReadAllLines(file))
            {
                var line = rawLine.Trim();
                int equal = line.IndexOf('=');
                if (equal <= 0 || line.StartsWith(";") || line.StartsWith("#") || line.StartsWith("["))
                {
                    continue;
                }
                bool value;
                if (bool.TryParse(line.Substring(equal + 1).Trim(), out value))
                {
                    _switches[line.Substring(0, equal).Trim()] = value;
                }
            }
        }

        private bool? Read(string key)
        {
            bool value;
            return _switches.TryGetValue(key, out value) ? value : (bool?)null;
        }

        /// <summary>When set, overrides whether each loaded trace is shown; null leaves it to the load.</summary>
        public bool? ViewerDisplayDecoding
        {
            get { return Read("ViewerDisplayDecoding"); }
        }

        public bool ViewerDisplayDetailGrid
        {
            get { return Read("ViewerDisplayDetailGrid") ?? true; }
        }

        public bool ViewerDisplayLowLevel
        {
            get { return Read("ViewerDisplayLowLevel") ?? true; }
        }

        public bool ViewerDisplayHighLevel
        {
            get { return Read("ViewerDisplayHighLevel") ?? true; }
        }

        public bool ViewerDisplayStats
        {
            get { return Read("ViewerDisplayStats") ?? true; }
        }

        public bool ViewerAvticateMinimap
        {
            get { return Read("ViewerAvticateMinimap") ?? true; }
        }

        public bool ViewerRecoveryEventList
        {
            get { return Read("ViewerRecoveryEventList") ?? true; }
        }
    }
}
