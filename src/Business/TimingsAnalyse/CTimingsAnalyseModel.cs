/*
 * Holds the state of one timing analysis (the measure format, the statistics, the error report and
 * its selections) and writes it out as fixed-width text or semicolon-separated files. Setting
 * MplogPath to a new value raises MpLogFileChange and then replaces the error results, so error
 * data refers to the current log path. Both exports walk the families of MeasuresFormat in table
 * order. For each family they write its error rows, then its result rows. MeasuresFormat must be
 * set before either export runs. Results may be null, in which case only error rows are written.
 */
using System;
using System.Data;
using System.IO;

namespace SymeRex.Business.TimingsAnalyse
{
    public class CTimingsAnalyseModel
    {
        /// <summary>
        /// Width of the first (name) column in the text export; the other columns are a fixed 30
        /// wide. A name or value must not be longer than its column, because PadLeft throws on a
        /// negative width.
        /// </summary>
        private const int TxtColumnSize = 90;

        /// <summary>
        /// Private backing delegate; subscribers reach it only through the MpLogFileChange
        /// accessors.
        /// </summary>
        private event EventHandler DoMpLogFileChange;

        /// <summary>
        /// Starts as an empty DataSet, so the exports can ask for Tables["ERROR"] without a null
        /// check on the DataSet itself.
        /// </summary>
        private DataSet _errorResults;
        private DataSet _measuresFormat;
        private string _mplogPath;
        private DataSet _results;

        /// <summary>
        /// Only the error results are created here; _measuresFormat and _results stay null until
        /// they are assigned.
        /// </summary>
        public CTimingsAnalyseModel()
        {
            _errorResults = new DataSet();
        }

        public string MplogPath
        {
            get { return _mplogPath; }
            set
            {
                // Because of this equality check, assigning the same path again neither raises the
                // event nor discards the error results.
                if (_mplogPath != value)
                {
                    _mplogPath = value;
                    // Handlers run before ClearResults, so during the event ErrorResults still
                    // holds the previous file's data.
                    if (DoMpLogFileChange != null)
                        DoMpLogFileChange(this, EventArgs.Empty);

                    // Only the error results are reset; Results, MeasuresFormat and the selection
                    // datasets are kept across a path change.
                    ClearResults();
                }

            }
        }

        public string MplogTimeUnit { get; set; }

        public DataSet MeasuresFormat
        {
            get { return _measuresFormat; }
            set { _measuresFormat = value; }
        }

        public DataSet ErrorResults
        {
            get { return _errorResults; }
            set { _errorResults = value; }
        }

        public DataSet Results
        {
            get { return _results; }
            set { _results = value; }
        }

        /// <summary>
        /// Text that replaces the unit "log" in both exports. MplogTimeUnit is a separate property
        /// and is not read in this class.
        /// </summary>
        public string LogTimeUnity { get; set; }

        public DataSet CustomValues { get; set; }

        public DataSet SelectedErrors { get; set; }

        public DataSet SelectedErrorResults { get; set; }

        /// <summary>
        /// The custom accessors forward subscriptions to the private event, so only this class can
        /// raise it.
        /// </summary>
        public event EventHandler MpLogFileChange
        {
            add { DoMpLogFileChange += value; }
            remove { DoMpLogFileChange -= value; }
        }

        /// <summary>
        /// Assigns a new DataSet instead of clearing the old one, so any code still holding the
        /// previous ErrorResults object keeps its data.
        /// </summary>
        private void ClearResults()
        {
            _errorResults = new DataSet();
        }

        /// <summary>
        /// Creates or overwrites pFile after turning '/' into the platform separator. For each
        /// family it writes the family name and its error lines, then, when results exist, the
        /// header (once per file), the family name and its result lines. Each written block ends
        /// with two blank lines.
        /// </summary>
        public void ExportToText(string pFile)
        {

            // FileMode.Create truncates an existing file, so an earlier export to the same path is
            // replaced entirely.
            using (FileStream fs = Alphaleonis.Win32.Filesystem.File.Open(pFile.Replace('/', Path.DirectorySeparatorChar), FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);
                bool sameFamilyHeader = false;
                // Family order comes from the format table; rows whose family is not listed there
                // are never exported.
                foreach (DataRow drFamily in _measuresFormat.Tables["Family"].Rows)
                {
                    // Tables returns null for a missing table name, which is the case right after
                    // construction or a path change.
                    if (_errorResults.Tables["ERROR"] != null)
                    {
                        DataRow[] measures = _errorResults.Tables["ERROR"].Select("FAMILY=" + drFamily["Value"]);
                        if (measures.Length > 0)
                        {
                            sw.WriteLine(drFamily["Name"].ToString());

                            foreach (DataRow meas in measures)
                            {
                                // The error report stores the measure as a decimal number, while
                                // the format table stores it as 8 hex digits, e.g. 16 becomes
                                // "00000010"; it is quoted, as the Value column holds text.
                                DataRow[] drMeasure = _measuresFormat.Tables["Measure"].Select("Family=" + meas["FAMILY"] + " and Value='" + int.Parse(meas["MEASURE"].ToString()).ToString("X8") + "'");
                                if (drMeasure.Length > 0)
                                {
                                    sw.Write(drMeasure[0]["Name"].ToString());
                                    // Pads the name to the column width: a 20-character name gets
                                    // 70 spaces, so the value starts at column 90.
                                    sw.Write(string.Empty.PadLeft(TxtColumnSize - drMeasure[0]["Name"].ToString().Length, ' '));
                                    sw.Write(meas["VALUE"].ToString());
                                    sw.Write(string.Empty.PadLeft(30 - meas["VALUE"].ToString().Length, ' '));
                                    sw.Write(meas["DATE"].ToString());
                                    sw.Write(string.Empty.PadLeft(30 - meas["DATE"].ToString().Length, ' '));
                                    sw.Write(meas["AWAITED"].ToString());
                                    sw.Write(string.Empty.PadLeft(30 - meas["AWAITED"].ToString().Length, ' '));
                                    // A unit of "log" is shown as LogTimeUnity; any other unit
                                    // text is written as stored.
                                    sw.Write(drMeasure[0]["Unit"].ToString() == "log" ? LogTimeUnity : drMeasure[0]["Unit"].ToString());
                                    sw.WriteLine();
                                }
                            }
                            sw.WriteLine();
                            sw.WriteLine();
                        }
                    }
                    // When Results has never been assigned, the export contains only the error
                    // blocks.
                    if (_results != null)
                    {
                        var result = _results.Tables["results"].Select("FamilyId=" + drFamily["Value"]);
                        if (result.Length > 0)
                        {
                            // The header is written once, before the first family that has result
                            // rows; later families reuse it.
                            if (!sameFamilyHeader)
                            {
                                sw.Write("Title");
                                sw.Write(string.Empty.PadLeft(TxtColumnSize - "Title".Length, ' '));
                                sw.Write("Total");
                                sw.Write(string.Empty.PadLeft(30 - "Total".Length, ' '));
                                sw.Write("Min");
                                sw.Write(string.Empty.PadLeft(30 - "Min".Length, ' '));
                                sw.Write("Avg");
                                sw.Write(string.Empty.PadLeft(30 - "Avg".Length, ' '));
                                sw.Write("Max");
                                sw.Write(string.Empty.PadLeft(30 - "Max".Length, ' '));
                                sw.Write("Unit");
                                sw.Write(string.Empty.PadLeft(30 - "Unit".Length, ' '));
                                sameFamilyHeader = true;
                                sw.WriteLine();
                            }

                            // The family name goes on its own line under the shared header, ahead
                            // of that family's rows.
                            sw.WriteLine(drFamily["Name"].ToString());

                            foreach (DataRow res in result)
                            {
                                sw.Write(res["MeasureName"].ToString());
                                sw.Write(string.Empty.PadLeft(TxtColumnSize - res["MeasureName"].ToString().Length, ' '));
                                // The "Total" column holds the sample count.
                                sw.Write(res["SamplesNumber"].ToString());
                                sw.Write(string.Empty.PadLeft(30 - res["SamplesNumber"].ToString().Length, ' '));
                                sw.Write(res["MinValue"].ToString());
                                sw.Write(string.Empty.PadLeft(30 - res["MinValue"].ToString().Length, ' '));
                                sw.Write(res["AvgValue"].ToString());
                                sw.Write(string.Empty.PadLeft(30 - res["AvgValue"].ToString().Length, ' '));
                                sw.Write(res["MaxValue"].ToString());
                                sw.Write(string.Empty.PadLeft(30 - res["MaxValue"].ToString().Length, ' '));
                                sw.Write(res["MeasureUnit"].ToString() == "log" ? LogTimeUnity : res["MeasureUnit"].ToString());
                                sw.WriteLine();
                            }
                            sw.WriteLine();
                            sw.WriteLine();
                        }
                    }
                }

                // Flush pushes buffered text into the file stream; closing the writer also closes
                // that stream, before the using block disposes it.
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Follows the same traversal and block order as ExportToText but writes ';' between fields
        /// instead of padding. Every data row ends with a trailing ';', and values are written
        /// without quoting.
        /// </summary>
        public void ExportToCsv(string pFile)
        {
            using (FileStream fs = Alphaleonis.Win32.Filesystem.File.Open(pFile.Replace('/', Path.DirectorySeparatorChar), FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);
                bool sameFamilyHeader = false;
                foreach (DataRow drFamily in _measuresFormat.Tables["Family"].Rows)
                {
                    if (_errorResults.Tables["ERROR"] != null)
                    {
                        DataRow[] measures = _errorResults.Tables["ERROR"].Select("FAMILY=" + drFamily["Value"]);
                        if (measures.Length > 0)
                        {
                            // Empty fields follow the family name so that the name sits alone in
                            // the first column of a full row.
                            sw.WriteLine(drFamily["Name"] + ";;;;;");

                            foreach (DataRow meas in measures)
                            {
                                // Same decimal-to-8-hex-digit lookup as in the text export, so
                                // error rows join their format entry the same way.
                                DataRow[] drMeasure = _measuresFormat.Tables["Measure"].Select("Family=" + meas["FAMILY"] + " and Value='" + int.Parse(meas["MEASURE"].ToString()).ToString("X8") + "'");
                                if (drMeasure.Length > 0)
                                {
                                    sw.Write(drMeasure[0]["Name"].ToString());
                                    sw.Write(";");
                                    sw.Write(meas["VALUE"].ToString());
                                    sw.Write(";");
                                    sw.Write(meas["DATE"].ToString());
                                    sw.Write(";");
                                    sw.Write(meas["AWAITED"].ToString());
                                    sw.Write(";");
                                    sw.Write(drMeasure[0]["Unit"].ToString() == "log" ? LogTimeUnity : drMeasure[0]["Unit"].ToString());
                                    sw.WriteLine(";");
                                }
                            }
                            // Two rows of empty fields separate one family block from the next,
                            // standing in for the blank lines of the text export.
                            sw.WriteLine(";;;;;;");
                            sw.WriteLine(";;;;;;");
                        }
                    }
                    if (_results != null)
                    {
                        var result = _results.Tables["results"].Select("FamilyId=" + drFamily["Value"]);
                        if (result.Length > 0)
                        {
                            // As in the text export, the header row is written only before the
                            // first family that has results.
                            if (!sameFamilyHeader)
                            {
                                sw.Write("Title");
                                sw.Write(";");
                                sw.Write("Total");
                                sw.Write(";");
                                sw.Write("Min");
                                sw.Write(";");
                                sw.Write("Avg");
                                sw.Write(";");
                                sw.Write("Max");
                                sw.Write(";");
                                sw.Write("Unit");
                                sw.WriteLine(";");
                                sameFamilyHeader = true;
                            }

                            sw.WriteLine(drFamily["Name"] + ";;;;;;");

                            foreach (DataRow res in result)
                            {
                                sw.Write(res["MeasureName"].ToString());
                                sw.Write(";");
                                sw.Write(res["SamplesNumber"].ToString());
                                sw.Write(";");
                                sw.Write(res["MinValue"].ToString());
                                sw.Write(";");
                                sw.Write(res["AvgValue"].ToString());
                                sw.Write(";");
                                sw.Write(res["MaxValue"].ToString());
                                sw.Write(";");
                                sw.Write(res["MeasureUnit"].ToString() == "log" ? LogTimeUnity : res["MeasureUnit"].ToString());
                                sw.WriteLine(";");
                            }
                            sw.WriteLine(";;;;;;");
                            sw.WriteLine(";;;;;;");
                        }
                    }
                }
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
        }
    }
}
