// Stand-in for the AES helper MpAes of the host's libraries: hands on to
// System.Security.Cryptography. Data and key are hex strings; the caller chains the 16-byte
// blocks itself, so each block is decrypted on its own (ECB, no padding).
using System;
using System.Security.Cryptography;
using MPModel.Conversions;

namespace MPModel.Tools
{
    public static class MpAes
    {
        /// <summary>
        /// Decrypts the hex data with the hex key (16, 24 or 32 bytes) and returns the plain bytes
        /// as hex. A key that is not such a hex string throws.
        /// </summary>
        public static string Decrypt(string hexData, string hexKey)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = CHexTools.ConvertHexStringToBytes(hexKey);
                var plain = aes.DecryptEcb(CHexTools.ConvertHexStringToBytes(hexData), PaddingMode.None);
                return Convert.ToHexString(plain);
            }
        }
    }
}
