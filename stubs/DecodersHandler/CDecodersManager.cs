// Stand-in for DecodersHandler.CDecodersManager of the outside DecodersHandler library: loads the
// interpreter configuration (*.MPIcf) and runs the decoders over a trace in the plain format
// (described in DecodeUtils.Common.CPlainTrace).
//
// Interpreter configuration, plain XML:
//   <Interpreters entry="MPLog">
//     <Decoder name="ISO7816 Char" fullDuplex="false" display="true" stats="true" />
//     <Decoder name="7816-4(C)" fullDuplex="false" display="true" stats="true" />
//   </Interpreters>
// entry names the entry decoder (reads the trace and hands its low-level samples on); each
// Decoder is a protocol decoder taking the frames whose protocol line is its name (fullDuplex,
// display and stats default to false, true, true). Frames of other protocol lines are not output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DecodeUtils;
using DecodeUtils.Common;
using DecodeUtils.Events;

namespace DecodersHandler
{
    public delegate void StateChangeEventHandler(int progress);

    public delegate void UnlockDecoderChangeEventHandler(List<string> decoders);

    public class CDecodersManager
    {
        public enum EInterpretersLoadedState
        {
            NOT_LOADED,
            LOADED
        }

        private static readonly CDecodersManager Instance = new CDecodersManager();

        private List<CDecoder> _decoders = new List<CDecoder>();
        private bool _isMp007;
        private bool _showLowLevel = true;
        private bool _traceIsFile;

        // Field state of the trace being decoded, for the field-off time (tFSOFF) of the next frame.
        private bool _fieldOn;
        private double? _fieldOffDate;
        private double? _pendingFieldOff;

        public static CDecodersManager DecodersManager
        {
            get { return Instance; }
        }

        public EInterpretersLoadedState InterpretersLoadedState { get; private set; }

        public CDecoder EntryDecoder { get; private set; }

        public string EntryDecoderName
        {
            get { return EntryDecoder == null ? null : EntryDecoder.Name; }
        }

        /// <summary>The entry decoder, then the protocol decoders in configuration order.</summary>
        public IEnumerable<CDecoder> Decoders
        {
            get { return _decoders.ToList(); }
        }

        public int DecodersCount
        {
            get { return _decoders.Count; }
        }

        public CDecoder this[string name]
        {
            get { return GetDecoder(name); }
        }

        /// <summary>Progress of the decoding, in percent.</summary>
        public event StateChangeEventHandler StateChangeEvent;

        /// <summary>Decoders a trace's licences unlock; plain traces carry no licences, so it is never raised.</summary>
#pragma warning disable 67
        public event UnlockDecoderChangeEventHandler UnlockDecoderChangeEvent;
#pragma warning restore 67

        /// <summary>The decoder of that name, or null.</summary>
        public CDecoder GetDecoder(string name)
        {
            return _decoders.FirstOrDefault(d => d.Name == name);
        }

        /// <summary>Replaces the decoders by those of an interpreter configuration file.</summary>
        public void LoadDecodersFromXml(string path)
        {
            var root = XDocument.Load(path).Root;
            if (root == null || root.Name.LocalName != "Interpreters")
                throw new CDecoderException(CDecoderException.NoInterpreters, path + " is not an interpreters configuration.");
            var entryName = (string)root.Attribute("entry");
            if (string.IsNullOrWhiteSpace(entryName))
                throw new CDecoderException(CDecoderException.NoInterpreters, path + " names no entry decoder.");

            var decoders = new List<CDecoder> { new CDecoder(entryName, true, false, false, false) };
            foreach (var element in root.Elements("Decoder"))
            {
                var name = (string)element.Attribute("name");
                if (string.IsNullOrWhiteSpace(name) || decoders.Any(d => d.Name == name))
                    continue;
                decoders.Add(new CDecoder(name, false, Flag(element, "fullDuplex", false), Flag(element, "display", true), Flag(element, "stats", true)));
            }

            _decoders = decoders;
            EntryDecoder = decoders[0];
            InterpretersLoadedState = EInterpretersLoadedState.LOADED;
        }

        private static bool Flag(XElement element, string attribute, bool defaultValue)
        {
            var value = (string)element.Attribute(attribute);
            bool flag;
            return value != null && bool.TryParse(value, out flag) ? flag : defaultValue;
        }

        /// <summary>Makes the decoders ready for a new trace: no input, no flow, no cut, all low-level samples.</summary>
        public void InitDecoders()
        {
            foreach (var decoder in _decoders)
                decoder.Reset(true);
            _isMp007 = false;
            _showLowLevel = true;
        }

        /// <summary>Makes the decoders ready for the next trace of a pair, keeping input and settings.</summary>
        public void ReinitDecoders()
        {
            foreach (var decoder in _decoders)
                decoder.Reset(false);
        }

        public void SetContinuousFlow(bool continuousFlow)
        {
            foreach (var decoder in _decoders)
                decoder.ContinuousFlow = continuousFlow;
        }

        /// <summary>Marks the input as an MP007 capture.</summary>
        public void SetIsMp007(bool isMp007)
        {
            _isMp007 = isMp007;
        }

        /// <summary>Whether the entry decoder hands on the low-level samples.</summary>
        public void SetShowLowLevel(bool showLowLevel)
        {
            _showLowLevel = showLowLevel;
        }

        /// <summary>
        /// Keeps only the records from fromDate to toDate (ns) and, for a trace file, within
        /// fromPercent to toPercent of the trace's time span.
        /// </summary>
        public void SetCutValuesToDecoder(string decoderName, double fromDate, double toDate, float fromPercent, float toPercent)
        {
            var decoder = GetDecoder(decoderName);
            if (decoder != null)
                decoder.SetCut(fromDate, toDate, fromPercent, toPercent);
        }

        /// <summary>True when dates are in the decoders' own unit, the nanosecond, as in every plain trace.</summary>
        public bool DateUnitIsInternal()
        {
            return true;
        }

        /// <summary>Whether the last decoded trace can take a second trace over it: a trace file, not a capture.</summary>
        public bool CurrentTraceIsSuperimposable()
        {
            return _traceIsFile && !_isMp007;
        }

        /// <summary>Forwards the decoders' progress to StateChangeEvent.</summary>
        public void SetStateChangeEventHandler()
        {
            foreach (var decoder in _decoders)
            {
                decoder.ProgressChanged -= OnDecoderProgress;
                decoder.ProgressChanged += OnDecoderProgress;
            }
        }

        /// <summary>Would forward licence unlocks; plain traces carry none.</summary>
        public void SetUnlockDecoderEventHandler()
        {
        }

        private void OnDecoderProgress(int progress)
        {
            var handler = StateChangeEvent;
            if (handler != null)
                handler(progress);
        }

        /// <summary>
        /// Decodes the entry decoder's input (InputStream, else EntryFileName) and returns once
        /// every block, the last ones included, has been handed to the strategies. An aborted
        /// decoding stops without last blocks.
        /// </summary>
        public void GetDecodedEvents()
        {
            var entry = EntryDecoder;
            if (entry == null)
                throw new CDecoderException(CDecoderException.NoInterpreters, "No interpreters are loaded.");
            var protocolDecoders = _decoders.Where(d => d != entry).ToList();

            foreach (var decoder in _decoders)
            {
                decoder.BeginTrace();
                decoder.DecoderState = EDecoderState.DECODER_RUNNING;
            }
            FilterAndTrigger.Start(protocolDecoders);
            _fieldOn = false;
            _fieldOffDate = null;
            _pendingFieldOff = null;

            var live = entry.InputStream != null;
            var source = live ? "The capture" : entry.EntryFileName;
            // A live capture goes out event by event, a file block by block.
            foreach (var decoder in _decoders)
                decoder.SendEachEvent = live || entry.IsContinousFlowActive;
            Action<CDecoder, CEventBase> output = (decoder, e) => decoder.Queue(e);

            try
            {
                using (var reader = live
                    ? new StreamReader(entry.InputStream, CPlainTrace.TraceEncoding, false, 4096, true)
                    : new StreamReader(new FileStream(entry.EntryFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), CPlainTrace.TraceEncoding))
                {
                    SpyDevice device;
                    CPlainTrace.ReadMagic(reader, out device);
                    if (device != null)
                        CDecoder.ReportSourceDevice(device);
                    _traceIsFile = !live;

                    IEnumerable<CPlainRecord> records = CPlainTrace.ReadRecords(reader);
                    var from = entry.CutFrom;
                    var to = entry.CutTo;
                    var total = 0;
                    if (!live)
                    {
                        // A whole file: the cut percentages apply to its time span.
                        var all = records.ToList();
                        total = all.Count;
                        if (total > 0)
                        {
                            var start = all.Min(r => r.Time);
                            var span = all.Max(r => r is CPlainFrame ? ((CPlainFrame)r).End : r.Time) - start;
                            from = Math.Max(from, start + span * entry.CutFromPercent / 100);
                            to = Math.Min(to, start + span * entry.CutToPercent / 100);
                        }
                        records = all;
                    }

                    var count = 0;
                    var lastPercent = -1;
                    foreach (var record in records)
                    {
                        if (entry.IsAborted)
                            return;
                        if (total > 0 && ++count * 100 / total != lastPercent)
                        {
                            lastPercent = count * 100 / total;
                            entry.ReportProgress(lastPercent);
                        }
                        if (record.Time < from || record.Time > to)
                            continue;

                        var sample = record as CPlainSample;
                        if (sample != null)
                        {
                            OnSample(entry, sample, output);
                            continue;
                        }

                        var frame = (CPlainFrame)record;
                        var frameDecoder = GetDecoder(frame.Protocol);
                        if (frameDecoder == null || frameDecoder == entry)
                            continue;
                        var decoded = frameDecoder.Decode(frame, _pendingFieldOff);
                        _pendingFieldOff = null;
                        FilterAndTrigger.OnEvent(frameDecoder, decoded, output);
                    }
                }
            }
            catch (FormatException ex)
            {
                throw new CDecoderException(CDecoderException.InvalidTrace, source + ": " + ex.Message, ex);
            }
            finally
            {
                if (entry.IsAborted)
                    foreach (var decoder in _decoders)
                        decoder.DecoderState = EDecoderState.DECODER_CLOSED;
            }

            entry.Finish();
            foreach (var decoder in protocolDecoders)
                decoder.Finish();
        }

        private void OnSample(CDecoder entry, CPlainSample sample, Action<CDecoder, CEventBase> output)
        {
            if (string.Equals(sample.Series, "Field", StringComparison.OrdinalIgnoreCase))
            {
                var on = sample.Value > 0;
                if (!on && _fieldOn)
                    _fieldOffDate = sample.Time;
                if (on && !_fieldOn && _fieldOffDate.HasValue)
                    _pendingFieldOff = sample.Time - _fieldOffDate.Value;
                _fieldOn = on;
            }

            FilterAndTrigger.OnSample(sample, output);

            if (!entry.AllowBurstMeasures || !_showLowLevel)
                return;
            entry.Queue(new CSampleEvent
            {
                DecoderName = entry.Name,
                ProtocolName = sample.Series,
                EventType = new CEventType { EventType = sample.Series },
                EventDate = sample.Time,
                EventDateEnd = sample.Time,
                Series = sample.Series,
                Value = sample.Value,
                Title = sample.Title,
                ValueNode = new CEventNode { Value = sample.Series, ShortValue = sample.Title },
                EventShouldNotBeDisplayed = true,
                ErrorString = "None"
            });
        }
    }
}
