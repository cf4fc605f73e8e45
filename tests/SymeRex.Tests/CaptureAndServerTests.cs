using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecodersHandler;
using MPModel.EventsArgs.Plugins;
using MPModel.Resources;
using SymeRex.Business;
using SymeRex.Controller;
using SymeRex.Model;
using SymeRex.ViewModel;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// Crop files, the server-mode commands and the NAPA analyses, on the paths that touch no WPF
    /// type: the NAPA analysis of a short trace decoded by the decoders manager, the crop-file
    /// conversion, the FAIL answers given before any trace is loaded, and the spy device a capture
    /// names.
    /// </summary>
    [Collection("Decoders manager")]
    public class CaptureAndServerTests
    {
        static CaptureAndServerTests()
        {
            // The host's settings and traces go to a folder of the tests, not the user's own.
            Environment.SetEnvironmentVariable(ProductInfo.HomeVariable, Path.Combine(Path.GetTempPath(), "SymeRex.Tests"));
        }

        /// <summary>
        /// A contactless payment: activation, SELECT answered in one block, then GENERATE AC (ARQC)
        /// answered after a waiting-time extension; the EMV lines give the APDUs the blocks carry.
        /// </summary>
        private const string PaymentTrace = "MPCLSS\n"
                                            + "F;1000;2000;PCD_A;14443;26\n"
                                            + "F;3000;4000;PICC_A;14443;0400\n"
                                            + "F;10000;20000;PCD_A;14443;0200A4040000\n"
                                            + "F;10000;20000;PCD_A;EMVCo;00A4040000\n"
                                            + "F;25000;40000;PICC_A;14443;026F009000\n"
                                            + "F;25000;40000;PICC_A;EMVCo;6F009000\n"
                                            + "F;50000;60000;PCD_A;14443;0380AE800000\n"
                                            + "F;50000;60000;PCD_A;EMVCo;80AE800000\n"
                                            + "F;70000;72000;PICC_A;14443;F201\n"
                                            + "F;80000;82000;PCD_A;14443;F201\n"
                                            + "F;90000;100000;PICC_A;14443;03779000\n"
                                            + "F;90000;100000;PICC_A;EMVCo;779000\n";

        /// <summary>Decodes a plain trace as the viewer does, with the EMVCo interpreters.</summary>
        private static List<CEventBase> Decode(string trace)
        {
            var folder = Path.Combine(Path.GetTempPath(), "napa_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var config = Path.Combine(folder, "configEMVCo.MPIcf");
                File.WriteAllText(config, "<Interpreters entry=\"MPLog\">"
                                          + "<Decoder name=\"14443\" /><Decoder name=\"EMVCo\" />"
                                          + "</Interpreters>");
                var path = Path.Combine(folder, "payment.mplog");
                File.WriteAllText(path, trace);

                var manager = CDecodersManager.DecodersManager;
                manager.LoadDecodersFromXml(config);
                manager.InitDecoders();
                var events = new List<CEventBase>();
                foreach (var decoder in manager.Decoders.Where(d => d != manager.EntryDecoder))
                {
                    decoder.EventToOutputStrategy = new CEventToOutputsStrategy(true, false, (sender, block) => events.AddRange(block.EventList));
                }
                manager.EntryDecoder.EventToOutputStrategy = new CEventToOutputsStrategy();
                manager.EntryDecoder.EntryFileName = path;
                manager.GetDecodedEvents();
                return events;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NapaNamesTheBlocksAfterTheirEmvExchangesAndAddsTheCardResponseTimes()
        {
            var result = NapaAnalyzer.Analyze(Decode(PaymentTrace), CDecodersManager.DecodersManager);
            result.UpdateBlockNamesFromEmv();

            Assert.Equal(new[] { "SELECT", "GENERATE AC" }, result.EmvElements.Select(e => e.Name));
            Assert.Equal(new[]
                         {
                             "REQA", "ATQA", "SELECT (Part 1)", "SELECT (Part 2)",
                             "GENERATE AC (Part 1)", "GENERATE AC (Part 2)", "GENERATE AC (Part 3)", "GENERATE AC (Part 4)"
                         },
                         result.BlockElements.Select(b => b.Name));
            // The card answers SELECT 5 us after the command.
            Assert.Equal(5000, result.BlockElements[3].Fdt);
            // From the end of each command to the end of its answer: 20 us + 40 us.
            Assert.Equal(60000, result.TotalCardResponseTime);
            Assert.True(result.TransactionFound);
            Assert.Equal("ARQC", result.TypeTransaction);
            Assert.False(result.TransactionError);
            Assert.Equal(10000, result.StartDateTransactionDetected);
            Assert.Equal(100000, result.EndDateTransactionDetected);

            var export = Path.GetTempFileName();
            try
            {
                NapaAnalyzer.WriteTimingExport(result, export);
                var lines = File.ReadAllLines(export);
                // Its FDT runs from the end of the reader's S(WTX) answer.
                Assert.Equal("GENERATE AC (Part 4);Baseband;90000;100000;8000", lines[8]);
                Assert.Equal("Total card response time (ns);60000", lines.Last());
            }
            finally
            {
                File.Delete(export);
            }
        }

        [Fact]
        public void NapaStatusWordCheckFailsWhenTheCardAnswersOtherwise()
        {
            var original = Decode(PaymentTrace);
            var compared = Decode(PaymentTrace.Replace("03779000", "03776985").Replace(";779000", ";776985"));
            var result = NapaAnalyzer.Analyze(compared, CDecodersManager.DecodersManager);

            NapaAnalyzer.CheckData(result, original, compared);

            Assert.True(result.TransactionError);
            Assert.False(result.DataCheckStatusWord);
            Assert.Equal("answer 2 (GENERATE AC): 6985 instead of 9000", result.DataCheckDetailStatusWord);
            Assert.False(result.DataCheckAllData);
            Assert.Contains("STATUS_WORD_CHECK=False", NapaAnalyzer.ErrorAnalyzeReply(result));
        }

        [Fact]
        public void TraceInformationShowsTheSpyDeviceThatACaptureNames()
        {
            var device = new DeviceViewModel();
            try
            {
                Decode(PaymentTrace);
                Assert.Null(device.SourceDevice);

                Decode(PaymentTrace.Replace("MPCLSS\n", "MPCLSS;MP007;1.2\n"));
                Assert.Equal("MP007", device.SourceDevice.DeviceName);
                Assert.Equal("1.2", device.SourceDevice.DriverVersion);

                // An MP007 that reports version 0.0 keeps the last known version.
                Decode(PaymentTrace.Replace("MPCLSS\n", "MPCLSS;MP007;0.0\n"));
                Assert.Equal("1.2", device.SourceDevice.DriverVersion);
            }
            finally
            {
                device.Cleanup();
            }
        }

        [Fact]
        public void NapaAnalyseOfAMissingOriginalTraceAnswersFileNotFound()
        {
            // The files are checked before any trace is decoded.
            var analyzer = new NapaAnalyzer(null);
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mplog");

            Assert.Equal("N_ANALYZE FAIL VWR2000 Error mplog file not found", analyzer.NapaTraceErrorAnalyze(missing, false, missing, string.Empty));
            Assert.Equal("N_EXPORT FAIL VWR2000 Error mplog file not found", analyzer.NapaTraceTimingAnalyze(missing, string.Empty, false));
        }
    }
}
