// Stand-in for MPCLogNET.Mp007.Streams.Mp007OutputStream of the outside MPCLogNET library: an
// MP007 capture (or crop) file. Such a file begins with one header record, a text line
//   #MP007 <type name> <the header as JSON>
// followed by its content: for a capture, a trace in the plain trace format. Opened with
// FileMode.Open, the stream starts at that content, past the header record; Deserialize<T>
// reads the header record found at the current position.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MPCLogNET.Mp007.Streams
{
    public class Mp007OutputStream : FileStream
    {
        private const string RECORD_TAG = "#MP007 ";

        /// <summary>A longer first line is not a header record.</summary>
        private const int MAX_RECORD_LENGTH = 1024 * 1024;

        /// <summary>
        /// FileMode.Open opens the file to read, shared with its writer; any other mode opens it to
        /// write.
        /// </summary>
        public Mp007OutputStream(string path, FileMode mode)
            : base(path, mode,
                   mode == FileMode.Open ? FileAccess.Read : FileAccess.Write,
                   mode == FileMode.Open ? FileShare.ReadWrite | FileShare.Delete : FileShare.Read | FileShare.Delete)
        {
            if (CanRead)
            {
                string typeName, json;
                ReadRecord(out typeName, out json);
            }
        }

        /// <summary>
        /// The header record of type T at the current position, the stream then being past it; null
        /// (and the position unchanged) when there is no record of that type there.
        /// </summary>
        public T Deserialize<T>() where T : class
        {
            var start = Position;
            string typeName, json;
            if (!ReadRecord(out typeName, out json) || typeName != typeof(T).Name)
            {
                Position = start;
                return null;
            }
            return JsonSerializer.Deserialize<T>(json);
        }

        /// <summary>Writes the header record of the given header at the current position.</summary>
        public void Serialize<T>(T header) where T : class
        {
            var bytes = Encoding.UTF8.GetBytes(RECORD_TAG + typeof(T).Name + " " + JsonSerializer.Serialize(header) + "\n");
            Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads a header record; when there is none, the position is left unchanged.</summary>
        private bool ReadRecord(out string typeName, out string json)
        {
            typeName = null;
            json = null;
            var start = Position;

            foreach (var tagByte in Encoding.ASCII.GetBytes(RECORD_TAG))
            {
                if (ReadByte() != tagByte)
                {
                    Position = start;
                    return false;
                }
            }

            var line = new List<byte>();
            int b;
            while ((b = ReadByte()) >= 0 && b != '\n')
            {
                if (line.Count >= MAX_RECORD_LENGTH)
                {
                    Position = start;
                    return false;
                }
                line.Add((byte)b);
            }

            var text = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
            var space = text.IndexOf(' ');
            if (space <= 0)
            {
                Position = start;
                return false;
            }
            typeName = text.Substring(0, space);
            json = text.Substring(space + 1);
            return true;
        }
    }
}
