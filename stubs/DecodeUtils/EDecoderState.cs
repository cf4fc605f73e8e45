// Stand-in for DecodeUtils.EDecoderState of the outside DecodeUtils library.
namespace DecodeUtils
{
    public enum EDecoderState
    {
        DECODER_CLOSED,
        DECODER_RUNNING
    }
}
