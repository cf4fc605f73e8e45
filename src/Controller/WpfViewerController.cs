/*
 * Feeds low-level decoding output into the viewer. Each event block, and one final pass after
 * decoding, walks every point series of the event model under LockObj. A series gets a viewer line
 * the first time it has points, and its points are sent to the main view model. The clock and etu
 * series also record frequency and etu changes into ViewportData. Out-of-order points are clamped
 * and copied to an "Errors" series, and the final pass stretches a single-point clock to the end
 * of the viewport; InitLowLevelDecoding resets the per-run state and CloseProject clears the file
 * and cached thresholds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using MPLogDrawer;
using MPModel.Tools.ExtensionMethods;
using MPModel.Tools.Wpf;
using SymeRex.Business;
using SymeRex.Controls;
using SymeRex.Model;
using SymeRex.ViewModel;
using DecodeUtils.Events;


namespace SymeRex.Controller
{
    class WpfViewerController : CViewerControllerBase
    {
        /// <summary>
        /// Series that receives the points found earlier than the point before them.
        /// </summary>
        const string errorsSerieName = "Errors";

        private readonly ViewerViewModel _viewModel;

        private readonly CLowLevelDecoder _lowLevelDecoder;

        /// <summary>
        /// Series that already have a viewer line, so AddLine runs once per series in a decoding
        /// run.
        /// </summary>
        private List<string> _protocolNames = new List<string>();
        private string       _clockName     = string.Empty;

        /// <summary>
        /// Thresholds per series, taken from the first event block that shows the series and kept
        /// until CloseProject.
        /// </summary>
        private readonly Dictionary<string, int?> _thresholdsDictionary = new Dictionary<string, int?>();

        /// <summary>
        /// Set when a clock series holds exactly one point; the final pass then draws that point
        /// out to the viewport end.
        /// </summary>
        private bool    _mustFinishClock;
        private CPoint _clockPoint;

        public WpfViewerController(CViewerModel model, CViewerPluginBase plugin, IViewerInterface ui) : base(model, plugin)
        {
            Interface = ui;
            // The interface must be a ViewerViewModel, or this cast throws.
            _viewModel = (ViewerViewModel) ui;

            _lowLevelDecoder = new CLowLevelDecoder(this);

            Messenger.Default.Register<CloseTraceMessage>(this, CloseTrace);
            Messenger.Default.Register<DecoderConfigMessage>(this, LoadDecoderConfig);
        }

        #region Properties
        /// <summary>
        /// Point dates here are always treated as nanoseconds.
        /// </summary>
        public override string TimeUnity
        {
            get { return "ns"; }
        }
        #endregion

        #region Decoders
        /// <summary>
        /// Adds the series as a visible high-level line; ordonnee plays no part here.
        /// </summary>
        public override void AddSerieTemp(string serieName, int ordonnee, bool visible)
        {
            _viewModel.AddLine(serieName, visible, ProtocolConfiguration.DataLevelDisplay.HighLevel, false, null);
        }

        /// <summary>
        /// Resets the decoder first, then the per-run series list and clock state, so a new run
        /// adds its lines again.
        /// </summary>
        protected override void InitLowLevelDecoding(bool showInViewer)
        {
            _lowLevelDecoder.Clear();
            _lowLevelDecoder.InitLowLevelDecoding(showInViewer);

            _protocolNames = new List<string>();
            _mustFinishClock = false;
            _clockName = string.Empty;
            _clockPoint = null;
        }

        private void LoadDecoderConfig(DecoderConfigMessage msg)
        {
            LoadDecodersConfiguration();
        }

        protected override void AbortLowLevelDecoding()
        {
            if (_lowLevelDecoder != null)
                _lowLevelDecoder.AbortLowLevelDecoding();
        }

        protected override void AppendLabel(string sender, string decoderName)
        {
            _viewModel.AddLine(decoderName + " - " + sender, true, ProtocolConfiguration.DataLevelDisplay.HighLevel, false, null);
        }
        #endregion

        #region Decoding
        /// <summary>
        /// An aborting close only stops decoding; otherwise decoding stops and the project is
        /// closed.
        /// </summary>
        private void CloseTrace(CloseTraceMessage obj)
        {
            if (!obj.Abort)
            {
                AbortDecoding();
                CloseProject();
            }
            else
            {
                AbortDecoding();
            }
        }

        /// <summary>
        /// The base class records the path first, then the view model shows the new file name;
        /// CloseProject passes null here.
        /// </summary>
        protected override void SetMplogFile(string path)
        {
            base.SetMplogFile(path);
            _viewModel.ChangeFileName(path);
        }

        /// <summary>
        /// Called for each decoded event block; does nothing while low-level display is off.
        /// </summary>
        protected override void LowLevelHandler(object sender, CEventBlock ceventblock)
        {
            if (!ViewerDisplayLL)
                return;

            // Not the last pass: the clock is drawn to the end of the viewport only once, by
            // DisplayLowLevel, or each block would push the viewport's end 5% further.
            DisplayLowLevelPartial(false, ceventblock);
        }

        /// <summary>
        /// Shared by the per-block and final passes. LockObj keeps passes from interleaving;
        /// nothing is drawn once the decoder is aborted, unless the spy is still streaming.
        /// </summary>
        private void DisplayLowLevelPartial(bool last,  CEventBlock ceventblock = null)
        {
            lock (LockObj)
            {
                if (EntryDecoder.IsAborted && !SpyIsStreaming)
                    return;

                BrowseLowLevel(ceventblock);

                if (_mustFinishClock)
                {
                    if (last)
                    {
                        // The clock's last value is drawn up to OverallEnd, labelled with the
                        // frequency rounded to two decimals in en-US "n" format, e.g. 3.5712 gives
                        // "3.57 MHz" and 1234.5 gives "1,234.50 MHz".
                        _viewModel.MainViewModel.AddLowLevelEvent(_clockPoint.YValue, _viewModel.MainViewModel.ViewportData.OverallEnd, _viewModel.MainViewModel.ViewportData.EndInEtu,
                                                  string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:n} MHz", Math.Round(_lowLevelDecoder.Frequency, 2)), _clockName, _clockPoint.OtherIndication, _clockPoint.Sender, false, EventModel.IsDecodingEnded);
                    }
                }

                RefreshProtocols();
            }
        }

        private void BrowseLowLevel(CEventBlock ceventblock)
        {
            List<string> keys = EventModel.PointKeys();

            foreach (string serieName in keys)
            {
                int? thresholds = GetThresholds(serieName, ceventblock);

                Interface.UpdateDateUnit(EventModel.DateUnitIsNs);

                List<CPoint> points = EventModel.GetPoints_Lod(serieName);

                if (points.Count > 0)
                {
                    // A series whose only two points both sit at x 0 is skipped: no line and no
                    // points.
                    if (points.Count == 2 && Math.Abs(points[0].XValue) < double.Epsilon && Math.Abs(points[1].XValue) < double.Epsilon)
                        continue;
                    if (!_protocolNames.Contains(serieName))
                    {
                        // add new column
                        _viewModel.AddLine(serieName, true, ProtocolConfiguration.DataLevelDisplay.LowLevel, true, thresholds);
                    }

                    //Add specific points
                    AddLowLevelPoints(points, serieName, thresholds);

                    //Save infos to handle
                    if (String.Compare(serieName, "clock", StringComparison.OrdinalIgnoreCase) == 0 && points.Count == 1)
                    {
                        _mustFinishClock = true;
                        _clockName = serieName;
                        _clockPoint = points[0];
                    }

                    //Save clock change for measuring   
                    if (String.Compare(serieName, "clock", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (ViewportData.FreqChanges == null)
                            ViewportData.FreqChanges = new List<ValueChangeStruct>();

                        // With nanosecond dates, each titled clock point gives its frequency from
                        // the title's first number, parsed as en-US, e.g. "3.57 MHz" yields 3.57
                        // at that point's x.
                        if (EventModel.DateUnitIsNs)
                        {
                            foreach (var p in points)
                            {
                                if (p.Title != null)
                                {
                                    MatchCollection myMatchCllection = Regex.Matches(p.Title, @"\d+[,?|\.?]\d*");
                                    double tempTitle = 0;
                                    tempTitle = Convert.ToDouble(myMatchCllection[0].ToString(), new CultureInfo("en-US"));

                                    ViewportData.FreqChanges.Add(new ValueChangeStruct(p.XValue, tempTitle));
                                }
                            }
                        }
                        else
                        {
                            // Otherwise each change is the gap between consecutive clock points,
                            // recorded at the earlier x, and gaps equal to zero are skipped. For
                            // example, x 100, 150, 150, 210 gives (100, 50) and (150, 60).
                            for (int i = 1; i < points.Count; i++)
                            {
                                double tempDiff = points[i].XValue - points[i - 1].XValue;

                                if (!tempDiff.MpEqual10DigitsPrecision(0))
                                    ViewportData.FreqChanges.Add(new ValueChangeStruct(points[i - 1].XValue, tempDiff));
                            }
                        }
                    }

                    //Save infos to etu changing
                    if (String.Compare(serieName, "etu changes", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (ViewportData.EtuChanges == null)
                            ViewportData.EtuChanges = new List<ValueChangeStruct>();

                        foreach (CPoint p in points)
                        {
                            if (p.Title != null)
                            {
                                double tempTitle = 0;
                                // A title that fails to parse still adds an etu change, with the
                                // value 0.
                                Double.TryParse(p.Title,out tempTitle);

                                ViewportData.EtuChanges.Add(new ValueChangeStruct(p.XValue, tempTitle));
                            }
                        }
                    }
                   
                    // The name is recorded only after the series is handled, so the check above
                    // adds its line just once.
                    if (!_protocolNames.Contains(serieName))
                        _protocolNames.Add(serieName);
                }
            }
        }

        /// <summary>
        /// Sends each point one step late: the previous point goes out when the next arrives, and
        /// the last one after the loop. A point whose whole x is below the previous one's is moved
        /// to the previous x and flagged, e.g. 200.9 then 199.5 clamps to 200.9, while 200.9 then
        /// 200.1 is kept. Flagged points of any series but "Vr" are also added to the Errors
        /// series, whose line is created on first use.
        /// </summary>
        private void AddLowLevelPoints(List<CPoint> lstPoints, String serieName, int? thresholds)
        {
            CPoint prev = null;

            foreach (var p in lstPoints)
            {
                if (prev != null)
                {
                    if ((p != null) && (prev != null) && ((long) p.XValue - (long) prev.XValue < 0))
                    {
                        p.XValue = prev.XValue;
                        p.IsError = true;

                        if (String.Compare(serieName, "Vr", StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            if (!_protocolNames.Contains(errorsSerieName))
                            {
                                _viewModel.AddLine(errorsSerieName, true, ProtocolConfiguration.DataLevelDisplay.LowLevel, true, thresholds);
                                _protocolNames.Add(errorsSerieName);
                            }
                            _viewModel.MainViewModel.AddLowLevelEvent(p, errorsSerieName, EventModel.IsDecodingEnded);
                        }
                    }
                    _viewModel.MainViewModel.AddLowLevelEvent(prev, serieName, EventModel.IsDecodingEnded);
                }
                prev = p;
            }

            if (prev != null)
            {
                _viewModel.MainViewModel.AddLowLevelEvent(prev, serieName, EventModel.IsDecodingEnded);
            }
        }

        /// <summary>
        /// With a block, the cached value for the series wins, and a series not seen before stores
        /// the block's thresholds. Without a block, the cached value is returned, or null for an
        /// unknown series.
        /// </summary>
        private int? GetThresholds(string serieName, CEventBlock ceventblock = null)
        {
            if (ceventblock != null)
            {
                int? thresholds;
                if (_thresholdsDictionary.TryGetValue(serieName, out thresholds))
                {
                    return thresholds;
                }
                else
                {
                    _thresholdsDictionary.Add(serieName, ceventblock.Thresholds);
                    return ceventblock.Thresholds;
                }
            }
            else
            {
                int? thresholds;
                return !_thresholdsDictionary.TryGetValue(serieName, out thresholds) ? null : thresholds;
            }
        }

        /// <summary>
        /// Final pass; only this one draws the single-point clock to the viewport end.
        /// </summary>
        protected override void DisplayLowLevel()
        {
            if (!ViewerDisplayLL)
                return;

            DisplayLowLevelPartial(true);
        }
        #endregion

        #region Load
        /// <summary>
        /// Removes the series, clears the main and superimposed file paths, marks no file loaded
        /// and forgets cached thresholds.
        /// </summary>
        public void CloseProject()
        {
            ClearSeries();
            SetMplogFile(null);
            ViewerModel.SuperimposedMplogPath = null;

            IsFileLoaded = false;

            _thresholdsDictionary.Clear();
        }
        #endregion

    }
}
