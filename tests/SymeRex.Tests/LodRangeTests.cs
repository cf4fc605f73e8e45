/*
 * Checks how HighLevelEventStore turns added CEventBase events into per-protocol LOD data, and how
 * that data answers range queries. Each test builds events with Frame, adds them with AddEvent and
 * gets a protocol's lane from GetLodDataForProtocol. It then reads elements through
 * GetDetailedElementsRange or GetElementsRange and compares dates, titles, error flags, sender
 * index and element type. The store's FirstStartInTime and LastEndInTime are checked next to the
 * lane bounds, and ClearEvents is shown to reset them so that only later events count.
 */
using System.Linq;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using LodAlg.LodEnum;
using SymeRex.Model;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// The LOD data HighLevelEventStore keeps per protocol, as a lane asks for its range.
    /// </summary>
    public class LodRangeTests
    {
        /// <summary>
        /// Builds one event from its start and end dates; a null error string leaves the element
        /// without an error, as the first event below shows.
        /// </summary>
        private static CEventBase Frame(string protocol, double start, double end, ESender sender, string title, string error = null)
        {
            return new CEventBase
            {
                ProtocolName = protocol,
                ShortTitle = title,
                EventDate = start,
                EventDateEnd = end,
                Direction = sender,
                ErrorString = error
            };
        }

        [Fact]
        public void ALaneGetsOneElementPerEventOfItsProtocol()
        {
            var store = new HighLevelEventStore();
            store.AddEvent(Frame("C7", 1000, 1500, ESender.PCD, "SELECT"), false);
            // An event of another protocol at the same time as SELECT must not appear in the C7
            // lane.
            store.AddEvent(Frame("ISO7816 Char", 1000, 1100, ESender.PCD, "00"), false);
            store.AddEvent(Frame("C7", 2000, 2600, ESender.PICC, "90 00", "Parity"), false);
            store.AddEvent(Frame("C7", 3000, 3400, ESender.PCD, "READ", "None"), false);

            var lod = store.GetLodDataForProtocol("C7");
            // The range 0 to 5000 covers all three C7 events, and 6000 is the element cap, far
            // above three, so each event comes back as its own _point element.
            var elements = lod.GetDetailedElementsRange(0, 5000, false, 6000);

            Assert.Equal(new double[] { 1000, 2000, 3000 }, elements.Select(e => e.Date));
            Assert.Equal(new double[] { 1500, 2600, 3400 }, elements.Select(e => e.EndDate));
            Assert.Equal(new[] { "SELECT", "90 00", "READ" }, elements.Select(e => e.Str));
            // "None" counts as no error.
            Assert.Equal(new[] { false, true, false }, elements.Select(e => e.IsError));
            // Sender holds the index that CSenderLabel.DirectionIndex gives for the event's
            // Direction, not the enum value itself.
            Assert.Equal(CSenderLabel.DirectionIndex(ESender.PICC), elements[1].Sender);
            Assert.All(elements, e => Assert.Equal(ELodElementType._point, e.Type));
            // The lane is seeded at 0.
            Assert.Equal(0, lod.DateStart);
            // DateEnd is the latest EventDateEnd, 3400, while the store's first start is the
            // earliest EventDate, 1000, not the lane's seeded 0.
            Assert.Equal(3400, lod.DateEnd);
            Assert.Equal(1000, store.FirstStartInTime);
            Assert.Equal(3400, store.LastEndInTime);
        }

        [Fact]
        public void AViewportGetsItsEventsAndTheMinimapAtMostTheCountAsked()
        {
            var store = new HighLevelEventStore();
            // Fifty events, each 400 long and 1000 apart, so event i spans i*1000 to i*1000+400.
            for (var i = 0; i < 50; i++)
            {
                store.AddEvent(Frame("C7", i * 1000, i * 1000 + 400, ESender.PCD, "F" + i), false);
            }
            var lod = store.GetLodDataForProtocol("C7");

            // F10 (10000-10400) overlaps the start of 10200-12100 and F12 (12000-12400) overlaps
            // its end, so an event is returned when it overlaps the range, not only when it lies
            // inside it.
            var visible = lod.GetDetailedElementsRange(10200, 12100, false, 6000);
            // A cap of 10 elements for 50 events forces grouping, but the first element still
            // starts at the lane's DateStart of 0 and the last ends at DateEnd.
            var minimap = lod.GetElementsRange(0, 50000, false, 10);

            Assert.Equal(new[] { "F10", "F11", "F12" }, visible.Select(e => e.Str));
            Assert.True(minimap.Count <= 10);
            Assert.Contains(minimap, e => e.Type == ELodElementType._group);
            Assert.Equal(0, minimap.First().Date);
            Assert.Equal(lod.DateEnd, minimap.Last().EndDate);
        }

        [Fact]
        public void AProtocolWithoutEventsGetsAnEmptyLane()
        {
            var store = new HighLevelEventStore();

            var lod = store.GetLodDataForProtocol("misc.");

            Assert.Empty(lod.GetDetailedElementsRange(0, 1000, false, 6000));
            // A protocol without events still gets a lane object, but the empty name gives null.
            Assert.Null(store.GetLodDataForProtocol(""));
        }

        [Fact]
        public void AClearedStoreTakesTheNextTraceEvents()
        {
            var store = new HighLevelEventStore();
            store.AddEvent(Frame("C7", 1000, 1500, ESender.PCD, "SELECT"), false);

            // After the clear, the 1000 start of the first trace must no longer set
            // FirstStartInTime.
            store.ClearEvents();
            store.AddEvent(Frame("C7", 2000, 2600, ESender.PICC, "90 00"), false);

            var elements = store.GetLodDataForProtocol("C7").GetDetailedElementsRange(0, 5000, false, 6000);
            Assert.Equal(new[] { "90 00" }, elements.Select(e => e.Str));
            Assert.Equal(2000, store.FirstStartInTime);
            Assert.Equal(2600, store.LastEndInTime);
        }
    }
}
