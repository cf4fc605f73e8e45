// Stand-in for a spy coupler of the outside MPSDK library: instead of a device it streams a
// trace file in the plain trace format, as a device streams its capture, in blocks of whole
// records, so that a capture stopped midway holds whole records. Line 1 of the stream keeps the
// trace's magic and names the device: "<magic>;MP300;<driver version>" (the plain trace format is
// described in DecodeUtils.Common.CPlainTrace). The file is named by the SYMEREX_SPY_TRACE
// environment variable. The stream ends when the whole file has been sent or when StopSpyStream
// is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MPSDK
{
    public class CPlainTraceSpyCoupler : ICoupler
    {
        /// <summary>The environment variable naming the trace file to stream.</summary>
        public const string SPY_TRACE_VARIABLE = "SYMEREX_SPY_TRACE";

        public const string DEVICE_NAME = "MP300";

        public const string DRIVER_VERSION = "1.0";

        private const int CHUNK_SIZE = 4096;

        /// <summary>The pause between two chunks.</summary>
        internal const int CHUNK_DELAY_MS = 10;

        private static readonly Encoding TraceEncoding = new UTF8Encoding(false);

        private CancellationTokenSource _stop;

        public Stream GetSpyStream()
        {
            var input = OpenTrace();

            StopSpyStream();

            var writer = new AnonymousPipeServerStream(PipeDirection.Out);
            var reader = new AnonymousPipeClientStream(PipeDirection.In, writer.ClientSafePipeHandle);
            var stop = new CancellationTokenSource();
            _stop = stop;
            Task.Run(() => Stream(input, writer, stop.Token));
            return reader;
        }

        /// <summary>The stream ends after the chunk being sent.</summary>
        public void StopSpyStream()
        {
            if (_stop == null)
            {
                return;
            }
            _stop.Cancel();
            _stop = null;
        }

        /// <summary>The trace file named by SPY_TRACE_VARIABLE, open to read.</summary>
        internal static StreamReader OpenTrace()
        {
            var traceFile = Environment.GetEnvironmentVariable(SPY_TRACE_VARIABLE);
            if (string.IsNullOrWhiteSpace(traceFile))
            {
                throw new InvalidOperationException("No spy trace: set " + SPY_TRACE_VARIABLE + " to a trace file.");
            }
            return new StreamReader(traceFile, TraceEncoding);
        }

        /// <summary>
        /// The trace in chunks of about CHUNK_SIZE bytes that end at a record end; line 1 keeps the
        /// trace's magic (its first 6 characters) and names the device. The input is closed at the end.
        /// </summary>
        internal static IEnumerable<byte[]> ReadChunks(StreamReader input, string deviceName, string driverVersion)
        {
            using (input)
            {
                var line = input.ReadLine();
                if (line == null)
                {
                    yield break;
                }
                var chunk = new StringBuilder(line.Substring(0, Math.Min(6, line.Length)) + ";" + deviceName + ";" + driverVersion + "\n");
                while ((line = input.ReadLine()) != null)
                {
                    chunk.Append(line).Append('\n');
                    if (chunk.Length >= CHUNK_SIZE)
                    {
                        yield return TraceEncoding.GetBytes(chunk.ToString());
                        chunk.Clear();
                    }
                }
                if (chunk.Length > 0)
                {
                    yield return TraceEncoding.GetBytes(chunk.ToString());
                }
            }
        }

        private static void Stream(StreamReader input, AnonymousPipeServerStream writer, CancellationToken stop)
        {
            using (writer)
            {
                try
                {
                    foreach (var chunk in ReadChunks(input, DEVICE_NAME, DRIVER_VERSION))
                    {
                        if (stop.IsCancellationRequested)
                        {
                            break;
                        }
                        writer.Write(chunk, 0, chunk.Length);
                        writer.Flush();
                        stop.WaitHandle.WaitOne(CHUNK_DELAY_MS);
                    }
                }
                catch (IOException)
                {
                    // The reader has closed its end of the stream.
                }
            }
        }
    }
}
