// Stand-in for DecodeUtils.Enums.ESender of the outside DecodeUtils library: who sent a frame.
namespace DecodeUtils.Enums
{
    public enum ESender
    {
        PCD,
        PICC,
        PCD_A,
        PICC_A,
        PCD_B,
        PICC_B,
        LISTENER,
        POLLER,
        VCD,
        VICC,
        NFC_IP_1_PASSIVE,
        NFC_IP_1_ACTIVE,
        INVALIDDIR
    }
}
