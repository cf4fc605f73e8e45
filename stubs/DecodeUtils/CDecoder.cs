// Stand-in for DecodeUtils.CDecoder of the outside DecodeUtils library. A decoder is either the
// entry decoder (reads the trace and hands on its low-level samples) or a protocol decoder (turns
// the frames of its protocol line into events). Events go out in CEventBlocks through
// EventToOutputStrategy; the last block of a trace is empty, with IsLastBlock and
// NumberOfBlock == -1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DecodeUtils.Common;
using DecodeUtils.Enums;
using DecodeUtils.Events;

namespace DecodeUtils
{
    public class CDecoder
    {
        private const int BlockSize = 100;

        private readonly EFrameFamily _family;
        private readonly List<CEventBase> _pending = new List<CEventBase>();
        private int _blockNumber;
        // Side (0 reader, 1 card) and end of the previous frame, for the FDT.
        private int _lastSide = -1;
        private double _lastEnd;
        private string _lastReaderName;
        private bool _cardFrameSeen;

        /// <summary>Raised when the trace tells which spy device recorded it (a capture does, see CPlainTrace).</summary>
        public static event EventHandler<SourceDeviceChangeEventArgs> SourceDeviceChanged;

        internal CDecoder(string name, bool isEntry, bool isFullDuplex, bool displayDecoder, bool statsEnabled)
        {
            Name = name;
            IsEntry = isEntry;
            IsFullDuplex = isFullDuplex;
            DisplayDecoder = displayDecoder;
            StatsEnabled = statsEnabled;
            _family = CFrameNames.FamilyOf(name);
            ResetCut();
        }

        public string Name { get; private set; }

        public string DecoderName
        {
            get { return Name; }
        }

        public bool IsFullDuplex { get; private set; }
        public bool DisplayDecoder { get; private set; }
        public bool StatsEnabled { get; private set; }

        public CDecoderOptions DecoderOptions { get; set; }
        public CEventToOutputsStrategy EventToOutputStrategy { get; set; }

        /// <summary>Entry decoder: the trace file to read.</summary>
        public string EntryFileName { get; set; }

        /// <summary>Entry decoder: a live capture to read instead of EntryFileName.</summary>
        public Stream InputStream { get; set; }

        /// <summary>Set while the trace comes from a capture in continuous flow.</summary>
        public bool ContinuousFlow { get; set; }

        /// <summary>The input is a live capture: blocks go out event by event.</summary>
        public bool IsContinousFlowActive { get; set; }

        /// <summary>Set while the second trace of a superimposed pair is decoded.</summary>
        public bool IsSuperimposing { get; set; }

        public bool IsAborted { get; private set; }
        public EDecoderState DecoderState { get; set; }

        /// <summary>When true the decoder sends nothing to its strategy.</summary>
        public bool PreventDecoderToSendEventsToOutput { get; set; }

        /// <summary>Entry decoder: whether low-level samples (burst measures) are handed on.</summary>
        public bool AllowBurstMeasures { get; set; }

        internal bool IsEntry { get; private set; }
        internal bool SendEachEvent { get; set; }
        internal double CutFrom { get; private set; }
        internal double CutTo { get; private set; }
        internal float CutFromPercent { get; private set; }
        internal float CutToPercent { get; private set; }

        /// <summary>Entry decoder: progress of the reading, in percent.</summary>
        internal event Action<int> ProgressChanged;

        public void CreateDefaultDecoderOption()
        {
            DecoderOptions = new CDecoderOptions();
        }

        /// <summary>Stops the decoding at the next record.</summary>
        public void Abort()
        {
            IsAborted = true;
        }

        /// <summary>Gap between the end of the previous frame, when the other side sent it, and the start of the event.</summary>
        public double? GetFdtTiming(CEventBase eventBase)
        {
            return eventBase == null ? null : eventBase.Fdt;
        }

        public List<string> GetReaderFrames()
        {
            return IsEntry ? new List<string>() : CFrameNames.ReaderFrames(_family);
        }

        public List<string> GetCardFrames()
        {
            return IsEntry ? new List<string>() : CFrameNames.CardFrames(_family);
        }

        #region Driven by the decoders manager

        internal static void ReportSourceDevice(SpyDevice device)
        {
            var handler = SourceDeviceChanged;
            if (handler != null)
                handler(null, new SourceDeviceChangeEventArgs { SpyDevice = device });
        }

        internal void SetCut(double from, double to, float fromPercent, float toPercent)
        {
            CutFrom = from;
            CutTo = to;
            CutFromPercent = fromPercent;
            CutToPercent = toPercent;
        }

        internal void ResetCut()
        {
            SetCut(0, double.MaxValue, 0f, 100f);
        }

        /// <summary>Forgets the previous trace; a full reset also drops input, flow and cut settings.</summary>
        internal void Reset(bool full)
        {
            IsAborted = false;
            DecoderState = EDecoderState.DECODER_CLOSED;
            BeginTrace();
            if (!full)
                return;
            InputStream = null;
            ContinuousFlow = false;
            IsContinousFlowActive = false;
            ResetCut();
        }

        /// <summary>Forgets the frames of the previous trace (the abort flag stays).</summary>
        internal void BeginTrace()
        {
            _pending.Clear();
            _blockNumber = 0;
            _lastSide = -1;
            _lastReaderName = null;
            _cardFrameSeen = false;
        }

        internal void ReportProgress(int percent)
        {
            var handler = ProgressChanged;
            if (handler != null)
                handler(percent);
        }

        /// <summary>The event of a frame of this decoder's protocol line; fieldOffTime is the field-off time just before it, if any.</summary>
        internal CEvent Decode(CPlainFrame frame, double? fieldOffTime)
        {
            var side = frame.Sender.DirectionIndex();
            var name = CFrameNames.NameOf(_family, frame, _lastReaderName, !_cardFrameSeen);
            if (side == 1)
                _cardFrameSeen = true;
            else
                _lastReaderName = name;

            var timing = new CEventTiming();
            double? fdt = null;
            if (_lastSide == 1 - side)
            {
                fdt = frame.Time - _lastEnd;
                timing.TimingsDetails.Add(side == 1 ? "FDT PCD to PICC" : "FDT PICC to PCD", new CTimingDetail(fdt.Value));
                timing.TimingShortLabel = string.Format(CultureInfo.InvariantCulture, "FDT {0} ns", fdt.Value);
            }
            if (fieldOffTime.HasValue)
                timing.TimingsDetails.Add("tFSOFF", new CTimingDetail(fieldOffTime.Value));
            _lastSide = side;
            _lastEnd = frame.End;

            return new CEvent
            {
                DecoderName = Name,
                ProtocolName = Name,
                Direction = frame.Sender,
                EventDate = frame.Time,
                EventDateEnd = frame.End,
                ValueBytes = frame.Bytes,
                NBBytes = frame.Bytes.Length,
                EventType = new CEventType { EventType = name },
                Status = frame.Error,
                ErrorString = frame.Error.GetErrorName(),
                ValueNode = CFrameNames.BuildNode(_family, name, frame),
                EventTiming = timing,
                Fdt = fdt
            };
        }

        /// <summary>Queues an event; a full block (one event for a live capture) goes out at once.</summary>
        internal void Queue(CEventBase eventBase)
        {
            _pending.Add(eventBase);
            if (_pending.Count >= BlockSize || SendEachEvent)
                SendPending();
        }

        /// <summary>Sends what is queued, then the empty last block.</summary>
        internal void Finish()
        {
            SendPending();
            Send(new CEventBlock
            {
                DecoderName = Name,
                BlockType = IsEntry ? EDecoderType.LOW_LEVEL_DTYPE : EDecoderType.HIGH_LEVEL_DTYPE,
                NumberOfBlock = -1,
                IsLastBlock = true
            });
            DecoderState = EDecoderState.DECODER_CLOSED;
        }

        private void SendPending()
        {
            if (_pending.Count == 0)
                return;
            var block = new CEventBlock
            {
                DecoderName = Name,
                BlockType = IsEntry ? EDecoderType.LOW_LEVEL_DTYPE : EDecoderType.HIGH_LEVEL_DTYPE,
                NumberOfBlock = _blockNumber++,
                EventList = new List<CEventBase>(_pending)
            };
            _pending.Clear();
            Send(block);
        }

        private void Send(CEventBlock block)
        {
            var strategy = EventToOutputStrategy;
            if (PreventDecoderToSendEventsToOutput || strategy == null)
                return;
            strategy.Send(this, block);
        }

        #endregion
    }
}
