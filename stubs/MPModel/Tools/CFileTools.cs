// Stand-in for MPModel.Tools.CFileTools and CErrorTools of the host's MPModel library: errors are
// appended, with the time, to Errors.log in the base folder (ProductInfo).
using System;
using System.Globalization;
using System.IO;
using MPModel.Resources;

namespace MPModel.Tools
{
    public static class CFileTools
    {
        private const string TraceFileName = "Errors.log";
        private static readonly object _sync = new object();

        public static void TraceError(Exception exception)
        {
            TraceError(exception == null ? string.Empty : exception.ToString());
        }

        /// <summary>
        /// Appends the text to the trace file. A failure to write is ignored: tracing must not
        /// break the caller.
        /// </summary>
        public static void TraceError(string message)
        {
            try
            {
                lock (_sync)
                {
                    File.AppendAllText(Path.Combine(ProductInfo.Instance.GetCommonAppDataPath, TraceFileName),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class CErrorTools
    {
        /// <summary>Traces the exception; also callable as ex.TraceError().</summary>
        public static void TraceError(this Exception exception)
        {
            CFileTools.TraceError(exception);
        }
    }
}
