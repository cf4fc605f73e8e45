// Stand-in for DecodeUtils.Enums.EErrorCode of the outside DecodeUtils library: the status of a
// decoded frame. NO_ERROR is a good frame.
namespace DecodeUtils.Enums
{
    public enum EErrorCode
    {
        NO_ERROR,
        PARITY_ERROR,
        CRC_ERROR,
        FRAMING_ERROR,
        LENGTH_ERROR,
        COLLISION_ERROR,
        TIMEOUT_ERROR,
        PROTOCOL_ERROR
    }
}
