// Stand-in for a spy coupler of the outside MPSDK library: instead of a device it streams a
// trace file in the plain trace format, as a device streams its capture, in chunks. The file is
// named by the SYMEREX_SPY_TRACE environment variable. The stream ends when the whole file has
// been sent or when StopSpyStream is called.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace MPSDK
{
    public class CPlainTraceSpyCoupler : ICoupler
    {
        /// <summary>The environment variable naming the trace file to stream.</summary>
        public const string SPY_TRACE_VARIABLE = "SYMEREX_SPY_TRACE";

        private const int CHUNK_SIZE = 4096;

        /// <summary>The pause between two chunks.</summary>
        private const int CHUNK_DELAY_MS = 10;

        private CancellationTokenSource _stop;

        public Stream GetSpyStream()
        {
            var traceFile = Environment.GetEnvironmentVariable(SPY_TRACE_VARIABLE);
            if (string.IsNullOrWhiteSpace(traceFile))
            {
                throw new InvalidOperationException("No spy trace: set " + SPY_TRACE_VARIABLE + " to a trace file.");
            }

            StopSpyStream();

            var input = File.OpenRead(traceFile);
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

        private static void Stream(FileStream input, AnonymousPipeServerStream writer, CancellationToken stop)
        {
            using (input)
            using (writer)
            {
                var buffer = new byte[CHUNK_SIZE];
                int read;
                try
                {
                    while (!stop.IsCancellationRequested && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, read);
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
