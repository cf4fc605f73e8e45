// Stand-in for MPModel.Resources.ProductInfo of the host's MPModel library: where the host keeps
// its data. One base folder, moved by the SYMEREX_HOME environment variable.
using System;
using System.IO;

namespace MPModel.Resources
{
    public class ProductInfo
    {
        /// <summary>Environment variable that moves the base folder.</summary>
        public const string HomeVariable = "SYMEREX_HOME";

        private static readonly ProductInfo _instance = new ProductInfo();

        public static ProductInfo Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The base folder of the host's data: $SYMEREX_HOME when set, otherwise "SymeRex" in the
        /// user's local application data. It is created when first asked for.
        /// </summary>
        public string GetCommonAppDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(HomeVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SymeRex");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
