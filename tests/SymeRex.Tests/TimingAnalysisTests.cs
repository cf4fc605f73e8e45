/*
 * Runs the timing analysis of CTimingsAnalyseWrapper over the T=0 trace in the test output folder
 * and checks the model it fills. Analyse ties a Controller to a fresh model and calls the wrapper
 * with a limits DataSet. The wrapper writes the measures into Results and returns a report that is
 * read into ErrorResults. Controller opens the protected LoadProtocolValues so tests can get a
 * protocol's Config limits. The tests then compare measure rows, flattened error rows, a limit
 * file saved and reloaded, and the text and CSV exports.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using SymeRex.Business.TimingsAnalyse;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// Timing analysis through CTimingsAnalyseWrapper and the native stand-in engine
    /// (stubs/AnalysisModule), on the T=0 trace TestData/timings_t0.mplog.
    /// </summary>
    public class TimingAnalysisTests
    {
        /// <summary>
        /// The path is resolved against the test assembly's folder, so the trace must be copied
        /// there with the build.
        /// </summary>
        private static readonly string Trace = Path.Combine(AppContext.BaseDirectory, "TestData", "timings_t0.mplog");

        /// <summary>The WPF-free part of the dialog's controller: measure tables and protocol limits.</summary>
        private class Controller : CTimingsAnalysisControllerBase
        {
            /// <summary>
            /// The model's MeasuresFormat tables are readable right after this constructor, which
            /// the measure-table test relies on.
            /// </summary>
            public Controller(CTimingsAnalyseModel model) : base(model) { }

            /// <summary>
            /// Does nothing, because the tests call CTimingsAnalyseWrapper themselves.
            /// </summary>
            public override void LaunchTimingsAnalyse() { }

            public DataSet Limits(string protocol)
            {
                DataSet limits = new DataSet();
                // Fills the given DataSet with the protocol's limits; the tests read its Config
                // table, which has one row per editable measure.
                LoadProtocolValues(limits, protocol);
                return limits;
            }
        }

        /// <summary>Windows only: the export opens its file through AlphaFS, which fails on Linux.</summary>
        private sealed class WindowsFactAttribute : FactAttribute
        {
            public WindowsFactAttribute()
            {
                // Setting Skip in the constructor makes xUnit report every test using this
                // attribute as skipped instead of running it.
                if (!OperatingSystem.IsWindows())
                    Skip = "AlphaFS file calls need Windows";
            }
        }

        private static CTimingsAnalyseModel Analyse(DataSet limits)
        {
            CTimingsAnalyseModel model = new CTimingsAnalyseModel { MplogPath = Trace };
            // The controller is built only for what its constructor does to the model; the
            // instance itself is dropped.
            new Controller(model);
            // Results must exist before the call because the wrapper fills its tables in place.
            model.Results = new DataSet();
            string report = CTimingsAnalyseWrapper.Analyse(Trace, CTimingsAnalyseWrapper.EProtocol.ISO_7816, model.Results, limits);
            Assert.False(string.IsNullOrEmpty(report));
            model.ErrorResults = new DataSet();
            // DataSet.ReadXml(string) reads the returned string as a file name or URL, so the
            // error report arrives as a file.
            model.ErrorResults.ReadXml(report);
            return model;
        }

        private static DataRow Result(CTimingsAnalyseModel model, int family, string name)
        {
            // Picks the single results row of one family id and measure name; Single throws if the
            // name is missing or repeated in that family.
            return model.Results.Tables["results"].Select("FamilyId=" + family).Single(r => (string)r["MeasureName"] == name);
        }

        private static string[] Errors(CTimingsAnalyseModel model)
        {
            // Flattens each ERROR row to six columns joined by spaces; empty AWAITED and SECAWAIT
            // leave trailing spaces that Trim removes, giving e.g. "3 1 63 39000000".
            return model.ErrorResults.Tables["ERROR"].Rows.Cast<DataRow>()
                        .Select(e => string.Join(" ", e["FAMILY"], e["MEASURE"], e["VALUE"], e["DATE"], e["AWAITED"], e["SECAWAIT"]).Trim()).ToArray();
        }

        [Fact]
        public void Analysis_GivesTheMeasuresAndErrorsOfTheFrames()
        {
            // The limits come from the ISO_7816 table, loaded through a second, separate
            // controller and model.
            CTimingsAnalyseModel model = Analyse(new Controller(new CTimingsAnalyseModel()).Limits("ISO_7816"));

            // FamilyName, MeasureName, SamplesNumber, MinValue, MinDate, AvgValue, MaxValue, MaxDate
            object[][] expected =
            {
                new object[] { 0, "SYSTEM", "Character duration", 15u, 1040000.0, 1000000L, 1044000.0, 1100000.0, 42750000L },
                new object[] { 0, "SYSTEM", "ATR duration", 1u, 4790000.0, 1000000L, 4790000.0, 4790000.0, 1000000L },
                new object[] { 1, "T=0", "Character guard time", 7u, 1200000.0, 33700000L, 1250000.0, 1300000.0, 35000000L },
                new object[] { 1, "T=0", "Waiting time", 11u, 1200000.0, 33700000L, 3568181.82, 25250000.0, 30000000L },
                new object[] { 1, "T=0", "Turnaround time", 4u, 1250000.0, 42750000L, 7625000.0, 25250000.0, 30000000L },
            };
            // The row count stops extra measures from passing unseen, since the loop below only
            // looks up the expected ones.
            Assert.Equal(expected.Length, model.Results.Tables["results"].Rows.Count);
            foreach (object[] e in expected)
            {
                DataRow r = Result(model, (int)e[0], (string)e[2]);
                // Skip(1) drops the FamilyId; the remaining eight values are compared with Equals,
                // so their types count too: 15u, 1000000L and 1040000.0 only match a uint count,
                // long dates and double values.
                Assert.Equal(e.Skip(1).ToArray(), new[] { r["FamilyName"], r["MeasureName"], r["SamplesNumber"], r["MinValue"], r["MinDate"], r["AvgValue"], r["MaxValue"], r["MaxDate"] });
            }

            // Limits broken (guard time, turnaround, character duration), then the T=0 error and warning
            Assert.Equal(new[]
                         {
                             "1 1 1200000 33700000 1250000 1000000000",
                             "3 1 63 39000000",
                             "5 1 63 40250000",
                             "1 4 1250000 42750000 1666667 1000000000",
                             "0 1 1100000 42750000 990000 1095000",
                         }, Errors(model));
        }

        [Fact]
        public void MeasureTables_LoadFromTheEmbeddedResources()
        {
            CTimingsAnalyseModel model = new CTimingsAnalyseModel();
            Controller controller = new Controller(model);

            // The family names must come back in this order, including the double spaces after
            // each colon.
            Assert.Equal(new[] { "SYSTEM", "T=0", "T=1", "T=0 :  Errors", "T=1 :  Errors", "T=0 :  Warnings", "T=1 :  Warnings" },
                         model.MeasuresFormat.Tables["Family"].Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            DataRow[] editable = model.MeasuresFormat.Tables["Measure"].Select("IsEditable=1");
            Assert.Equal(8, editable.Length);
            foreach (string protocol in new[] { "ISO_7816", "EMV2000" })
            {
                DataTable config = controller.Limits(protocol).Tables["Config"];
                // One Config row for each editable measure, as the dialog's controller needs.
                Assert.Equal(editable.Length, config.Rows.Count);
                foreach (DataRow m in editable)
                    Assert.Single(config.Select("Family='" + m["Family"] + "' and Measure='" + m["Value"] + "'"));
            }
        }

        [Fact]
        public void LimitFile_SavedAndLoaded_GivesTheSameLimits()
        {
            DataSet limits = new Controller(new CTimingsAnalyseModel()).Limits("ISO_7816");
            // Character guard time down to 1200000 ns: its error goes away.
            limits.Tables["Config"].Select("Family='1' and Measure='00000001'")[0]["Min"] = "1200000";
            // A unique name in the temp folder keeps runs from overwriting each other's limit
            // file.
            string file = Path.Combine(Path.GetTempPath(), "SymeRexLimits_" + Guid.NewGuid().ToString("N") + ".mpAna");
            try
            {
                limits.WriteXml(file);
                DataSet loaded = new DataSet();
                loaded.ReadXml(file);

                // Rows are compared as ';'-joined values in order, so a WriteXml and ReadXml round
                // trip that changed a value or the row order fails.
                Assert.Equal(limits.Tables["Config"].Rows.Cast<DataRow>().Select(r => string.Join(";", r.ItemArray)),
                             loaded.Tables["Config"].Rows.Cast<DataRow>().Select(r => string.Join(";", r.ItemArray)));
                string[] errors = Errors(Analyse(loaded));
                // Of the five errors under the default limits, only the guard-time one (family 1,
                // measure 1) should go, leaving four.
                Assert.Equal(4, errors.Length);
                Assert.DoesNotContain(errors, e => e.StartsWith("1 1 "));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [WindowsFact]
        public void TextExport_WritesTheKnownResults()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Invariant culture makes decimals such as 3568181.82 come out with a dot, as the
            // expected lines assume; the finally block restores the previous culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CTimingsAnalyseModel model = Analyse(new Controller(new CTimingsAnalyseModel()).Limits("ISO_7816"));
            // The export appends this unit to time measures, as the guard time and waiting time
            // lines below show.
            model.LogTimeUnity = "Ns";
            // A measure whose hex id holds a letter, 26 = "0000001A", and one error of it.
            DataRow measure = model.MeasuresFormat.Tables["Measure"].NewRow();
            measure["Family"] = "3";
            measure["Value"] = "0000001A";
            measure["Name"] = "Hex error";
            measure["Unit"] = "byte";
            model.MeasuresFormat.Tables["Measure"].Rows.Add(measure);
            DataRow error = model.ErrorResults.Tables["ERROR"].NewRow();
            error["FAMILY"] = "3";
            // The error refers to the measure by its decimal id while the Measure table holds the
            // hex form, so the export must convert between them to print "Hex error".
            error["MEASURE"] = "26";
            error["VALUE"] = "7";
            error["DATE"] = "41000000";
            model.ErrorResults.Tables["ERROR"].Rows.Add(error);
            string file = Path.Combine(Path.GetTempPath(), "SymeRexTimings_" + Guid.NewGuid().ToString("N") + ".txt");
            string csv = Path.ChangeExtension(file, ".csv");
            try
            {
                model.ExportToText(file);
                string[] lines = File.ReadAllLines(file);
                model.ExportToCsv(csv);
                // CSV fields are separated by ';' and the empty fourth field is kept.
                Assert.Contains("Hex error;7;41000000;;byte;", File.ReadAllLines(csv));
                // Text lines pad the title to 90 characters and each later column to 30; the unit
                // column is unpadded on data lines but padded in the header line below.
                Assert.Contains("Hex error".PadRight(90) + "7".PadRight(30) + "41000000".PadRight(30) + "".PadRight(30) + "byte", lines);

                Assert.Contains("Character guard time".PadRight(90) + "1200000".PadRight(30) + "33700000".PadRight(30) + "1250000".PadRight(30) + "Ns", lines);
                Assert.Contains("Character error".PadRight(90) + "63".PadRight(30) + "39000000".PadRight(30) + "".PadRight(30) + "byte", lines);
                Assert.Contains("Title".PadRight(90) + "Total".PadRight(30) + "Min".PadRight(30) + "Avg".PadRight(30) + "Max".PadRight(30) + "Unit".PadRight(30), lines);
                Assert.Contains("Waiting time".PadRight(90) + "11".PadRight(30) + "1200000".PadRight(30) + "3568181.82".PadRight(30) + "25250000".PadRight(30) + "Ns", lines);
                // A line holding only "T=0" must appear exactly twice in the text export.
                Assert.Equal(2, lines.Count(l => l == "T=0"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
                File.Delete(csv);
            }
        }
    }
}
