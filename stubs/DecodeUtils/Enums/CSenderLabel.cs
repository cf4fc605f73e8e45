// Stand-in for DecodeUtils.Enums.CSenderLabel of the outside DecodeUtils library: sender names
// (the ESender member name, e.g. "PCD_A", as the statistics name a sender) and the side (0 reader,
// 1 card) a sender talks from.
namespace DecodeUtils.Enums
{
    public static class CSenderLabel
    {
        public static string Name(this ESender sender)
        {
            switch (sender)
            {
                case ESender.NFC_IP_1_PASSIVE: return "NFC-IP-1 Passive";
                case ESender.NFC_IP_1_ACTIVE: return "NFC-IP-1 Active";
                case ESender.INVALIDDIR: return "Invalid";
                default: return sender.ToString();
            }
        }

        /// <summary>0 for the reader side (PCD, VCD, poller, active initiator), 1 for the card side.</summary>
        public static byte DirectionIndex(this ESender sender)
        {
            switch (sender)
            {
                case ESender.PICC:
                case ESender.PICC_A:
                case ESender.PICC_B:
                case ESender.VICC:
                case ESender.LISTENER:
                case ESender.NFC_IP_1_PASSIVE:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
