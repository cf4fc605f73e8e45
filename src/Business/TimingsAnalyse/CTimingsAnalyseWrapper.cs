/*
 * Runs a timing analysis of a log file through a native analysis library and appends per-measure
 * statistics to a caller's DataSet. Each native entry point is imported from a 32-bit and a 64-bit
 * library, and a small wrapper picks one on every call from Environment.Is64BitProcess. A session
 * follows a fixed order: InitAnalyse with the error-report path, SetProtocol, AddMeasure for the
 * families flagged AddedMeasures, optionally SetGabarit tolerances, ProcessFile, GetMeasure for
 * each measure, and finally CloseAnalyse. Family and measure definitions come from an embedded XML
 * resource, read again on each call. Analyse returns the error-report path on success and an empty
 * string on failure.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using MPModel.Resources;
using MPModel.Tools.Wpf;

namespace SymeRex.Business.TimingsAnalyse
{
    public class CTimingsAnalyseWrapper
    {
        /// <summary>
        /// Every analysis writes its error report to this same file name under the common
        /// application-data folder.
        /// </summary>
        private const string ErrorreportFilename = "TimingsAnalyseErrorReport.xml";

        /// <summary>
        /// The value is cast to byte and handed to native SetProtocol, so changing a number changes
        /// what the library receives.
        /// </summary>
        public enum EProtocol
        {
            ISO_7816 = 1,
            EMV2000 = 3,
            Custom = 4
        }

        /// <summary>
        /// Every import returns a ushort status, and callers treat 0 as success. LPStr marshals
        /// strings as ANSI, so path characters outside the ANSI code page may not reach the library
        /// intact.
        /// </summary>
        [DllImport("AnalysisModule.dll")]
        private static extern ushort InitAnalyse([MarshalAs(UnmanagedType.LPStr)] string pFileOut);

        [DllImport("AnalysisModule64.dll", EntryPoint = "InitAnalyse")]
        private static extern ushort InitAnalyse64([MarshalAs(UnmanagedType.LPStr)] string pFileOut);

        /// <summary>
        /// DllImport loads a library on its first call, so only the one matching the process
        /// bitness has to be present.
        /// </summary>
        private static ushort AnalyseInitAnalyse(string pFileOut)
        {
            return !Environment.Is64BitProcess ? InitAnalyse(pFileOut) : InitAnalyse64(pFileOut);
        }

        [DllImport("AnalysisModule.dll")]
        private static extern ushort SetProtocol(byte protocol);

        [DllImport("AnalysisModule64.dll", EntryPoint = "SetProtocol")]
        private static extern ushort SetProtocol64(byte protocol);

        private static ushort AnalyseSetProtocol(byte protocol)
        {
            return !Environment.Is64BitProcess ? SetProtocol(protocol) : SetProtocol64(protocol);
        }

        /// <summary>
        /// Registers a family together with a mask of extra measures to compute; Analyse builds the
        /// mask from the format resource.
        /// </summary>
        [DllImport("AnalysisModule.dll")]
        private static extern ushort AddMeasure(uint family, uint mask);

        [DllImport("AnalysisModule64.dll", EntryPoint = "AddMeasure")]
        private static extern ushort AddMeasure64(uint family, uint mask);

        private static ushort AnalyseAddMeasure(uint family, uint mask)
        {
            return !Environment.Is64BitProcess ? AddMeasure(family, mask) : AddMeasure64(family, mask);
        }

        [DllImport("AnalysisModule.dll")]
        private static extern ushort ProcessFile(
                                                 [MarshalAs(UnmanagedType.LPStr)] string pFileIn,
                                                 [MarshalAs(UnmanagedType.LPStr)] string pFileOut);

        [DllImport("AnalysisModule64.dll", EntryPoint = "ProcessFile")]
        private static extern ushort ProcessFile64(
                                                    [MarshalAs(UnmanagedType.LPStr)] string pFileIn,
                                                    [MarshalAs(UnmanagedType.LPStr)] string pFileOut);

        private static ushort AnalyseProcessFile(
                                                 string pFileIn,
                                                 string pFileOut)
        {
            return !Environment.Is64BitProcess ? ProcessFile(pFileIn, pFileOut) : ProcessFile64(pFileIn, pFileOut);
        }

        /// <summary>
        /// Fills pResult in place for one family and measure; the status tells whether the values
        /// can be used.
        /// </summary>
        [DllImport("AnalysisModule.dll")]
        private static extern ushort GetMeasure(
                                                uint family,
                                                uint measure,
                                                ref SWrapperResult pResult);

        [DllImport("AnalysisModule64.dll", EntryPoint = "GetMeasure")]
        private static extern ushort GetMeasure64(
                                                   uint family,
                                                   uint measure,
                                                   ref SWrapperResult pResult);

        private static ushort AnalyseGetMeasure(
                                                uint family,
                                                uint measure,
                                                ref SWrapperResult pResult)
        {
            return !Environment.Is64BitProcess ? GetMeasure(family, measure, ref pResult) : GetMeasure64(family, measure, ref pResult);
        }

        /// <summary>
        /// Managed structs use sequential layout, so the field order and types here must match the
        /// native result structure. The fields are written only by the native call through ref.
        /// nbEch is the sample count, and 0 means the measure never occurred.
        /// </summary>
        private struct SWrapperResult
        {
            public readonly double min;
            public readonly long mindate;
            public readonly double max;
            public readonly long maxdate;
            public readonly double avg;
            public readonly uint nbEch;
        }

        [DllImport("AnalysisModule.dll")]
        private static extern ushort CloseAnalyse();

        [DllImport("AnalysisModule64.dll", EntryPoint = "CloseAnalyse")]
        private static extern ushort CloseAnalyse64();

        private static ushort AnalyseCloseAnalyse()
        {
            return !Environment.Is64BitProcess ? CloseAnalyse() : CloseAnalyse64();
        }

        [DllImport("AnalysisModule.dll")]
        private static extern ushort SetGabarit(
                                                uint family,
                                                uint measure,
                                                ref SGabarit pGabarit);


        [DllImport("AnalysisModule64.dll", EntryPoint = "SetGabarit")]
        private static extern ushort SetGabarit64(
                                                   uint family,
                                                   uint measure,
                                                   ref SGabarit pGabarit);

        private static ushort AnalyseSetGabarit(
                                                uint family,
                                                uint measure,
                                                ref SGabarit pGabarit)
        {
            return !Environment.Is64BitProcess ? SetGabarit(family, measure, ref pGabarit) : SetGabarit64(family, measure, ref pGabarit);
        }

        /// <summary>
        /// valeur is never assigned here and stays 0, but it must stay first: it sets the offsets
        /// of TolMin and TolMax in the native layout.
        /// </summary>
        private struct SGabarit
        {
            private readonly double valeur;
            public double TolMin;
            public double TolMax;
        }

        /// <summary>
        /// Runs an analysis with no custom tolerances. Rows are appended to results, so calling it
        /// twice with the same DataSet accumulates rows.
        /// </summary>
        public static string Analyse(string mpLogPath, EProtocol protocole, DataSet results)
        {
            //Load the format of measures (Names, Mask, Units, ...)
            var dsMeasuresFormat = new DataSet();
            dsMeasuresFormat.ReadXml(new StringReader(TimingsAnalyse.Resource.TimingMeasuresFormat));

            //Get the path to export errors measures
            string pathErrorreport = Alphaleonis.Win32.Filesystem.Path.Combine(ProductInfo.Instance.GetCommonAppDataPath, ErrorreportFilename);

            // The result table is created even when initialisation fails, so the caller always
            // gets a "results" table back.
            int res = AnalyseInitAnalyse(pathErrorreport);
            // The structure is added only when the DataSet has no tables at all; a DataSet that
            // already has tables is used as it is.
            if (results.Tables.Count == 0)
                CreateResultDataSetStructure(results);

            if (res == 0)
            {
                if (AnalyseSetProtocol((byte)protocole) == 0)
                {
                    //For each family, add special measures if exists
                    foreach (DataRow drFamily in dsMeasuresFormat.Tables["Family"].Rows)
                    {
                        // bool.Parse accepts only "True" or "False", in any letter case; any other
                        // text in AddedMeasures throws.
                        if (bool.Parse(drFamily["AddedMeasures"].ToString()) == true)
                        {
                            DataRow[] dr = dsMeasuresFormat.Tables["Measure"].Select("Family=" + drFamily["Value"]);
                            // The mask is the sum of the family's hex measure values: 00000001,
                            // 00000002 and 00000004 give 7. The sum equals a bitwise OR only while
                            // each value has a distinct bit.
                            uint measures = 0;
                            // ReSharper disable LoopCanBeConvertedToQuery
                            foreach (DataRow drMeasure in dr)
                                // ReSharper restore LoopCanBeConvertedToQuery
                                measures = measures + uint.Parse(drMeasure["Value"].ToString(), NumberStyles.AllowHexSpecifier);
                            // The status of AddMeasure is not checked, so a rejected family does
                            // not stop the analysis.
                            AnalyseAddMeasure(uint.Parse(drFamily["Value"].ToString()), measures);
                        }
                    }

                    try
                    {
                        // An exception from the native call is shown in a modal box and turned
                        // into failure code 1, so the session is still closed below.
                        res = AnalyseProcessFile(mpLogPath, pathErrorreport);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxTools.ShowModal(ex.Message);
                        res = 1;
                    }

                    if (res == 0)
                    {
                        SWrapperResult mres = new SWrapperResult();
                        //get results
                        foreach (DataRow drFamily in dsMeasuresFormat.Tables["Family"].Rows)
                        {
                            // Families with AddedMeasures set are only registered above; rows are
                            // read back only for families without the flag.
                            if (bool.Parse(drFamily["AddedMeasures"].ToString()) == false)
                            {
                                DataRow[] dr = dsMeasuresFormat.Tables["Measure"].Select("Family=" + drFamily["Value"]);
                                foreach (DataRow drMeasure in dr)
                                {
                                    // mres is reused from one call to the next, so a row is added
                                    // only when the call succeeds and reports at least one sample.
                                    res = AnalyseGetMeasure(uint.Parse(drFamily["Value"].ToString()), uint.Parse(drMeasure["Value"].ToString(), NumberStyles.AllowHexSpecifier), ref mres);
                                    if (mres.nbEch != 0 && res == 0)
                                    {
                                        DataRow drResult = results.Tables["results"].NewRow();
                                        drResult["FamilyId"] = drFamily["Value"];
                                        drResult["FamilyName"] = drFamily["Name"];
                                        // Stored as the decimal form of the hex text, so
                                        // "00000010" becomes 16; the model's exports turn it back
                                        // into 8 hex digits to find the measure.
                                        drResult["MeasureId"] = int.Parse(drMeasure["Value"].ToString(), NumberStyles.AllowHexSpecifier);
                                        drResult["MeasureName"] = drMeasure["Name"];
                                        drResult["MeasureUnit"] = drMeasure["Unit"];
                                        drResult["MeasureDisplayColor"] = drMeasure["Color"];
                                        // Values are rounded to two decimals, while the dates and
                                        // the sample count are copied unchanged.
                                        drResult["MinValue"] = Math.Round(mres.min, 2);
                                        drResult["MinDate"] = mres.mindate;
                                        drResult["AvgValue"] = Math.Round(mres.avg, 2);
                                        drResult["MaxValue"] = Math.Round(mres.max, 2);
                                        drResult["MaxDate"] = mres.maxdate;
                                        drResult["SamplesNumber"] = mres.nbEch;
                                        results.Tables["results"].Rows.Add(drResult);
                                    }
                                }
                            }
                        }
                        // The session is closed before the path is returned, so the next call
                        // starts from InitAnalyse again.
                        AnalyseCloseAnalyse();
                        return pathErrorreport;
                    }
                }
                // A failed protocol or file step closes the session opened above.
                AnalyseCloseAnalyse();
            }

            // An empty string covers every failure: initialisation, protocol selection or file
            // processing.
            return string.Empty;
        }

        /// <summary>
        /// Same session as the first overload, with tolerances from customValues applied before the
        /// file is processed. customValues must contain a "Config" table with Enabled, Min, Max,
        /// Family and Measure columns.
        /// </summary>
        public static string Analyse(string mpLogPath, EProtocol protocole, DataSet results, DataSet customValues)
        {
            //Load the format of measures (Names, Mask, Units, ...)
            var dsMeasuresFormat = new DataSet();
            dsMeasuresFormat.ReadXml(new StringReader(TimingsAnalyse.Resource.TimingMeasuresFormat));

            //Get the path to export errors measures
            string pathErrorreport = Alphaleonis.Win32.Filesystem.Path.Combine(ProductInfo.Instance.GetCommonAppDataPath, ErrorreportFilename);

            int res = AnalyseInitAnalyse(pathErrorreport);
            if (results.Tables.Count == 0)
                CreateResultDataSetStructure(results);

            if (res == 0)
            {
                if (AnalyseSetProtocol((byte)protocole) == 0)
                {
                    //For each family, add special measures if exists
                    foreach (DataRow drFamily in dsMeasuresFormat.Tables["Family"].Rows)
                    {
                        if (bool.Parse(drFamily["AddedMeasures"].ToString()) == true)
                        {
                            DataRow[] dr = dsMeasuresFormat.Tables["Measure"].Select("Family=" + drFamily["Value"]);
                            uint measures = 0;
                            // ReSharper disable LoopCanBeConvertedToQuery
                            foreach (DataRow drMeasure in dr)
                                // ReSharper restore LoopCanBeConvertedToQuery
                                measures = measures + uint.Parse(drMeasure["Value"].ToString(), NumberStyles.AllowHexSpecifier);
                            AnalyseAddMeasure(uint.Parse(drFamily["Value"].ToString()), measures);
                        }
                    }

                    /////add configs
                    var c = new SGabarit();
                    // One SGabarit is reused: each enabled row overwrites both tolerances before
                    // it is passed to SetGabarit.
                    foreach (DataRow drConfig in customValues.Tables["Config"].Rows)
                    {
                        if (bool.Parse(drConfig["Enabled"].ToString()) == true)
                        {
                            // Commas become dots before an invariant-culture parse, so both "1,5"
                            // and "1.5" give 1.5.
                            string minStr = drConfig["Min"].ToString().Replace(',', '.');
                            string maxStr = drConfig["Max"].ToString().Replace(',', '.');
                            c.TolMin = double.Parse(minStr, CultureInfo.InvariantCulture);
                            c.TolMax = double.Parse(maxStr, CultureInfo.InvariantCulture);
                            // Family is parsed as decimal and Measure as hex, matching how measure
                            // values are stored in the format resource.
                            AnalyseSetGabarit(uint.Parse(drConfig["Family"].ToString()), uint.Parse(drConfig["Measure"].ToString(), NumberStyles.AllowHexSpecifier), ref c);
                        }
                    }

                    // SetProtocol is called a second time, after the tolerances are set, and its
                    // status is not checked.
                    AnalyseSetProtocol((byte)protocole);
                    // Unlike the first overload, this call has no try/catch, so an exception from
                    // ProcessFile reaches the caller and CloseAnalyse is not called.
                    res = AnalyseProcessFile(mpLogPath, pathErrorreport);

                    if (res == 0)
                    {
                        SWrapperResult mres = new SWrapperResult();
                        //get results
                        foreach (DataRow drFamily in dsMeasuresFormat.Tables["Family"].Rows)
                        {
                            if (bool.Parse(drFamily["AddedMeasures"].ToString()) == false)
                            {
                                DataRow[] dr = dsMeasuresFormat.Tables["Measure"].Select("Family=" + drFamily["Value"]);
                                foreach (DataRow drMeasure in dr)
                                {
                                    res = AnalyseGetMeasure(uint.Parse(drFamily["Value"].ToString()), uint.Parse(drMeasure["Value"].ToString(), NumberStyles.AllowHexSpecifier), ref mres);
                                    if (mres.nbEch != 0 && res == 0)
                                    {
                                        DataRow drResult = results.Tables["results"].NewRow();
                                        drResult["FamilyId"] = drFamily["Value"];
                                        drResult["FamilyName"] = drFamily["Name"];
                                        drResult["MeasureId"] = int.Parse(drMeasure["Value"].ToString(), NumberStyles.AllowHexSpecifier);
                                        drResult["MeasureName"] = drMeasure["Name"];
                                        drResult["MeasureUnit"] = drMeasure["Unit"];
                                        drResult["MeasureDisplayColor"] = drMeasure["Color"];
                                        drResult["MinValue"] = Math.Round(mres.min, 2);
                                        drResult["MinDate"] = mres.mindate;
                                        drResult["AvgValue"] = Math.Round(mres.avg, 2);
                                        drResult["MaxValue"] = Math.Round(mres.max, 2);
                                        drResult["MaxDate"] = mres.maxdate;
                                        drResult["SamplesNumber"] = mres.nbEch;

                                        results.Tables["results"].Rows.Add(drResult);
                                    }
                                }
                            }
                        }
                        AnalyseCloseAnalyse();
                        return pathErrorreport;
                    }
                }
                AnalyseCloseAnalyse();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string for any input, without reading either argument.
        /// </summary>
        public static string AnalyseWithCustomConfig(string mpLogPath, DataSet config)
        {
            return string.Empty;
        }

        /// <summary>
        /// Defines the "results" table schema that both Analyse overloads fill and that the model's
        /// exports read. Columns given without a type hold strings.
        /// </summary>
        private static void CreateResultDataSetStructure(DataSet results)
        {
            DataTable dataTable = new DataTable("results");
            dataTable.Columns.Add("FamilyId", typeof(int));
            dataTable.Columns.Add("FamilyName");
            dataTable.Columns.Add("MeasureId", typeof(int));
            dataTable.Columns.Add("MeasureName");
            dataTable.Columns.Add("MeasureUnit");
            dataTable.Columns.Add("MeasureDisplayColor", typeof(string));
            dataTable.Columns.Add("MinValue", typeof(double));
            dataTable.Columns.Add("MinDate", typeof(long));
            dataTable.Columns.Add("AvgValue", typeof(double));
            dataTable.Columns.Add("MaxValue", typeof(double));
            dataTable.Columns.Add("MaxDate", typeof(long));
            dataTable.Columns.Add("SamplesNumber", typeof(uint));

            results.Tables.Add(dataTable);
        }
    }
}
