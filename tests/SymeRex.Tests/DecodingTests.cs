using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodersHandler;
using MPModel.Enums;
using SymeRex.Business.Statistiques;
using SymeRex.ViewModel.Statistiques;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// The plain trace TestData/decoding_14443a.mplog (an ISO 14443-3 A anticollision and ISO
    /// 14443-4 blocks, reader and card frames, one CRC error) decoded through the decoders manager
    /// with the interpreters of TestData/decoding_14443a.MPIcf, where one decoder, "14443", takes
    /// both layers. Each decoder's blocks go to its own StatisticAnalyser, as the statistics view
    /// does; the expected figures are read off the trace.
    /// </summary>
    [Collection("Decoders manager")]
    public class DecodingTests
    {
        private const string Decoder = "14443";

        private static readonly string TestData = Path.Combine(AppContext.BaseDirectory, "TestData");

        /// <summary>
        /// Decodes the test trace. Every protocol decoder gets the options made by options (none
        /// when null), as SendFilterToDecoder gives the same options to every decoder.
        /// </summary>
        private static Dictionary<string, StatisticAnalyser> Decode(Func<CDecoderOptions> options = null)
        {
            var manager = CDecodersManager.DecodersManager;
            manager.LoadDecodersFromXml(Path.Combine(TestData, "decoding_14443a.MPIcf"));
            manager.InitDecoders();
            manager.EntryDecoder.EntryFileName = Path.Combine(TestData, "decoding_14443a.mplog");

            var analysers = new Dictionary<string, StatisticAnalyser>();
            foreach (var decoder in manager.Decoders.Where(d => d != manager.EntryDecoder))
            {
                var analyser = new StatisticAnalyser();
                analysers.Add(decoder.Name, analyser);
                decoder.DecoderOptions = options == null ? null : options();
                decoder.EventToOutputStrategy = new CEventToOutputsStrategy(true, false, (sender, block) => analyser.ProcessDataBlock(block));
            }

            manager.GetDecodedEvents();
            return analysers;
        }

        private static StatisticRowViewModel Row(StatisticAnalyser analyser, string eventType, ESender sender)
        {
            return analyser.StatisticRowViewModels.Single(row => row.Event == eventType && row.Sender == SenderToTechnology.GetSender(sender));
        }

        private static string[] Events(StatisticAnalyser analyser)
        {
            return analyser.StatisticRowViewModels.Select(row => row.Event).ToArray();
        }

        [Fact]
        public void DecodedTraceGivesTheRowsCountsErrorsAndTimingsOfItsFrames()
        {
            var analysers = Decode();

            var analyser = analysers[Decoder];
            Assert.Equal(new[] { "REQA", "ATQA", "ANTICOLLISION CL1", "UID CL1", "SELECT CL1", "SAK", "I-Block", "I-Block" }, Events(analyser));

            var reqa = Row(analyser, "REQA", ESender.PCD_A);
            Assert.Equal(2, reqa.Count);
            Assert.Empty(reqa.FDTList);
            // The first frame after the field came back carries the 300000 ns the field was off.
            Assert.Equal(300000, reqa.tFSOFFAverage);

            // FDT: from the end of the previous frame, sent by the other side, to the start of the frame.
            Assert.Equal(new[] { 90000d }, Row(analyser, "ATQA", ESender.PICC_A).FDTList);
            Assert.Equal(new[] { 630000d }, Row(analyser, "ANTICOLLISION CL1", ESender.PCD_A).FDTList);
            Assert.Equal(new[] { 90000d }, Row(analyser, "UID CL1", ESender.PICC_A).FDTList);
            Assert.Equal(new[] { 620000d }, Row(analyser, "SELECT CL1", ESender.PCD_A).FDTList);

            var sak = Row(analyser, "SAK", ESender.PICC_A);
            Assert.Equal(1, sak.Count);
            Assert.Equal(1, sak.ErrorCount);
            Assert.Equal(0, reqa.ErrorCount);
            var crc = Assert.Single(analyser.ProtocolErrors.Errors);
            Assert.Equal("Crc", crc.Key);
            Assert.Equal(5490000, crc.ErrorsNr.Single().ErrorEventDate);
            Assert.Equal(11, analyser.ProtocolErrors.TotalFrames);
            Assert.Equal(1, analyser.ProtocolErrors.InvalidFrames);

            var cardBlocks = Row(analyser, "I-Block", ESender.PICC_A);
            Assert.Equal(2, cardBlocks.Count);
            Assert.Equal(100000, cardBlocks.FDTMin);
            Assert.Equal(120000, cardBlocks.FDTMax);
            Assert.Equal(110000, cardBlocks.FDTAverage);
            Assert.Equal(110000, cardBlocks.FDTMedian);
            Assert.Equal(10000, cardBlocks.FDTEcartType);
            // The reader's first block follows the SAK, a card frame of the same decoder.
            var readerBlocks = Row(analyser, "I-Block", ESender.PCD_A);
            Assert.Equal(new[] { 1200000d, 800000d }, readerBlocks.FDTList);
            Assert.Equal(0, readerBlocks.ErrorCount);
            Assert.Equal(0, cardBlocks.ErrorCount);
        }

        [Fact]
        public void FilterLeavesOutTheFramesItDoesNotSelect()
        {
            var analysers = Decode(() => new CDecoderOptions
            {
                ActivateFilter = true,
                FrameFilter = new Dictionary<string, bool> { { "REQA", true }, { "ATQA", true }, { "SAK", false } }
            });

            // The blocks, not selected, are left out with the SAK.
            var analyser = analysers[Decoder];
            Assert.Equal(new[] { "REQA", "ATQA" }, Events(analyser));
            Assert.Equal(3, analyser.ProtocolErrors.TotalFrames);
            Assert.Empty(analyser.ProtocolErrors.Errors);
            // Timings are still measured on every frame.
            Assert.Equal(new[] { 90000d }, Row(analyser, "ATQA", ESender.PICC_A).FDTList);
        }

        [Fact]
        public void ErrorTriggerStartsAtTheErrorWithTheFramesBeforeIt()
        {
            var analysers = Decode(() => new CDecoderOptions
            {
                ActivateTrigger = true,
                TriggerCondition = ETriggerCondition.ERROR,
                ErrorTrigger = new List<string> { "CRC" },
                BeforeFrameTrigger = 1
            });

            Assert.Equal(new[] { "SELECT CL1", "SAK", "I-Block", "I-Block" }, Events(analysers[Decoder]));
            Assert.Equal(6, analysers[Decoder].ProtocolErrors.TotalFrames);
        }

        [Fact]
        public void ByteTriggerKeepsTheAfterFramesOnce()
        {
            var analysers = Decode(() => new CDecoderOptions
            {
                ActivateTrigger = true,
                TriggerCondition = ETriggerCondition.EVENT,
                DetectionFrameTrigger = new List<string> { "Reader" },
                ByteTrigger = "93*04",
                MaskTrigger = "FFFF",
                ActivateAfterFrame = true,
                AfterFrameTrigger = 1,
                SingleTrigger = true
            });

            // The select is the first reader frame with a 04 after its 93 (the anticollision
            // command 93 20 has none); one frame follows it, and the trigger does not fire again.
            Assert.Equal(new[] { "SELECT CL1", "SAK" }, Events(analysers[Decoder]));
            Assert.Equal(2, analysers[Decoder].ProtocolErrors.TotalFrames);
        }
    }
}
