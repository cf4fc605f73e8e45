// Stand-in for DecodeUtils.Enums.CProtocolLabel of the outside DecodeUtils library: the decoder
// names of protocols the project singles out.
namespace DecodeUtils.Enums
{
    public enum EProtocol
    {
        ISO14443_Anticol,
        ISO14443_Cascade,
        ISO7816_3,
        ISO7816_4
    }

    public static class CProtocolLabel
    {
        public static string Name(EProtocol protocol)
        {
            switch (protocol)
            {
                case EProtocol.ISO14443_Anticol: return "14443-3 Anticol";
                case EProtocol.ISO14443_Cascade: return "14443-3 Cascade";
                case EProtocol.ISO7816_3: return "7816-3";
                default: return "7816-4(C)";
            }
        }
    }
}
