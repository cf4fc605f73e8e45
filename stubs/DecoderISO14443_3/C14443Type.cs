// Stand-in for DecoderISO14443_3.C14443Type of the outside DecoderISO14443_3 library: the kinds of
// ISO 14443-3 blocks and their labels.
namespace DecoderISO14443_3
{
    public class C14443Type
    {
        public enum E14443Type
        {
            BaseBand
        }

        public static string Get14443TypeLabel(E14443Type type)
        {
            return type == E14443Type.BaseBand ? "Baseband" : type.ToString();
        }
    }
}
