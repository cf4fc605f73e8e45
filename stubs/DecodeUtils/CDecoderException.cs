// Stand-in for DecodeUtils.CDecoderException of the outside DecodeUtils library: a decoding
// failure. ErrorCode 1 is a trace the decoders cannot read (a user-side problem, not traced).
using System;

namespace DecodeUtils
{
    public class CDecoderException : Exception
    {
        public const int InvalidTrace = 1;
        public const int NoInterpreters = 2;

        public CDecoderException(int errorCode, string message, Exception inner = null) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
