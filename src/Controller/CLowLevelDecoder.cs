/*
 * Creates a log drawer on top of the controller's decoder manager and gives it an ETU conversion
 * callback, which also records the last positive frequency the drawer reports. Clear replaces the
 * drawer with a new one. InitLowLevelDecoding starts drawing with fresh, empty result dictionaries
 * and logs any exception instead of throwing it. AbortLowLevelDecoding sets the drawer's Cancel
 * flag.
 */
using System;
using System.Collections.Generic;
using MPLogDrawer;
using MPModel.Tools;
using SymeRex.Business;

namespace SymeRex.Controller
{
    internal class CLowLevelDecoder
    {
        private const double DefaultEtu = 372.0;
        private const double FreqForce = 0;
        private readonly DecodersHandler.CDecodersManager _decodersManager;
        private readonly string _timeUnity;
        private double _freq;
        private CMPLogDrawer _mpLogDrawer;

        public CLowLevelDecoder(CViewerControllerBase controller)
        {
            _decodersManager = controller.DecodersManager;
            _timeUnity = controller.TimeUnity;
            InitDrawer();
        }

        public double Frequency { get { return _freq; } }

        public bool EnableEtuConversion { get; set; }

        private void InitDrawer()
        {
            _mpLogDrawer = new CMPLogDrawer(_decodersManager);
            _mpLogDrawer.ConvertToEtuEvent += ConvertToEtu;
        }

        /// <summary>
        /// With internal date units the result is date / DateDivisor / etuValue × freq; otherwise
        /// it is date / etuValue, so a date of 744 with an ETU of 372 gives 2. A freq of 0 or less
        /// is still used in the formula but does not replace the stored frequency.
        /// </summary>
        internal double ConvertToEtu(double date, double freq, double etuValue)
        {
            if (freq > 0)
            {
                _freq = freq;
            }

            if (_decodersManager.DateUnitIsInternal())
            {
                return ((date / CViewerControllerBase.DateDivisor) / etuValue) * freq;
            }

            return date / etuValue;
        }

        public void Clear()
        {
            // A new drawer is created and subscribed; the old drawer keeps its own subscription to
            // ConvertToEtu.
            InitDrawer();
        }

        public void InitLowLevelDecoding(bool showInViewer)
        {

            try
            {
                var mpLogResults = new Dictionary<string, List<CPoint>>();
                var mpLogDates = new Dictionary<string, CPoint>();
                string entryDecoderName = _decodersManager.EntryDecoderName;
                // _freq is 0 until the conversion callback has seen a positive frequency, so the
                // first run passes 0.
                _mpLogDrawer.InitDrawer(entryDecoderName, DefaultEtu, _freq, FreqForce, _timeUnity, mpLogResults, mpLogDates, ConvertToEtu, true, showInViewer);

            }
            catch (Exception ex)
            {
                CFileTools.TraceError(ex);
            }
        }

        public void AbortLowLevelDecoding()
        {
            if (_mpLogDrawer != null)
                _mpLogDrawer.Cancel = true;
        }

    }
}
