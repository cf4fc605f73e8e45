/*
 * Checks the statistics, trace information and filter view models by feeding them hand-built event
 * blocks and reading back their rows, text and properties. Frame and Block assemble events for one
 * decoder name, and Count adds up the rows of one event type. The decoder and trace view models
 * read their decoder from the shared decoders manager, so LoadDecoder must run before they are
 * built. The class sits in the "Decoders manager" collection, so xUnit never runs it in parallel
 * with other tests of that collection, since they share that manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecodersHandler;
using MPModel.Enums;
using SymeRex.Business.Statistiques;
using SymeRex.ViewModel;
using SymeRex.ViewModel.Statistiques;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// Statistics, errors, trace information and filter and trigger, through their view models that
    /// run without WPF. The events are built by hand, with no timings, so no decoder computes an FDT.
    /// </summary>
    [Collection("Decoders manager")]
    public class StatisticsTests
    {
        /// <summary>
        /// Single decoder name used by every frame and block and written into the temporary
        /// configuration, so GetDecoder finds the same decoder the events point to.
        /// </summary>
        private const string Decoder = "14443";

        /// <summary>
        /// Builds one event with its type, sender, start and end dates and byte count; the byte
        /// count defaults to 1.
        /// </summary>
        private static CEventBase Frame(string type, ESender sender, double start, double end, int bytes = 1, string error = null)
        {
            var frame = new CEventBase
            {
                DecoderName = Decoder,
                EventType = new CEventType { EventType = type },
                Direction = sender,
                EventDate = start,
                EventDateEnd = end,
                NBBytes = bytes
            };
            // A value node with a status is attached only when an error name is passed, so plain
            // frames carry no status.
            if (error != null)
            {
                frame.ValueNode = new CEventNode { ShortValue = "ATQA", EventNodeStatus = new CEventNodeStatus { StatusName = error, StatusDescription = "bad CRC" } };
            }
            return frame;
        }

        /// <summary>
        /// Because the frames come through params, an entry may be null, as the null-event test
        /// passes.
        /// </summary>
        private static CEventBlock Block(params CEventBase[] frames)
        {
            return new CEventBlock { DecoderName = Decoder, EventList = frames.ToList() };
        }

        /// <summary>
        /// Sums the Count of every row of the given type rather than taking one row, so several
        /// rows of one type add up; with no matching row it gives 0.
        /// </summary>
        private static int Count(IEnumerable<StatisticRowViewModel> rows, string eventType)
        {
            return rows.Where(row => row.Event == eventType).Sum(row => row.Count);
        }

        /// <summary>The decoder view models take their decoder from the manager's configuration.</summary>
        private static CDecoder LoadDecoder()
        {
            // A GUID in "N" form gives a fresh file name on each call, so no earlier file is
            // reused.
            var path = Path.Combine(Path.GetTempPath(), "stats_" + Guid.NewGuid().ToString("N") + ".MPIcf");
            // Writes one decoder with display and stats enabled, which is why DecoderVisibility is
            // expected to be true.
            File.WriteAllText(path, "<Interpreters entry=\"MPLog\"><Decoder name=\"" + Decoder + "\" fullDuplex=\"false\" display=\"true\" stats=\"true\" /></Interpreters>");
            // The finally block removes the temporary file even when loading throws.
            try
            {
                CDecodersManager.DecodersManager.LoadDecodersFromXml(path);
            }
            finally
            {
                File.Delete(path);
            }
            return CDecodersManager.DecodersManager.GetDecoder(Decoder);
        }

        [Fact]
        public void BlocksAfterAFilterGoToTheWholeRows()
        {
            var analyser = new StatisticAnalyser();
            analyser.ProcessDataBlock(Block(Frame("REQA", ESender.PCD_A, 0, 10)));
            // FilterEventDate returns its own rows for 0 to 20, holding the frame at 0 to 10.
            var filtered = analyser.FilterEventDate(0, 20);

            analyser.ProcessDataBlock(Block(Frame("REQA", ESender.PCD_A, 100, 110)));

            // The later block at 100 to 110 goes only to the whole rows: 2 there, while the
            // filtered rows stay at 1.
            Assert.Equal(2, Count(analyser.StatisticRowViewModels, "REQA"));
            Assert.Equal(1, Count(filtered, "REQA"));
        }

        [Fact]
        public void DecoderRowsFollowTheCursorWindow()
        {
            var decoder = new DecoderViewModel(LoadDecoder());
            decoder.ProcessData(Block(
                Frame("REQA", ESender.PCD_A, 0, 10),
                Frame("REQA", ESender.PCD_A, 20, 30),
                Frame("ATQA", ESender.PICC_A, 40, 50)));

            Assert.Equal(Decoder, decoder.DecoderName);
            Assert.True(decoder.DecoderVisibility);
            // The window 15 to 55 holds the frames at 20 to 30 and 40 to 50, and leaves out the
            // REQA at 0 to 10, giving one REQA and one ATQA.
            decoder.FilterEventStatDate(15, 55);

            Assert.Equal(1, Count(decoder.StatisticRowViewModels, "REQA"));
            Assert.Equal(1, Count(decoder.StatisticRowViewModels, "ATQA"));
        }

        [Fact]
        public void WholeTraceAfterTwoCursorWindowsRestoresTheWholeRows()
        {
            var decoder = new DecoderViewModel(LoadDecoder());
            decoder.ProcessData(Block(
                Frame("REQA", ESender.PCD_A, 0, 10),
                Frame("REQA", ESender.PCD_A, 20, 30),
                Frame("REQA", ESender.PCD_A, 40, 50)));

            // Each window alone holds one REQA (20 to 30, then 40 to 50), so removing the filter
            // must give back all 3 rather than the last window's rows.
            decoder.FilterEventStatDate(15, 35);
            decoder.FilterEventStatDate(35, 55);
            decoder.RemoveFilterEventStatDate();

            Assert.Equal(3, Count(decoder.StatisticRowViewModels, "REQA"));
        }

        [Fact]
        public void WholeTraceWithNoCursorWindowKeepsTheRows()
        {
            var decoder = new DecoderViewModel(LoadDecoder());
            decoder.ProcessData(Block(Frame("REQA", ESender.PCD_A, 0, 10)));

            // Removing a filter when none was set must leave the rows in place rather than clear
            // them.
            decoder.RemoveFilterEventStatDate();

            Assert.NotNull(decoder.StatisticRowViewModels);
            Assert.Equal(1, Count(decoder.StatisticRowViewModels, "REQA"));
        }

        [Fact]
        public void DecoderRowsReplacedByABlockAreNotified()
        {
            var decoder = new DecoderViewModel(LoadDecoder());
            var changed = new List<string>();
            // Records every property name raised, so the test sees whether the rows were replaced
            // with a notification.
            decoder.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            decoder.ProcessData(Block(Frame("REQA", ESender.PCD_A, 0, 10)));

            Assert.Contains(nameof(DecoderViewModel.StatisticRowViewModels), changed);
            Assert.Equal(1, Count(decoder.StatisticRowViewModels, "REQA"));
        }

        [Fact]
        public void TraceInformationCountsEventsBytesAndDuration()
        {
            // Only loads the decoder into the manager, so the trace view model can select it.
            LoadDecoder();
            var traceInfo = new TraceInfoViewModel();

            // Bytes are 5 + 2 + 7 = 14, split into card 2 + 7 = 9 and reader 5. The one
            // retransmission counted is on the card side, and the duration runs from the first
            // start, 1000, to the last end, 5000, giving 4000 ns.
            traceInfo.AddEventBlock(Block(
                Frame("I-BLOCK", ESender.PCD_A, 1000, 2000, 5),
                Frame("S(WTX)", ESender.PICC_A, 2500, 3000, 2),
                Frame("I-BLOCK", ESender.PICC_A, 4000, 5000, 7)));

            Assert.Equal(Decoder, traceInfo.DecoderSelected);
            Assert.Equal(3, traceInfo.TraceInfo.EventNumberTrace);
            Assert.Equal("14 bytes (Card: 9 bytes, Reader: 5 bytes)", traceInfo.TraceInfo.DataTransferred);
            Assert.Equal("1 (Card: 1, Reader: 0)", traceInfo.TraceInfo.Retransmission);
            Assert.Equal("4,000 ns", traceInfo.TraceInfo.DurationTraceString);
            traceInfo.Cleanup();
        }

        [Fact]
        public void StatisticsAndTraceInformationSkipANullEventOfTheBlock()
        {
            var decoder = new DecoderViewModel(LoadDecoder());
            var traceInfo = new TraceInfoViewModel();
            // The leading null entry must be skipped by both consumers. That leaves 2 events and 5
            // + 7 = 12 bytes.
            var block = Block(
                null,
                Frame("I-BLOCK", ESender.PCD_A, 1000, 2000, 5),
                Frame("I-BLOCK", ESender.PICC_A, 4000, 5000, 7));

            decoder.ProcessData(block);
            traceInfo.AddEventBlock(block);

            Assert.Equal(2, Count(decoder.StatisticRowViewModels, "I-BLOCK"));
            Assert.Equal(2, traceInfo.TraceInfo.EventNumberTrace);
            Assert.Equal("12 bytes (Card: 7 bytes, Reader: 5 bytes)", traceInfo.TraceInfo.DataTransferred);
            traceInfo.Cleanup();
        }

        [Fact]
        public void FilterHoldsFramesAndTriggerSettings()
        {
            var filter = new FilterAndTriggerViewModel();
            // Both lists go under the same decoder name, so one protocol holds three frames.
            filter.AddListOfReaderFrameInFilter(Decoder, new List<string> { "REQA", "WUPA" });
            filter.AddListOfCardFrameInFilter(Decoder, new List<string> { "ATQA" });

            // The first click unchecks every frame of every protocol.
            filter.ResetfilterConfigurationCommand.Execute(null);
            var protocol = Assert.Single(filter.ProtocolFilterList);
            Assert.All(protocol.ReaderFilterFrames.Concat(protocol.CardFilterFrames), frame => Assert.False(frame.Value));
            // After unchecking, the button text offers the opposite action.
            Assert.Equal("Check all frames", filter.CheckUnchecked);

            filter.SelectConditionTrigger = ETriggerCondition.FIELD.Name();
            // Setting the byte trigger makes the view model compute a mask of its own, and the
            // test expects "FFFF" for this pattern.
            filter.ByteTrigger = "12*34";
            Assert.Equal(ETriggerCondition.FIELD, filter.TriggerCondition);
            Assert.Equal("FFFF", filter.MaskTrigger);
        }

        [Fact]
        public void FilterTakesFramesFromEitherSideOfANewProtocol()
        {
            var filter = new FilterAndTriggerViewModel();
            filter.AddReaderFrameInFilter("A", "REQA");
            filter.AddCardFrameInFilter("B", "ATQA");
            // Protocols A and C get reader frames only and B a card frame only, so each has one
            // empty side.
            filter.AddReaderFrameInFilter("C", "WUPA");

            // Check/uncheck all reaches a protocol that has frames on one side only.
            filter.ResetfilterConfigurationCommand.Execute(null);
            // Frames added after the reset go to the protocol's empty side under their own key.
            filter.AddCardFrameInFilter("A", "ATQA");
            filter.AddReaderFrameInFilter("B", "REQA");

            Assert.Equal(new[] { "ATQA" }, filter.ProtocolFilterList[0].CardFilterFrames.Select(f => f.Key));
            Assert.Equal(new[] { "REQA" }, filter.ProtocolFilterList[1].ReaderFilterFrames.Select(f => f.Key));
            // C's WUPA was unchecked by the reset and stays unchecked.
            Assert.False(filter.ProtocolFilterList[2].ReaderFilterFrames[0].Value);
        }

        [Fact]
        public void FilterConditionSetInCodeIsShownByItsBindings()
        {
            // As when a saved filter is loaded.
            var filter = new FilterAndTriggerViewModel();
            var changed = new List<string>();
            filter.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Setting the condition in code must raise PropertyChanged under the bound property's
            // name, so the view shows it.
            filter.SelectConditionTrigger = ETriggerCondition.FIELD.Name();

            Assert.Contains("SelectConditionTrigger", changed);
        }

        [Fact]
        public void FilterCopyKeepsWhatWasSetBeforeTheDialogEdits()
        {
            // The copy the dialog falls back to on cancel must hold the mask the user set, and the
            // frames and triggers as they were, whatever the dialog then edits.
            var filter = new FilterAndTriggerViewModel { ByteTrigger = "1234", ActivateTrigger = true };
            // The mask is set after ByteTrigger, since setting the byte trigger gives a mask of
            // its own, as the earlier test shows.
            filter.MaskTrigger = "0F";
            filter.AddListOfReaderFrameInFilter(Decoder, new List<string> { "REQA" });
            filter.ErrorTrigger = new ObservableCollection<FilterTriggerDictionary> { new FilterTriggerDictionary { Key = "CRC", Value = false } };

            var copy = filter.Clone();
            // These edits to the original after Clone must not reach the copy, so the copy keeps
            // its own frame and trigger entries.
            filter.ProtocolFilterList[0].ReaderFilterFrames[0].Value = false;
            filter.ErrorTrigger[0].Value = true;

            Assert.Equal("1234", copy.ByteTrigger);
            Assert.Equal("0F", copy.MaskTrigger);
            Assert.True(copy.ActivateTrigger);
            Assert.True(copy.ProtocolFilterList[0].ReaderFilterFrames[0].Value);
            Assert.False(copy.ErrorTrigger[0].Value);
        }
    }
}
