// Stand-in for MPCLogNET.Mp007.Mp007Analyzer of the outside MPCLogNET library: takes what an MP007
// device sends (MpSpyData blocks published on MPSDK4's MpEventAggregator, a trace in the plain
// trace format), writes it to the capture file behind an Mp007FileHeader record, and streams it
// to the decoder through StreamInput. The capture ends with an empty block from the device, or
// with Cmd_StopRead or Cmd_CommunicationLost; StreamInput then ends once all was read.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using MPCLogNET.Mp007.Args;
using MPCLogNET.Mp007.Streams;
using MPSDK4.DataObjects;
using MPSDK4.Tools;

namespace MPCLogNET.Mp007
{
    public class Mp007Analyzer
    {
        private readonly object _lock = new object();

        private readonly Mp007FileArgs _args;

        private readonly AnonymousPipeServerStream _inputWriter;

        /// <summary>The blocks still to stream to the decoder; written by a task of their own, so a
        /// slow reader never holds up the device.</summary>
        private readonly BlockingCollection<byte[]> _toStream = new BlockingCollection<byte[]>();

        private Mp007OutputStream _captureFile;

        private object _subscription;

        private AutoResetEvent _dataStarted;

        private bool _ended;

        public Mp007Analyzer(Mp007FileArgs args)
        {
            _args = args;
            _inputWriter = new AnonymousPipeServerStream(PipeDirection.Out);
            StreamInput = new AnonymousPipeClientStream(PipeDirection.In, _inputWriter.ClientSafePipeHandle);
        }

        /// <summary>The capture as it comes, for the decoder: a trace in the plain trace format.</summary>
        public Stream StreamInput { get; private set; }

        /// <summary>
        /// Creates the capture file with its header and starts taking the device's data.
        /// dataStarted is set when the first data arrives.
        /// The stand-in has no key to seal the device's licences with, so the header carries none:
        /// a capture opened again shows only what needs no licence.
        /// </summary>
        public void StartAnalyze(AutoResetEvent dataStarted)
        {
            lock (_lock)
            {
                _dataStarted = dataStarted;
                _captureFile = new Mp007OutputStream(_args.MpLogFileName, FileMode.Create);
                _captureFile.Serialize(new Mp007FileHeader
                {
                    FileVersion = _args.FileVersion,
                    Licenses = new List<string>(),
                    SerialNumber = _args.MachineIdentifier,
                    CreationDate = _args.CreationDate
                });
                _captureFile.Flush();
                Task.Run(() => StreamToDecoder());
                _subscription = MpEventAggregator.Subscribe<MpSpyData>(OnSpyData);
            }
        }

        /// <summary>Stops taking the device's data and ends the capture.</summary>
        public void Cmd_StopRead()
        {
            EndCapture();
        }

        /// <summary>The link to the device is gone: no more data can come, the capture ends.</summary>
        public void Cmd_CommunicationLost()
        {
            EndCapture();
        }

        private void OnSpyData(MpSpyData spyData)
        {
            if (spyData.Data == null || spyData.Data.Length == 0)
            {
                EndCapture();
                return;
            }

            lock (_lock)
            {
                if (_ended)
                {
                    return;
                }
                _captureFile.Write(spyData.Data, 0, spyData.Data.Length);
                _captureFile.Flush();
                _toStream.Add((byte[])spyData.Data.Clone());
                if (_dataStarted != null)
                {
                    _dataStarted.Set();
                    _dataStarted = null;
                }
            }
        }

        private void EndCapture()
        {
            lock (_lock)
            {
                if (_ended)
                {
                    return;
                }
                _ended = true;
                if (_subscription != null)
                {
                    MpEventAggregator.Unsubscribe(_subscription);
                }
                if (_captureFile != null)
                {
                    _captureFile.Dispose();
                }
                _toStream.CompleteAdding();
                if (_captureFile == null)
                {
                    // Not started: nothing streams to the decoder, its input ends at once.
                    _inputWriter.Dispose();
                }
            }
        }

        private void StreamToDecoder()
        {
            using (_inputWriter)
            {
                try
                {
                    foreach (var block in _toStream.GetConsumingEnumerable())
                    {
                        _inputWriter.Write(block, 0, block.Length);
                        _inputWriter.Flush();
                    }
                }
                catch (IOException)
                {
                    // The decoder has closed its input.
                }
            }
        }
    }
}
