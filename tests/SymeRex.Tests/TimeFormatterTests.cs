/*
 * Checks TimeFormatter. GetUnit switches unit at 10,000 of the smaller one (9999 ns stays NS,
 * 10000 ns is US, 10^7 MS, 10^10 S), and NanoToString rounds and groups digits, e.g. 1,500,000 ns
 * in MS gives "2 ms".
 */
using SymeRex.Utils;
using Xunit;

namespace SymeRex.Tests
{
    public class TimeFormatterTests
    {
        [Theory]
        [InlineData(9999d, TimeUnit.NS)]
        [InlineData(10000d, TimeUnit.US)]
        [InlineData(10000000d, TimeUnit.MS)]
        [InlineData(10000000000d, TimeUnit.S)]
        public void UnitIsChosenBySpan(double span, TimeUnit expected)
        {
            Assert.Equal(expected, TimeFormatter.GetUnit(span));
        }

        [Fact]
        public void ValueIsScaledToItsUnit()
        {
            Assert.Equal("2 ms", TimeFormatter.NanoToString(1500000d, TimeUnit.MS));
            Assert.Equal("500,000 ns", TimeFormatter.NanoToString(500000d));
            Assert.Equal("13,560 /fc", TimeFormatter.NanoToPerFcString(1000000d, 13560000));
        }
    }
}
