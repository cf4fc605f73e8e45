using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DecodeUtils;
using DecodeUtils.Events;
using DecoderISO14443_3;
using DecodersHandler;
using DecodersHandler.Messages;
using MPModel.Resources;
using MPModel.Tools;
using SymeRex.Business;
using SymeRex.ViewerEventArgs;

namespace SymeRex.Controller
{
    /// <summary>
    /// The NAPA analyses of the server mode (VIEWER N_ANALYZE and VIEWER N_EXPORT) of a contactless
    /// payment trace. The trace is decoded through the viewer; the frames of the ISO 14443 decoders
    /// become the block elements and the EMV commands with their card answers the EMV exchange
    /// elements of a NapaAnalyzeResult. Dates and times are those of the trace (ns).
    /// </summary>
    public class NapaAnalyzer
    {
        /// <summary>Longest wait for a trace to be decoded, as the other server-mode commands.</summary>
        private const int LoadTimeout = 100 * 1000;

        /// <summary>Instruction byte of GENERATE AC, the command that ends a transaction.</summary>
        private const byte GenerateAcInstruction = 0xAE;

        private const string NormalStatusWord = "9000";

        private readonly CViewerControllerBase _controller;

        /// <summary>An EMV command and the card's answer to it (null when the card did not answer).</summary>
        private class EmvExchange
        {
            public CEventBase Command;
            public CEventBase Answer;
        }

        public NapaAnalyzer(CViewerControllerBase controller)
        {
            _controller = controller;
        }

        #region Server-mode commands

        /// <summary>
        /// N_ANALYZE: finds the transaction of the trace (its GENERATE AC exchange), the cryptogram
        /// asked for and the errors. With original, the card's answers of compare (of the trace when
        /// compare is empty) are checked against those of original: status words, then all data.
        /// </summary>
        public object NapaTraceErrorAnalyze(string path, bool display, string original, string compare)
        {
            if ((!string.IsNullOrEmpty(original) && !File.Exists(original)) || (!string.IsNullOrEmpty(compare) && !File.Exists(compare)))
            {
                return "N_ANALYZE" + ' ' + "FAIL" + ' ' + "VWR2000" + ' ' + string.Format("Error {0} file not found", "mplog");
            }

            // The reference traces are decoded first, so the analysed trace is the one left in the viewer.
            List<CEventBase> originalEvents = null;
            List<CEventBase> compareEvents = null;
            if (!string.IsNullOrEmpty(original))
            {
                originalEvents = Decode(original, false);
                compareEvents = string.IsNullOrEmpty(compare) ? null : Decode(compare, false);
            }
            var events = Decode(path, display);
            if (events == null || (!string.IsNullOrEmpty(original) && originalEvents == null) || (!string.IsNullOrEmpty(compare) && compareEvents == null))
            {
                return "N_ANALYZE" + ' ' + "FAIL" + ' ' + "VWR2100" + ' ' + string.Format("Error while loading the {0} file ", "mplog");
            }

            var result = Analyze(events, _controller.DecodersManager);
            if (originalEvents != null)
            {
                CheckData(result, originalEvents, compareEvents ?? events);
            }
            return ErrorAnalyzeReply(result);
        }

        /// <summary>
        /// N_EXPORT: writes the block elements of the trace (the loaded one when path is empty), named
        /// after the EMV exchanges they carry, with their dates and FDT, and the total card response
        /// time, to exportPath (by default a .csv beside the trace).
        /// </summary>
        public object NapaTraceTimingAnalyze(string path, string exportPath, bool display)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = _controller.GetTraceName();
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return "N_EXPORT" + ' ' + "FAIL" + ' ' + "VWR2000" + ' ' + string.Format("Error {0} file not found", "mplog");
            }

            var events = Decode(path, display);
            if (events == null)
            {
                return "N_EXPORT" + ' ' + "FAIL" + ' ' + "VWR2100" + ' ' + string.Format("Error while loading the {0} file ", "mplog");
            }

            var result = Analyze(events, _controller.DecodersManager);
            result.UpdateBlockNamesFromEmv();
            try
            {
                if (string.IsNullOrEmpty(exportPath))
                {
                    exportPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".csv");
                }
                WriteTimingExport(result, exportPath);
                return "N_EXPORT" + ' ' + "DONE";
            }
            catch (Exception)
            {
                return "N_EXPORT" + ' ' + "FAIL" + ' ' + "VWR4100" + ' ' + "Error while generating export file";
            }
        }

        #endregion

        #region Decoding

        /// <summary>
        /// Loads the trace as the EXPORT commands do, shown in the viewer or not, and returns the
        /// events of its protocol decoders; null when the load failed or did not end in time.
        /// </summary>
        private List<CEventBase> Decode(string path, bool display)
        {
            if (_controller.DecodersManager.InterpretersLoadedState == CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
            {
                _controller.LoadDecodersFromConfig();
            }

            var events = new List<CEventBase>();
            var receive = new CSerializableDictionary<string, CEventToOutputsStrategy.CEventDecodedHandler>();
            foreach (var decoder in _controller.Decoders.Where(d => d != _controller.EntryDecoder))
            {
                receive[decoder.Name] = (sender, block) =>
                {
                    lock (events)
                    {
                        events.AddRange(block.EventList);
                    }
                };
            }

            var loadFinished = new AutoResetEvent(false);
            var loadError = false;
            EventHandler<FinishedLoadTraceEventArgs> onLoadTraceFinished = (sender, args) =>
            {
                loadError = args.Error;
                loadFinished.Set();
            };
            _controller.LoadTraceFinished += onLoadTraceFinished;
            _controller.Plugin.LoadPluginFile(new LoadInViewerMessage { FilePath = path, ShowInViewer = display, Receive = receive });
            var finished = loadFinished.WaitOne(LoadTimeout);
            _controller.LoadTraceFinished -= onLoadTraceFinished;

            return finished && !loadError ? events : null;
        }

        #endregion

        #region Analysis

        /// <summary>
        /// Fills a result from the decoded events: ISO 14443 frames are baseband blocks, EMV
        /// commands with their answers are exchanges. The card response time of an exchange runs from
        /// the end of the command to the end of the answer. The transaction is found at a GENERATE AC
        /// exchange (its P1 gives the cryptogram asked for: AAC, TC or ARQC) and spans from the first
        /// exchange; an error frame, or a GENERATE AC not answered with 9000, is a transaction error.
        /// </summary>
        internal static NapaAnalyzeResult Analyze(IEnumerable<CEventBase> events, CDecodersManager decoders)
        {
            var result = new NapaAnalyzeResult();
            var sorted = events.OrderBy(e => e.EventDate).ToList();

            var baseBand = C14443Type.Get14443TypeLabel(C14443Type.E14443Type.BaseBand);
            foreach (var block in sorted.Where(IsBlock))
            {
                result.BlockElements.Add(new NapaBlockElement
                {
                    Name = NameOf(block),
                    BlockType = baseBand,
                    StartDate = block.EventDate,
                    EndDate = block.EventDateEnd,
                    Fdt = FdtOf(block, decoders)
                });
            }

            foreach (var exchange in EmvExchanges(sorted))
            {
                var end = (exchange.Answer ?? exchange.Command).EventDateEnd;
                result.EmvElements.Add(new NapaBlockElement
                {
                    Name = NameOf(exchange.Command),
                    BlockType = exchange.Command.DecoderName,
                    StartDate = exchange.Command.EventDate,
                    EndDate = end,
                    Fdt = exchange.Answer == null ? 0 : FdtOf(exchange.Answer, decoders)
                });
                result.TotalCardResponseTime += end - exchange.Command.EventDateEnd;

                var command = exchange.Command.ReadData(0, exchange.Command.NBBytes);
                if (command.Length >= 3 && command[1] == GenerateAcInstruction)
                {
                    result.TransactionFound = true;
                    result.TypeTransaction = CryptogramType(command[2]);
                    result.StartDateTransactionDetected = result.EmvElements[0].StartDate;
                    result.EndDateTransactionDetected = end;
                    result.TransactionError |= StatusWordOf(exchange.Answer) != NormalStatusWord;
                }
            }

            result.TransactionError |= sorted.Where(e => IsBlock(e) || IsEmv(e)).Any(IsError);
            return result;
        }

        /// <summary>
        /// Checks the card's EMV answers, one by one, against those of the original trace.
        /// </summary>
        internal static void CheckData(NapaAnalyzeResult result, IEnumerable<CEventBase> originalEvents, IEnumerable<CEventBase> comparedEvents)
        {
            var expected = EmvExchanges(originalEvents.OrderBy(e => e.EventDate)).Where(x => x.Answer != null).ToList();
            var found = EmvExchanges(comparedEvents.OrderBy(e => e.EventDate)).Where(x => x.Answer != null).ToList();
            if (expected.Count != found.Count)
            {
                var detail = string.Format(CultureInfo.InvariantCulture, "{0} card answers instead of {1}", found.Count, expected.Count);
                result.DataCheckStatusWord = false;
                result.DataCheckDetailStatusWord = detail;
                result.DataCheckAllData = false;
                result.DataCheckDetailAllData = detail;
            }

            for (var i = 0; i < Math.Min(expected.Count, found.Count); i++)
            {
                var label = string.Format(CultureInfo.InvariantCulture, "answer {0} ({1})", i + 1, NameOf(found[i].Command));
                var statusWord = StatusWordOf(found[i].Answer);
                var expectedStatusWord = StatusWordOf(expected[i].Answer);
                if (statusWord != expectedStatusWord)
                {
                    result.DataCheckStatusWord = false;
                    result.DataCheckDetailStatusWord = AddDetail(result.DataCheckDetailStatusWord, label + ": " + statusWord + " instead of " + expectedStatusWord);
                }
                if (!found[i].Answer.ReadData(0, found[i].Answer.NBBytes).SequenceEqual(expected[i].Answer.ReadData(0, expected[i].Answer.NBBytes)))
                {
                    result.DataCheckAllData = false;
                    result.DataCheckDetailAllData = AddDetail(result.DataCheckDetailAllData, label + " differs");
                }
            }
        }

        /// <summary>
        /// The N_ANALYZE answer: "N_ANALYZE DONE" then the results as NAME=value, details in quotes.
        /// </summary>
        internal static string ErrorAnalyzeReply(NapaAnalyzeResult result)
        {
            var reply = "N_ANALYZE" + ' ' + "DONE"
                        + " TRANSACTION_FOUND=" + result.TransactionFound
                        + " TRANSACTION_TYPE=" + result.TypeTransaction
                        + " TRANSACTION_ERROR=" + result.TransactionError
                        + " TRANSACTION_START=" + Ns(result.StartDateTransactionDetected)
                        + " TRANSACTION_END=" + Ns(result.EndDateTransactionDetected)
                        + " CARD_RESPONSE_TIME=" + Ns(result.TotalCardResponseTime)
                        + " STATUS_WORD_CHECK=" + result.DataCheckStatusWord
                        + " DATA_CHECK=" + result.DataCheckAllData;
            if (!result.DataCheckStatusWord)
            {
                reply += " STATUS_WORD_DETAIL=\"" + result.DataCheckDetailStatusWord + "\"";
            }
            if (!result.DataCheckAllData)
            {
                reply += " DATA_DETAIL=\"" + result.DataCheckDetailAllData + "\"";
            }
            return reply;
        }

        /// <summary>
        /// The N_EXPORT file: one row per block element, then the total card response time, in the
        /// CSV separator of the exports.
        /// </summary>
        internal static void WriteTimingExport(NapaAnalyzeResult result, string exportPath)
        {
            var separator = CPersistentContext.ExportViewerCsvSeparator;
            var lines = new List<string> { string.Join(separator, "Name", "Type", "Start (ns)", "End (ns)", "FDT (ns)") };
            lines.AddRange(result.BlockElements.Select(b => string.Join(separator, b.Name, b.BlockType, Ns(b.StartDate), Ns(b.EndDate), Ns(b.Fdt))));
            lines.Add(string.Join(separator, "Total card response time (ns)", Ns(result.TotalCardResponseTime)));
            File.WriteAllLines(exportPath, lines);
        }

        private static List<EmvExchange> EmvExchanges(IEnumerable<CEventBase> sortedEvents)
        {
            var exchanges = new List<EmvExchange>();
            foreach (var emvEvent in sortedEvents.Where(IsEmv))
            {
                if (!emvEvent.IsCard())
                {
                    exchanges.Add(new EmvExchange { Command = emvEvent });
                }
                else if (exchanges.Count > 0 && exchanges[exchanges.Count - 1].Answer == null)
                {
                    exchanges[exchanges.Count - 1].Answer = emvEvent;
                }
            }
            return exchanges;
        }

        private static bool IsBlock(CEventBase e)
        {
            return e.DecoderName != null && e.DecoderName.Contains("14443");
        }

        private static bool IsEmv(CEventBase e)
        {
            return e.DecoderName != null && e.DecoderName.IndexOf("EMV", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsError(CEventBase e)
        {
            return !string.IsNullOrWhiteSpace(e.ErrorString) && e.ErrorString != "None";
        }

        private static string NameOf(CEventBase e)
        {
            return e.EventType != null ? e.EventType.EventType : e.ShortTitle;
        }

        private static double FdtOf(CEventBase e, CDecodersManager decoders)
        {
            var decoder = decoders.GetDecoder(e.DecoderName);
            return (decoder == null ? null : decoder.GetFdtTiming(e)) ?? 0;
        }

        /// <summary>The last two bytes of a card answer as hex; empty when there is no answer.</summary>
        private static string StatusWordOf(CEventBase answer)
        {
            var data = answer == null ? new byte[0] : answer.ReadData(0, answer.NBBytes);
            return data.Length < 2 ? string.Empty : BitConverter.ToString(data, data.Length - 2).Replace("-", "");
        }

        /// <summary>Reference control parameter (P1 bits 8-7) of GENERATE AC.</summary>
        private static string CryptogramType(byte p1)
        {
            switch (p1 & 0xC0)
            {
                case 0x00:
                    return "AAC";
                case 0x40:
                    return "TC";
                case 0x80:
                    return "ARQC";
                default:
                    return "RFU";
            }
        }

        private static string AddDetail(string details, string detail)
        {
            return string.IsNullOrEmpty(details) ? detail : details + ", " + detail;
        }

        private static string Ns(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
