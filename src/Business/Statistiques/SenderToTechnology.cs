/*
 * Turns an ESender value into display text in three ways: the radio technology it belongs to, its
 * own sender type, or a sender type with the A and B variants merged. Each method switches the
 * sender into an intermediate enum value and returns that value's name, or null when the switch
 * falls to Unknown. The methods are static and keep no state, so they can be called in any order.
 */
using DecodeUtils.Enums;

namespace SymeRex.Business.Statistiques
{
    public class SenderToTechnology
    {
        /// <summary>
        /// Pairs each reader-side and card-side sender onto one shared technology. Underscores
        /// become spaces, so PCD_A maps to Type_A and the method returns "Type A".
        /// </summary>
        public static string GetTechnology(ESender sender)
        {
            ETechnologies result;

            switch (sender)
            {
                case ESender.PCD_A:
                case ESender.PICC_A:
                    result = ETechnologies.Type_A;
                    break;
                case ESender.PCD_B:
                case ESender.PICC_B:
                    result = ETechnologies.Type_B;
                    break;
                // The plain PCD and PICC values, which have no letter suffix, are counted as
                // Felica here.
                case ESender.PCD:
                case ESender.PICC:
                    result = ETechnologies.Felica;
                    break;
                case ESender.LISTENER:
                case ESender.POLLER:
                    result = ETechnologies.NFC_FORUM;
                    break;
                case ESender.VICC:
                case ESender.VCD:
                    result = ETechnologies.Vicinity;
                    break;
                case ESender.NFC_IP_1_PASSIVE:
                case ESender.NFC_IP_1_ACTIVE:
                    result = ETechnologies.NFC_IP_1;
                    break;
                default:
                    result = ETechnologies.Unknown;
                    break;
            }

            // An unmatched sender returns null rather than the text "Unknown", so callers must
            // check for null before using the text.
            return result == ETechnologies.Unknown ? null : result.ToString().Replace('_', ' ');
        }

        /// <summary>
        /// Keeps the A and B distinction and returns the enum name unchanged, underscores included:
        /// PICC_A gives "PICC_A". Only the two NFC_IP_1 modes share one name.
        /// </summary>
        public static string GetSender(ESender sender)
        {
            ESenderType result;

            switch (sender)
            {
                case ESender.PICC:
                    result = ESenderType.PICC;
                    break;
                case ESender.PICC_A:
                    result = ESenderType.PICC_A;
                    break;
                case ESender.PICC_B:
                    result = ESenderType.PICC_B;
                    break;
                case ESender.PCD:
                    result = ESenderType.PCD;
                    break;
                case ESender.PCD_A:
                    result = ESenderType.PCD_A;
                    break;
                case ESender.PCD_B:
                    result = ESenderType.PCD_B;
                    break;
                case ESender.LISTENER:
                    result = ESenderType.LISTENER;
                    break;
                case ESender.POLLER:
                    result = ESenderType.POLLER;
                    break;
                case ESender.VCD:
                    result = ESenderType.VCD;
                    break;
                case ESender.VICC:
                    result = ESenderType.VICC;
                    break;
                // The passive and active modes both give "NFC_IP_1", so the mode cannot be
                // recovered from the text.
                case ESender.NFC_IP_1_PASSIVE:
                    result = ESenderType.NFC_IP_1;
                    break;
                case ESender.NFC_IP_1_ACTIVE:
                    result = ESenderType.NFC_IP_1;
                    break;

                default:
                    result = ESenderType.Unknown;
                    break;
            }

            return result == ESenderType.Unknown ? null : result.ToString();
        }

        /// <summary>
        /// Differs from GetSender by folding the A and B variants into their base type: PCD_B and
        /// PCD_A both give "PCD", and PICC_B gives "PICC".
        /// </summary>
        public static string GetDecoderSender(ESender sender)
        {
            ESenderType result;

            switch (sender)
            {
                case ESender.PICC_A:
                case ESender.PICC_B:
                case ESender.PICC:
                    result = ESenderType.PICC;
                    break;
                case ESender.PCD_A:
                case ESender.PCD_B:
                case ESender.PCD:
                    result = ESenderType.PCD;
                    break;
                case ESender.LISTENER:
                    result = ESenderType.LISTENER;
                    break;
                case ESender.POLLER:
                    result = ESenderType.POLLER;
                    break;
                case ESender.VCD:
                    result = ESenderType.VCD;
                    break;
                case ESender.VICC:
                    result = ESenderType.VICC;
                    break;
                case ESender.NFC_IP_1_PASSIVE:
                    result = ESenderType.NFC_IP_1;
                    break;
                case ESender.NFC_IP_1_ACTIVE:
                    result = ESenderType.NFC_IP_1;
                    break;
                
                default:
                    result = ESenderType.Unknown;
                    break;
            }

            // As in the other two methods, any sender without a case gives null.
            return result == ESenderType.Unknown ? null : result.ToString();
        }
    }
}
