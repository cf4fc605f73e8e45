/*
 * Declares numbered codes for sender types and technologies, with 0 as Unknown in both.
 */
namespace SymeRex.Business.Statistiques
{
    public enum ESenderType
    {
        Unknown = 0,

        PCD = 1,
        PICC = 2,

        PCD_A = 3,
        PICC_A = 4,

        PCD_B = 5,
        PICC_B = 6,

        LISTENER = 7,
        POLLER = 8,

        VCD = 9,
        VICC = 10,

        /// <summary>
        /// NFC_IP_1 is 11 here but 6 in ETechnologies, so the two enums share names, not numbers.
        /// </summary>
        NFC_IP_1 = 11
    }

    public enum ETechnologies
    {
        Unknown = 0,
        Type_A = 1,
        Type_B = 2,
        Felica = 3,
        NFC_FORUM = 4,
        Vicinity = 5,
        NFC_IP_1 = 6,
    }
}
