using System.Collections.Generic;
using SymeRex.Model;
using SymeRex.Utils;
using Xunit;

namespace SymeRex.Tests
{
    public class OwnTypesTests
    {
        [Fact]
        public void ProtocolTypeKeysByName()
        {
            // The low-level store keys its point lists by protocol type, and a new type is built
            // from the name for each lookup.
            var points = new Dictionary<TimelineEventType, int> { { new TimelineEventType("Field"), 1 } };

            Assert.True(points.ContainsKey(new TimelineEventType("Field")));
            Assert.False(points.ContainsKey(new TimelineEventType("clock")));
        }

        [Fact]
        public void DetailRowDateFormatsAsExtension()
        {
            double date = 1000000d;

            Assert.Equal("1,000,000 clk", date.NanoToString(TimeUnit.CLK));
            Assert.Equal("13,560 /fc", date.NanoToPerFcString(13560000));
        }

        [Fact]
        public void PowerSwitchesToWattsFromOneHundredThousandMilliwatts()
        {
            Assert.Equal("99,999 mW", PowerFormatter.MilliToString(99999d));
            Assert.Equal("150 W", PowerFormatter.MilliToString(150400d));
        }
    }
}
