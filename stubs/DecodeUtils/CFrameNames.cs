// Stand-in for the protocol decoding of the outside DecodeUtils library, in a plain form: names a
// frame from its bytes (and, for a card answer, from the reader frame it answers) and builds its
// detail tree. The decoder name picks the rules: "14443" (anticollision commands and block
// frames), "7816-4"/"APDU"/"EMV" (command and response APDUs), other "7816" (ATR, PPS and T=1
// blocks); any other decoder names its frames "Frame".
using System.Collections.Generic;
using System.Globalization;
using DecodeUtils.Common;
using DecodeUtils.Enums;
using DecodeUtils.Events;

namespace DecodeUtils
{
    internal enum EFrameFamily
    {
        Iso14443,
        Apdu,
        Iso7816,
        Generic
    }

    internal static class CFrameNames
    {
        private static readonly string[] BlockNames14443 = { "I-Block", "R(ACK)", "R(NAK)", "S(DESELECT)", "S(WTX)" };

        private static readonly Dictionary<byte, string> ApduCommands = new Dictionary<byte, string>
        {
            { 0xA4, "SELECT" }, { 0xB0, "READ BINARY" }, { 0xB2, "READ RECORD" }, { 0xC0, "GET RESPONSE" },
            { 0xCA, "GET DATA" }, { 0x84, "GET CHALLENGE" }, { 0x88, "INTERNAL AUTHENTICATE" },
            { 0x82, "EXTERNAL AUTHENTICATE" }, { 0x20, "VERIFY" }, { 0xD6, "UPDATE BINARY" },
            { 0xDC, "UPDATE RECORD" }, { 0xA8, "GET PROCESSING OPTIONS" }, { 0xAE, "GENERATE AC" }
        };

        private static readonly string[] BlockNames7816 =
        {
            "PPS", "I-Block", "R-Block", "S(RESYNCH) request", "S(RESYNCH) response", "S(IFS) request", "S(IFS) response",
            "S(ABORT) request", "S(ABORT) response", "S(WTX) request", "S(WTX) response", "Characters"
        };

        internal static EFrameFamily FamilyOf(string decoderName)
        {
            var n = (decoderName ?? string.Empty).ToUpperInvariant();
            if (n.Contains("14443"))
                return EFrameFamily.Iso14443;
            if (n.Contains("7816-4") || n.Contains("APDU") || n.Contains("EMV"))
                return EFrameFamily.Apdu;
            if (n.Contains("7816"))
                return EFrameFamily.Iso7816;
            return EFrameFamily.Generic;
        }

        /// <summary>Every name a reader frame of the family can get.</summary>
        internal static List<string> ReaderFrames(EFrameFamily family)
        {
            switch (family)
            {
                case EFrameFamily.Iso14443:
                    var list = new List<string> { "REQA", "WUPA" };
                    for (var cl = 1; cl <= 3; cl++)
                        list.Add("ANTICOLLISION CL" + cl);
                    for (var cl = 1; cl <= 3; cl++)
                        list.Add("SELECT CL" + cl);
                    list.AddRange(new[] { "HLTA", "RATS", "PPS" });
                    list.AddRange(BlockNames14443);
                    list.Add("Frame");
                    return list;
                case EFrameFamily.Apdu:
                    var commands = new List<string>(ApduCommands.Values);
                    commands.Add("Command");
                    return commands;
                case EFrameFamily.Iso7816:
                    return new List<string>(BlockNames7816);
                default:
                    return new List<string> { "Frame" };
            }
        }

        /// <summary>Every name a card frame of the family can get.</summary>
        internal static List<string> CardFrames(EFrameFamily family)
        {
            switch (family)
            {
                case EFrameFamily.Iso14443:
                    var list = new List<string> { "ATQA", "UID CL1", "UID CL2", "UID CL3", "SAK", "ATS", "PPS Response" };
                    list.AddRange(BlockNames14443);
                    list.Add("Response");
                    return list;
                case EFrameFamily.Apdu:
                    return new List<string> { "Response" };
                case EFrameFamily.Iso7816:
                    var names = new List<string> { "ATR" };
                    names.AddRange(BlockNames7816);
                    return names;
                default:
                    return new List<string> { "Frame" };
            }
        }

        /// <param name="lastReaderName">Name of the last reader frame of the decoder (what a card frame answers).</param>
        /// <param name="firstCardFrame">Whether no card frame came before in the decoder.</param>
        internal static string NameOf(EFrameFamily family, CPlainFrame frame, string lastReaderName, bool firstCardFrame)
        {
            var b = frame.Bytes;
            var isCard = frame.Sender.DirectionIndex() == 1;
            switch (family)
            {
                case EFrameFamily.Iso14443:
                    return isCard ? Card14443(b, lastReaderName) : Reader14443(b);
                case EFrameFamily.Apdu:
                    if (isCard)
                        return "Response";
                    string command;
                    return b.Length >= 4 && ApduCommands.TryGetValue(b[1], out command) ? command : "Command";
                case EFrameFamily.Iso7816:
                    if (isCard && firstCardFrame && b.Length > 0 && (b[0] == 0x3B || b[0] == 0x3F))
                        return "ATR";
                    return Block7816(b);
                default:
                    return "Frame";
            }
        }

        private static string Reader14443(byte[] b)
        {
            if (b.Length == 1 && b[0] == 0x26)
                return "REQA";
            if (b.Length == 1 && b[0] == 0x52)
                return "WUPA";
            if (b.Length >= 2 && (b[0] == 0x93 || b[0] == 0x95 || b[0] == 0x97))
                return (b[1] == 0x70 ? "SELECT CL" : "ANTICOLLISION CL") + ((b[0] - 0x93) / 2 + 1);
            if (b.Length >= 2 && b[0] == 0x50 && b[1] == 0x00)
                return "HLTA";
            if (b.Length > 0 && b[0] == 0xE0)
                return "RATS";
            if (b.Length > 0 && (b[0] & 0xF0) == 0xD0)
                return "PPS";
            return Block14443(b) ?? "Frame";
        }

        private static string Card14443(byte[] b, string lastReaderName)
        {
            var answered = lastReaderName ?? string.Empty;
            if (answered == "REQA" || answered == "WUPA")
                return "ATQA";
            if (answered.StartsWith("ANTICOLLISION CL"))
                return "UID CL" + answered.Substring("ANTICOLLISION CL".Length);
            if (answered.StartsWith("SELECT CL"))
                return "SAK";
            if (answered == "RATS")
                return "ATS";
            if (answered == "PPS")
                return "PPS Response";
            return Block14443(b) ?? "Response";
        }

        private static string Block14443(byte[] b)
        {
            if (b.Length == 0)
                return null;
            var pcb = b[0];
            if ((pcb & 0xE2) == 0x02)
                return "I-Block";
            if ((pcb & 0xE6) == 0xA2)
                return "R(ACK)";
            if ((pcb & 0xE6) == 0xB2)
                return "R(NAK)";
            if ((pcb & 0xF7) == 0xC2)
                return "S(DESELECT)";
            if ((pcb & 0xF7) == 0xF2)
                return "S(WTX)";
            return null;
        }

        private static string Block7816(byte[] b)
        {
            if (b.Length > 0 && b[0] == 0xFF)
                return "PPS";
            // T=1 block: NAD, PCB, LEN, LEN information bytes, LRC.
            if (b.Length < 4 || b[2] != b.Length - 4)
                return "Characters";
            var pcb = b[1];
            if ((pcb & 0x80) == 0)
                return "I-Block";
            if ((pcb & 0xC0) == 0x80)
                return "R-Block";
            string kind;
            switch (pcb & 0x1F)
            {
                case 0: kind = "S(RESYNCH)"; break;
                case 1: kind = "S(IFS)"; break;
                case 2: kind = "S(ABORT)"; break;
                case 3: kind = "S(WTX)"; break;
                default: return "Characters";
            }
            return kind + ((pcb & 0x20) != 0 ? " response" : " request");
        }

        /// <summary>The detail tree: the frame (with its error status), APDU fields where known, then one node per byte.</summary>
        internal static CEventNode BuildNode(EFrameFamily family, string name, CPlainFrame frame)
        {
            var b = frame.Bytes;
            var root = new CEventNode { Value = name, ShortValue = name, NBBytes = b.Length };
            if (frame.Error != EErrorCode.NO_ERROR)
                root.EventNodeStatus = new CEventNodeStatus { StatusName = frame.Error.ToString(), StatusDescription = frame.Error.GetErrorName() };

            var first = 0;
            var last = b.Length;
            var isCard = frame.Sender.DirectionIndex() == 1;
            if (family == EFrameFamily.Apdu && !isCard && b.Length >= 4)
            {
                root.Nodes.Add(Field("CLA", b[0], null));
                root.Nodes.Add(Field("INS", b[1], name == "Command" ? null : name));
                root.Nodes.Add(Field("P1", b[2], null));
                root.Nodes.Add(Field("P2", b[3], null));
                first = 4;
            }
            if (family == EFrameFamily.Apdu && isCard && b.Length >= 2)
                last = b.Length - 2;

            for (var i = first; i < last; i++)
                root.Nodes.Add(new CEventNode
                {
                    Value = Hex(b[i]),
                    ShortValue = Hex(b[i]),
                    NBBytes = 1,
                    EventNodeType = new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Hexa)
                });

            if (last < b.Length)
            {
                var sw = Hex(b[last]) + " " + Hex(b[last + 1]);
                root.Nodes.Add(new CEventNode
                {
                    Value = "SW1 SW2: " + sw + (b[last] == 0x90 && b[last + 1] == 0x00 ? " (normal processing)" : string.Empty),
                    ShortValue = sw,
                    NBBytes = 2,
                    EventNodeType = new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Field)
                });
            }
            return root;
        }

        private static CEventNode Field(string label, byte value, string meaning)
        {
            return new CEventNode
            {
                Value = label + ": " + Hex(value) + (meaning == null ? string.Empty : " (" + meaning + ")"),
                ShortValue = Hex(value),
                NBBytes = 1,
                EventNodeType = new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Field)
            };
        }

        private static string Hex(byte value)
        {
            return value.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
