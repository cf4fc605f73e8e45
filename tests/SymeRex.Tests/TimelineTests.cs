using System.Collections.Generic;
using System.Linq;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using SymeRex.Model;
using SymeRex.ViewModel;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// The timeline band is WPF-bound end to end: TraceContainerViewModel (ListCollectionView),
    /// TraceViewModel, the cursor view models, ScaleViewModel, ViewportData's instances
    /// (DispatcherTimer) and the views. These tests run the WPF-free rules they rest on: the range
    /// a lane loads, the ETU and frequency tables, the value cursor's height.
    /// </summary>
    public class TimelineTests
    {
        private static CEventBase Frame(string protocol, double start, double end, string title)
        {
            return new CEventBase
            {
                ProtocolName = protocol,
                ShortTitle = title,
                EventDate = start,
                EventDateEnd = end,
                Direction = ESender.PCD
            };
        }

        [Fact]
        public void ALaneLoadsOneViewportWidthOnEachSideOfTheVisibleRange()
        {
            var store = new HighLevelEventStore();
            for (var i = 0; i < 10; i++)
            {
                store.AddEvent(Frame("C7", i * 1000, i * 1000 + 400, "F" + i), false);
            }

            // As TraceViewModel asks for a view of 4000-5000: from start - duration to
            // start + 2 * duration, at most 6000 elements.
            double start = 4000, duration = 1000;
            var lane = store.GetLodDataForProtocol("C7").GetDetailedElementsRange(start - duration, start + 2 * duration, false, 6000);

            Assert.Equal(new[] { "F3", "F4", "F5", "F6" }, lane.Select(e => e.Str));
        }

        [Fact]
        public void TheFrequencyInForceIsTheLastChangeBeforeTheDate()
        {
            try
            {
                ViewportData.FreqChanges = new List<ValueChangeStruct>();
                Assert.Equal(0, ViewportData.GetFrequence(500).Value);

                ViewportData.FreqChanges.Add(new ValueChangeStruct(1000, 3.57));
                ViewportData.FreqChanges.Add(new ValueChangeStruct(5000, 5));

                Assert.Equal(3.57, ViewportData.GetFrequence(500).Value);
                Assert.Equal(3.57, ViewportData.GetFrequence(1000).Value);
                Assert.Equal(3.57, ViewportData.GetFrequence(4999).Value);
                Assert.Equal(5, ViewportData.GetFrequence(5000).Value);
                Assert.Equal(5, ViewportData.GetFrequence(90000).Value);
            }
            finally
            {
                ViewportData.FreqChanges = null;
            }
        }

        [Fact]
        public void TheEtuInForceIsTheLastChangeBeforeTheDate()
        {
            try
            {
                ViewportData.EtuChanges = new List<ValueChangeStruct>
                {
                    new ValueChangeStruct(1000, 372),
                    new ValueChangeStruct(5000, 93)
                };

                Assert.Equal(0, ViewportData.GetEtuValue(500).Value);
                Assert.Equal(372, ViewportData.GetEtuValue(4999).Value);
                Assert.Equal(93, ViewportData.GetEtuValue(6000).Value);
            }
            finally
            {
                ViewportData.EtuChanges = null;
            }
        }

        [Fact]
        public void AValueCursorDraggedToAHeightTakesTheValueDrawnThere()
        {
            // A lane of 100 px showing 1000 to 3000 mV: 75 px from the bottom is 2500 mV.
            Assert.Equal(2500, ValueComputationHelper.ToValue(75, 3000, 1000, 100));
            Assert.Equal(75, ValueComputationHelper.ToHeight(2500, 3000, 1000, 100));
        }
    }
}
