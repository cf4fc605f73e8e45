// Stand-in for DecodeUtils.EDecoderType of the outside DecodeUtils library: what a block holds.
namespace DecodeUtils
{
    public enum EDecoderType
    {
        UNKNOWN_DTYPE,
        /// <summary>Low-level samples from the entry decoder.</summary>
        LOW_LEVEL_DTYPE,
        /// <summary>Decoded frames from a protocol decoder.</summary>
        HIGH_LEVEL_DTYPE
    }
}
