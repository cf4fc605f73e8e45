// Stand-in for DecodeUtils.FilterAndTrigger of the outside DecodeUtils library: applies the
// CDecoderOptions while a trace is decoded.
// - Filter (per decoder): with ActivateFilter, a frame whose type is not true in FrameFilter is
//   hidden (EventShouldNotBeDisplayed, not ShowInViewerFilter).
// - Trigger (one for the trace, from the first decoder whose options turn it on): the frames of
//   the decoders with ActivateTrigger are output from the first frame meeting TriggerCondition (or
//   the first field change, for FIELD) on, preceded by the BeforeFrameTrigger frames before it;
//   with ActivateAfterFrame only AfterFrameTrigger more frames follow, and unless SingleTrigger
//   the trigger is then armed again.
using System;
using System.Collections.Generic;
using System.Linq;
using DecodeUtils.Common;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using MPModel.Enums;

namespace DecodeUtils
{
    public static class FilterAndTrigger
    {
        private static CDecoderOptions _trigger;
        private static bool _open;
        private static bool _done;
        private static int _afterLeft;
        private static bool _fieldOn;
        private static readonly Queue<KeyValuePair<CDecoder, CEventBase>> Before = new Queue<KeyValuePair<CDecoder, CEventBase>>();

        /// <summary>Date of the frame being decoded.</summary>
        public static double CurrentDateEvent { get; set; }

        /// <summary>Date of the first trigger of the trace.</summary>
        public static double DateFirstEvent { get; set; }

        /// <summary>Whether the trigger has fired in this trace.</summary>
        public static bool FirstEventFound { get; set; }

        /// <summary>Starts a trace: takes the trigger settings of the first decoder that turns it on.</summary>
        internal static void Start(IEnumerable<CDecoder> decoders)
        {
            _trigger = decoders.Select(d => d.DecoderOptions).FirstOrDefault(o => o != null && o.ActivateTrigger);
            _open = false;
            _done = false;
            _afterLeft = 0;
            _fieldOn = false;
            Before.Clear();
            CurrentDateEvent = 0;
            DateFirstEvent = 0;
            FirstEventFound = false;
        }

        /// <summary>A low-level sample: a field change may fire a FIELD trigger.</summary>
        internal static void OnSample(CPlainSample sample, Action<CDecoder, CEventBase> output)
        {
            if (!string.Equals(sample.Series, "Field", StringComparison.OrdinalIgnoreCase))
                return;
            var on = sample.Value > 0;
            var changed = on != _fieldOn;
            _fieldOn = on;
            if (!changed || _trigger == null || _trigger.TriggerCondition != ETriggerCondition.FIELD || _open || _done)
                return;
            var key = on ? "Power On" : "Power Off";
            if (_trigger.FieldTrigger != null && _trigger.FieldTrigger.Any(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)))
                Open(sample.Time, output);
        }

        /// <summary>A decoded frame: filters it, then outputs it, keeps it for later or drops it by the trigger.</summary>
        internal static void OnEvent(CDecoder decoder, CEvent e, Action<CDecoder, CEventBase> output)
        {
            CurrentDateEvent = e.EventDate;
            ApplyFilter(decoder.DecoderOptions, e);

            if (_trigger == null || decoder.DecoderOptions == null || !decoder.DecoderOptions.ActivateTrigger)
            {
                output(decoder, e);
                return;
            }

            if (!_open)
            {
                if (_done || !Matches(e))
                {
                    if (_trigger.BeforeFrameTrigger > 0)
                    {
                        Before.Enqueue(new KeyValuePair<CDecoder, CEventBase>(decoder, e));
                        while (Before.Count > _trigger.BeforeFrameTrigger)
                            Before.Dequeue();
                    }
                    return;
                }
                Open(e.EventDate, output);
                output(decoder, e);
                if (_trigger.ActivateAfterFrame && _afterLeft <= 0)
                    Close();
                return;
            }

            output(decoder, e);
            if (_trigger.ActivateAfterFrame && --_afterLeft <= 0)
                Close();
        }

        private static void ApplyFilter(CDecoderOptions options, CEventBase e)
        {
            if (options == null || !options.ActivateFilter)
                return;
            bool selected;
            var shown = options.FrameFilter != null && options.FrameFilter.TryGetValue(e.EventType.EventType, out selected) && selected;
            e.ShowInViewerFilter = shown;
            e.EventShouldNotBeDisplayed = !shown;
        }

        private static void Open(double date, Action<CDecoder, CEventBase> output)
        {
            if (!FirstEventFound)
                DateFirstEvent = date;
            FirstEventFound = true;
            _open = true;
            _afterLeft = _trigger.AfterFrameTrigger;
            while (Before.Count > 0)
            {
                var kept = Before.Dequeue();
                output(kept.Key, kept.Value);
            }
        }

        private static void Close()
        {
            _open = false;
            _done = _trigger.SingleTrigger;
        }

        private static bool Matches(CEvent e)
        {
            switch (_trigger.TriggerCondition)
            {
                case ETriggerCondition.ERROR:
                    if (e.Status == EErrorCode.NO_ERROR || _trigger.ErrorTrigger == null)
                        return false;
                    var code = e.Status.ToString().Replace('_', ' ');
                    var label = e.Status.GetErrorName();
                    return _trigger.ErrorTrigger.Any(k => code.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0
                                                          || label.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0);
                case ETriggerCondition.FIELD:
                    return false;
                default:
                    var side = e.IsCard() ? "Card" : "Reader";
                    if (_trigger.DetectionFrameTrigger == null || !_trigger.DetectionFrameTrigger.Any(k => string.Equals(k, side, StringComparison.OrdinalIgnoreCase)))
                        return false;
                    return string.IsNullOrEmpty(_trigger.ByteTrigger) || BytesMatch(_trigger.ByteTrigger, _trigger.MaskTrigger ?? string.Empty, CPlainTrace.BytesToHex(e.ValueBytes));
            }
        }

        /// <summary>
        /// Whether the frame's hex digits start with the pattern: each pattern digit is compared
        /// under its mask digit (missing mask digits are F), '*' stands for any digits.
        /// </summary>
        private static bool BytesMatch(string pattern, string mask, string hex)
        {
            return Match(pattern.ToUpperInvariant(), 0, 0, mask, hex, 0);
        }

        private static bool Match(string pattern, int pi, int maskIndex, string mask, string hex, int hi)
        {
            if (pi == pattern.Length)
                return true;
            if (pattern[pi] == '*')
            {
                for (var skip = hi; skip <= hex.Length; skip++)
                    if (Match(pattern, pi + 1, maskIndex, mask, hex, skip))
                        return true;
                return false;
            }
            if (hi >= hex.Length)
                return false;
            var m = maskIndex < mask.Length ? Nibble(mask[maskIndex]) : 0xF;
            var p = Nibble(pattern[pi]);
            var f = Nibble(hex[hi]);
            if (p < 0 || m < 0 || (p & m) != (f & m))
                return false;
            return Match(pattern, pi + 1, maskIndex + 1, mask, hex, hi + 1);
        }

        private static int Nibble(char c)
        {
            return Uri.IsHexDigit(c) ? Convert.ToInt32(c.ToString(), 16) : -1;
        }
    }
}
