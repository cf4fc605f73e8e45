// Stand-in for MPLogDrawer.CMPLogDrawer of the outside MPLogDrawer library: takes the low-level
// samples the entry decoder reads from the trace and puts them, as CPoints, in EventModel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DecodeUtils;
using DecodeUtils.Events;
using DecodersHandler;

namespace MPLogDrawer
{
    /// <summary>Converts a date to ETU, given the clock frequency (MHz) and the ETU length (clock cycles).</summary>
    public delegate double ConvertToEtuHandler(double date, double freq, double etu);

    public class CMPLogDrawer
    {
        private readonly CDecodersManager _decodersManager;
        private double _etu;
        private double _freq;
        private double _freqForce;
        private double _unitFactor = 1;
        private ConvertToEtuHandler _convertToEtu;
        private Dictionary<string, List<CPoint>> _results;
        private Dictionary<string, CPoint> _lastPoints;

        public CMPLogDrawer(CDecodersManager decodersManager)
        {
            _decodersManager = decodersManager;
        }

        /// <summary>Asked for the ETU date of each point when InitDrawer got no converter.</summary>
        public event ConvertToEtuHandler ConvertToEtuEvent;

        /// <summary>When set, further samples are ignored.</summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Hooks the drawer on the entry decoder's output for the next decoding. etu and freq are
        /// the values until the trace's "etu changes" and "clock" samples give others; a positive
        /// freqForce replaces the clock frequency. Points are dated in timeUnity ("ns", "us",
        /// "ms" or "s"); results receives every point by series, lastPoints the last one.
        /// </summary>
        public void InitDrawer(string entryDecoderName, double etu, double freq, double freqForce, string timeUnity,
                               Dictionary<string, List<CPoint>> results, Dictionary<string, CPoint> lastPoints,
                               ConvertToEtuHandler convertToEtu, bool clearModel, bool showInViewer)
        {
            var entryDecoder = _decodersManager.GetDecoder(entryDecoderName);
            if (entryDecoder == null)
                throw new ArgumentException("No entry decoder named " + entryDecoderName + ".");

            _etu = etu;
            _freq = freq;
            _freqForce = freqForce;
            _unitFactor = UnitFactor(timeUnity);
            _results = results;
            _lastPoints = lastPoints;
            _convertToEtu = convertToEtu;
            Cancel = false;
            if (clearModel)
                EventModel.Clear();

            // The drawer gets the samples whether or not the trace is shown; the viewer's own
            // handlers come after it.
            entryDecoder.EventToOutputStrategy = new CEventToOutputsStrategy(true, false, OnEntryBlock);
        }

        private void OnEntryBlock(object sender, CEventBlock block)
        {
            if (Cancel)
                return;

            EventModel.DateUnitIsNs = block.DateUnitIsNs() && _unitFactor == 1;
            foreach (var sample in block.EventList.OfType<CSampleEvent>())
            {
                if (string.Equals(sample.Series, "clock", StringComparison.OrdinalIgnoreCase))
                    _freq = FirstNumber(sample.Title, _freq);
                if (string.Equals(sample.Series, "etu changes", StringComparison.OrdinalIgnoreCase))
                    _etu = FirstNumber(sample.Title, _etu);

                var convert = _convertToEtu ?? ConvertToEtuEvent;
                var freq = _freqForce > 0 ? _freqForce : _freq;
                var etuDate = convert != null && _etu > 0 ? convert(sample.EventDate, freq, _etu) : 0;
                var point = new CPoint(sample.EventDate * _unitFactor, sample.Value, etuDate) { Title = sample.Title };

                EventModel.Add(sample.Series, point);
                if (_results != null)
                {
                    List<CPoint> points;
                    if (!_results.TryGetValue(sample.Series, out points))
                        _results.Add(sample.Series, points = new List<CPoint>());
                    points.Add(point);
                }
                if (_lastPoints != null)
                    _lastPoints[sample.Series] = point;
            }

            if (block.IsLastBlock)
                EventModel.IsDecodingEnded = true;
        }

        private static double UnitFactor(string timeUnity)
        {
            switch (timeUnity)
            {
                case "us":
                case "µs":
                    return 1e-3;
                case "ms":
                    return 1e-6;
                case "s":
                    return 1e-9;
                default:
                    return 1;
            }
        }

        private static double FirstNumber(string text, double otherwise)
        {
            if (text == null)
                return otherwise;
            var match = Regex.Match(text, @"\d+(\.\d+)?");
            return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : otherwise;
        }
    }
}
