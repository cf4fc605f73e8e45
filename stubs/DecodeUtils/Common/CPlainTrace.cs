// Stand-in for the trace file reading of the outside DecodeUtils library. CPlainTrace is the one
// reader and writer of the plain trace format, shared by every stand-in that reads or writes a
// trace (decoders, low-level drawer, cut tool, capture stand-ins).
//
// The plain trace format (text, UTF-8 without BOM, one record per line):
//   Line 1, bytes 0-5: a magic, "MPCSII" for a contact trace, "MPCLSS" for a contactless trace.
//           The rest of line 1 is ignored, unless it is ;<device name>;<driver version>: the spy
//           device that recorded the trace (a capture names it, e.g. "MPCLSS;MP007;1.0").
//   Blank lines and lines starting with '#' are ignored. Fields are separated by ';'.
//   Frame:   F;<start ns>;<end ns>;<sender>;<protocol line>;<bytes as hex, no spaces>[;<error>]
//            sender = an ESender member name (PCD, PICC, PCD_A, PICC_A...); protocol line = the
//            name of the protocol decoder that takes the frame (e.g. "ISO7816 Char",
//            "14443"); error = an EErrorCode member name, omitted for a good frame.
//   Sample:  L;<series>;<time ns>;<value>[;<title>]
//            series e.g. "Field", "clock" (title holds the frequency, e.g. "3.57 MHz"),
//            "etu changes" (title holds the etu value), "Current", "Voltage", "Vr".
//   Times are decimal numbers of nanoseconds, numbers use the invariant culture.
// Example:
//   MPCLSS
//   L;Field;0;1
//   F;1000;86400;PCD_A;14443;26
//   F;172000;361000;PICC_A;14443;4400
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DecodeUtils.Enums;

namespace DecodeUtils.Common
{
    /// <summary>A frame or a low-level sample of a plain trace.</summary>
    public abstract class CPlainRecord
    {
        /// <summary>Start of a frame, date of a sample (ns).</summary>
        public double Time { get; set; }
    }

    public class CPlainFrame : CPlainRecord
    {
        public double End { get; set; }
        public ESender Sender { get; set; }
        public string Protocol { get; set; }
        public byte[] Bytes { get; set; }
        public EErrorCode Error { get; set; }
    }

    public class CPlainSample : CPlainRecord
    {
        public string Series { get; set; }
        public double Value { get; set; }

        /// <summary>Null when the line has no title.</summary>
        public string Title { get; set; }
    }

    public static class CPlainTrace
    {
        public const string ContactMagic = "MPCSII";
        public const string ContactlessMagic = "MPCLSS";

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The encoding of plain traces: UTF-8 without BOM, so the magic is the first 6 bytes.</summary>
        public static readonly Encoding TraceEncoding = new UTF8Encoding(false);

        /// <summary>True when the file exists and starts with one of the two magics.</summary>
        public static bool IsPlainTrace(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var data = new byte[6];
                var n = fs.Read(data, 0, 6);
                var magic = Encoding.ASCII.GetString(data, 0, n);
                return magic == ContactMagic || magic == ContactlessMagic;
            }
        }

        /// <summary>Reads line 1 and returns its magic; throws FormatException if it is none of the two.</summary>
        public static string ReadMagic(TextReader reader)
        {
            SpyDevice device;
            return ReadMagic(reader, out device);
        }

        /// <summary>As ReadMagic; device receives the spy device line 1 names, or null.</summary>
        public static string ReadMagic(TextReader reader, out SpyDevice device)
        {
            var line = reader.ReadLine();
            var magic = line == null || line.Length < 6 ? line : line.Substring(0, 6);
            if (magic != ContactMagic && magic != ContactlessMagic)
                throw new FormatException("Not a trace: it does not start with " + ContactMagic + " or " + ContactlessMagic + ".");
            var f = line.Length > 6 && line[6] == ';' ? line.Substring(7).Split(';') : null;
            device = f != null && f.Length == 2 ? new SpyDevice { DeviceName = f[0].Trim(), DriverVersion = f[1].Trim() } : null;
            return magic;
        }

        /// <summary>Reads the records after line 1, one at a time, up to the end of the data.</summary>
        public static IEnumerable<CPlainRecord> ReadRecords(TextReader reader)
        {
            var lineNumber = 1;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                CPlainRecord record;
                try
                {
                    record = ParseLine(line);
                }
                catch (Exception ex)
                {
                    throw new FormatException(string.Format(Inv, "Trace line {0} is not valid: {1}", lineNumber, ex.Message), ex);
                }
                if (record != null)
                    yield return record;
            }
        }

        /// <summary>All records of a trace file; magic receives the file's magic.</summary>
        public static List<CPlainRecord> ReadFile(string path, out string magic)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), TraceEncoding))
            {
                magic = ReadMagic(reader);
                return new List<CPlainRecord>(ReadRecords(reader));
            }
        }

        /// <summary>A record, or null for a blank or comment line.</summary>
        public static CPlainRecord ParseLine(string line)
        {
            var text = line.Trim();
            if (text.Length == 0 || text[0] == '#')
                return null;

            var f = text.Split(';');
            switch (f[0])
            {
                case "F":
                    if (f.Length < 6)
                        throw new FormatException("a frame needs start, end, sender, protocol line and bytes.");
                    return new CPlainFrame
                    {
                        Time = double.Parse(f[1], Inv),
                        End = double.Parse(f[2], Inv),
                        Sender = (ESender)Enum.Parse(typeof(ESender), f[3].Trim()),
                        Protocol = f[4].Trim(),
                        Bytes = HexToBytes(f[5].Trim()),
                        Error = f.Length > 6 && f[6].Trim().Length > 0 ? (EErrorCode)Enum.Parse(typeof(EErrorCode), f[6].Trim()) : EErrorCode.NO_ERROR
                    };
                case "L":
                    if (f.Length < 4)
                        throw new FormatException("a sample needs series, time and value.");
                    return new CPlainSample
                    {
                        Series = f[1].Trim(),
                        Time = double.Parse(f[2], Inv),
                        Value = double.Parse(f[3], Inv),
                        Title = f.Length > 4 ? string.Join(";", f, 4, f.Length - 4) : null
                    };
                default:
                    throw new FormatException("unknown record type '" + f[0] + "'.");
            }
        }

        public static void WriteMagic(TextWriter writer, string magic)
        {
            writer.Write(magic);
            writer.Write('\n');
        }

        public static void WriteRecord(TextWriter writer, CPlainRecord record)
        {
            writer.Write(FormatRecord(record));
            writer.Write('\n');
        }

        public static string FormatRecord(CPlainRecord record)
        {
            var frame = record as CPlainFrame;
            if (frame != null)
            {
                var line = string.Format(Inv, "F;{0};{1};{2};{3};{4}", frame.Time, frame.End, frame.Sender, frame.Protocol, BytesToHex(frame.Bytes));
                return frame.Error == EErrorCode.NO_ERROR ? line : line + ";" + frame.Error;
            }
            var sample = (CPlainSample)record;
            var text = string.Format(Inv, "L;{0};{1};{2}", sample.Series, sample.Time, sample.Value);
            return sample.Title == null ? text : text + ";" + sample.Title;
        }

        public static byte[] HexToBytes(string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("odd number of hex digits.");
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, Inv);
            return bytes;
        }

        public static string BytesToHex(byte[] bytes)
        {
            var sb = new StringBuilder();
            if (bytes != null)
                foreach (var b in bytes)
                    sb.Append(b.ToString("X2", Inv));
            return sb.ToString();
        }
    }
}
