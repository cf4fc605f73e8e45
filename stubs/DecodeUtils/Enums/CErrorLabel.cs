// Stand-in for DecodeUtils.Enums.CErrorLabel of the outside DecodeUtils library: readable error names.
namespace DecodeUtils.Enums
{
    public static class CErrorLabel
    {
        /// <summary>"None" for a good frame, else e.g. "CRC error".</summary>
        public static string GetErrorName(this EErrorCode code)
        {
            switch (code)
            {
                case EErrorCode.NO_ERROR: return "None";
                case EErrorCode.PARITY_ERROR: return "Parity error";
                case EErrorCode.CRC_ERROR: return "CRC error";
                case EErrorCode.FRAMING_ERROR: return "Framing error";
                case EErrorCode.LENGTH_ERROR: return "Length error";
                case EErrorCode.COLLISION_ERROR: return "Collision";
                case EErrorCode.TIMEOUT_ERROR: return "Timeout";
                default: return "Protocol error";
            }
        }
    }
}
