// Stand-in for MPModel.Conversions.CHexTools of the host's MPModel library: hex text <-> bytes.
using System;

namespace MPModel.Conversions
{
    public static class CHexTools
    {
        /// <summary>"0A1B" gives {0x0A, 0x1B}; text that is not an even run of hex digits throws.</summary>
        public static byte[] ConvertHexStringToBytes(string hex)
        {
            return Convert.FromHexString(hex);
        }

        /// <summary>{0x0A, 0x1B} gives "0A 1B".</summary>
        public static string ConvertBytesToHexStringWithSpaces(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }
}
