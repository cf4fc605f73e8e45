/*
 * Numbers the detail header kinds from Start at 0 to Eof at 17, in declaration order with no gaps.
 */
namespace SymeRex.Controls
{
    public enum DetailHeaderType
    {
        Start = 0,
        Title = 1,
        Sender = 2,
        Protocol = 3,
        BytesCount = 4,
        End = 5,
        Error = 6,
        Duration = 7,
        RawBytes = 8,
        Fdt = 9,
        BitRate = 10,
        Egt = 11,
        SofHigh = 12,
        SofLow = 13,
        TR0 = 14,
        TR1 = 15,
        TFSOFF = 16,
        Eof = 17
    };
}
