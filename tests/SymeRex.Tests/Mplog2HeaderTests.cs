/*
 * Round-trips a CMplog2Header through ToByteArray and the byte-array constructor, checking the
 * HEADER_SIZE length, a file count of two and both file sizes, and that an altered first byte
 * makes the constructor throw Exception.
 */
using System;
using SymeRex.Business;
using Xunit;

namespace SymeRex.Tests
{
    public class Mplog2HeaderTests
    {
        [Fact]
        public void HeaderWrittenAndReadBackGivesBothSizes()
        {
            byte[] raw = new CMplog2Header(1234, 5678).ToByteArray();

            var read = new CMplog2Header(raw);

            Assert.Equal(CMplog2Header.HEADER_SIZE, raw.Length);
            Assert.Equal(2, read.FilesNumber);
            Assert.Equal(1234, read.File1Size);
            Assert.Equal(5678, read.File2Size);
        }

        [Fact]
        public void WrongVersionIsRefused()
        {
            byte[] raw = new CMplog2Header(1, 2).ToByteArray();
            raw[0] = 2;

            Assert.Throws<Exception>(() => new CMplog2Header(raw));
        }
    }
}
