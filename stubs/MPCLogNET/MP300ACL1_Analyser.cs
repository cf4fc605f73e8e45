// Stand-in for MPCLogNET.MP300ACL1_Analyser of the outside MPCLogNET library: copies what an MP300
// spy device streams (a trace in the plain trace format) to the capture file and to Output, the
// decoder's input, and raises Evt_AnalyzeEnded when the device stream ends. The device sends the
// trace as it is, so no separate raw file is written.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace MPCLogNET
{
    public class MP300ACL1_Analyser
    {
        private const int CHUNK_SIZE = 4096;

        private readonly Stream _input;

        private readonly string _captureFile;

        private readonly AnonymousPipeServerStream _outputWriter;

        /// <summary>rawFile is the file of the device's raw bytes.</summary>
        public MP300ACL1_Analyser(Stream input, string captureFile, string rawFile)
        {
            _input = input;
            _captureFile = captureFile;
            _outputWriter = new AnonymousPipeServerStream(PipeDirection.Out);
            Output = new AnonymousPipeClientStream(PipeDirection.In, _outputWriter.ClientSafePipeHandle);
        }

        /// <summary>The capture as it comes, for the decoder.</summary>
        public Stream Output { get; private set; }

        public event EventHandler Evt_AnalyzeEnded;

        public Task StartAnalyzeAsync()
        {
            return Task.Run(() => Analyze());
        }

        private void Analyze()
        {
            try
            {
                using (_outputWriter)
                using (var capture = new FileStream(_captureFile, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Delete))
                {
                    var outputOpen = true;
                    var buffer = new byte[CHUNK_SIZE];
                    int read;
                    while ((read = _input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        capture.Write(buffer, 0, read);
                        capture.Flush();
                        if (!outputOpen)
                        {
                            continue;
                        }
                        try
                        {
                            _outputWriter.Write(buffer, 0, read);
                            _outputWriter.Flush();
                        }
                        catch (IOException)
                        {
                            // The decoder has closed its input: the capture goes on to the file.
                            outputOpen = false;
                        }
                    }
                }
            }
            finally
            {
                var ended = Evt_AnalyzeEnded;
                if (ended != null)
                {
                    ended(this, EventArgs.Empty);
                }
            }
        }
    }
}
