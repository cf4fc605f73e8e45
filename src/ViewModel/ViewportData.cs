using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using LodAlg.LodObj;
using MPModel.Resources;
using MPModel.Tools.ExtensionMethods;
using SymeRex.Controls;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Utils;

namespace SymeRex.ViewModel
{
    /// <summary>
    /// Used for all view that 
    /// contains / allow modification of its ViewPort
    /// 
    /// tips! : min and max dates are in nanoseconds
    /// </summary>
    public class ViewportData : ViewModelBase
    {
        public delegate void CenterDateEventHandler(object sender, DoubleValueChangedEventArgs e);
        public event CenterDateEventHandler CenterChanged;

        public event EventHandler ViewportChangedEvent;

        public EventHandler AnimationFinished;

       #region Members

        // Viewport's duration
        private static double _duration;
        /// <summary>
        /// Viewport and data bounds are static, so every ViewportData instance reads and moves the
        /// same window; a new instance resets them for all views.
        /// </summary>
        private static double _overallStart; //STATIC
        // The total time between data's start and end
        private static double _overallDuration;//STATIC
        // current availale width on the control
        private static double _windowWidth;
        // Viewport's start
        private static double _start;//STATIC

        /// <summary>
        /// Send priority makes each animation tick run ahead of other queued dispatcher work; at
        /// 200 ms per tick, a recentring of five steps takes about one second.
        /// </summary>
        readonly DispatcherTimer _disp = new DispatcherTimer(DispatcherPriority.Send);
        private double _step;
        /// <summary>
        /// Target of the animated pan; dispatcherTimer_Tick moves Start towards it by at most _step
        /// per tick.
        /// </summary>
        private static double _targetStart;

        //Panel ViewportComboBox:
        private static TimeUnit _currentUnit; //current unit time area, useful when unit = PerState
        public static double EtuStart { get; set; }//start of data tagged as EtuStart
        public static double EtuDuration { get; set; }//end of data tagged as EtuEnd
        #endregion

        #region Properties

        public bool ShiftPressed
        {
            get;
            set;
        }

        #endregion

   #region Constructors

           /// <summary>
        /// Constructor for primary view :  
        /// viewport takes the overallstart and overallduration as start and endpoint
        /// </summary>
        /// <param name="overallStart">first date to display</param>
        /// <param name="overallDuration">total duration to display</param>
        /// <param name="start">desired start</param>
        /// <param name="duration">desired width</param>
        public ViewportData(double overallStart, double overallDuration, double start = double.MinValue, double duration = double.MinValue)
        {
            Messenger.Default.Register(this, (Action<WindowSizeChangedMessage>)WidthChanged);
            Messenger.Default.Register(this, (Action<HighLevelDataSelectionChangedMessage>)GridSelectionChanged);
            Messenger.Default.Register(this, (Action<ZoomToDateMessage>) ZoomRequested);
            _overallStart = overallStart;
            _overallDuration = overallDuration;
            Start = _overallStart;
            // double.MinValue marks an argument left at its default; Duration is set before Start
            // so the start clamp in EnforceBoundaries uses the final duration.
            Duration = Math.Abs(duration - Double.MinValue) < Double.Epsilon ? _overallDuration : duration;
            // Start was already set to _overallStart above, so a default start changes nothing
            // here.
            Start = Math.Abs(start - Double.MinValue) < Double.Epsilon ? _overallStart : start;
            _disp.Tick += dispatcherTimer_Tick;
            _disp.Interval = new TimeSpan(0, 0, 0, 0, 200);
            CurrentUnit = TimeUnit.NS;
            ViewportData.EtuChanges = null;
            ViewportData.FreqChanges = null;
            IsZoomed = false;
            Fc = 13560000;
        }

        #endregion

        #region Public Methods

        public bool IsZoomed { get; set; }
        public void Reinit()
        {
            IsZoomed = false;
        }

        private void ZoomRequested(ZoomToDateMessage msg)
        {
            IsZoomed = true;
            CenterViewportTo(msg.Content);
        }

        // Date in ETU
        public double StartInEtu
        {
            get
            {
                // Linear mapping from trace time to ETU: with EtuDuration 1000 and
                // _overallDuration 2,000,000, a start of 500,000 gives 250. It does not subtract
                // _overallStart.
                return _start * (EtuDuration / _overallDuration);
            }
        } 
        public double Start
        {
            get
            {
                return _start;
            }
            set
            {
                // Equal values return early, so no change notification is raised for a no-op
                // assignment.
                if (Math.Abs(value - _start) < Double.Epsilon) return;
                _start = value;
                // Clamping runs before notification so listeners only ever see a window inside the
                // data bounds.
                EnforceBoundaries();
                CenterDate = Start + _duration / 2;
                RaisePropertyChanged("Start");
                OnViewportChanged();
                RaisePropertyChanged("FormattedCenterDate");
            }
        }

        public void OnViewportChanged()
        {
            if (ViewportChangedEvent != null)
            {
                ViewportChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// If the viewport falls out of data bondaries, keep it properly adjusted
        /// </summary>
        private void EnforceBoundaries()
        {
            // The start is first pulled up to the data start; only if the window then overruns the
            // end is it moved back, and the duration is trimmed if the data is shorter than the
            // window.
            _start = Math.Max(_start, OverallStart);
            if (_start + _duration > OverallEnd)
            {
                _start = Math.Max(OverallEnd - _duration, OverallStart);
                // Duration never drops below 0.1 ns, so the width/duration divisions in the
                // conversion helpers stay finite.
                _duration = Math.Max(Math.Min(OverallEnd - _start, _duration), 0.1);
            }
        }

        /// <summary>
        /// End's date of Viewport = Start plus Duration
        /// </summary>
        public double End
        {
            get
            {
                return Start + Duration;
            }
        }

        public double EndInEtu
        {
            get
            {
                return (Start + Duration) * (EtuDuration / _overallDuration);
            }
        }

        public double OverallEnd
        {
            get
            {
                return OverallStart + OverallDuration;
            }
        }

        public double Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (Math.Abs(value - _duration) < Double.Epsilon) return;
                // A zero duration request is turned into a hundredfold zoom of the current
                // duration instead of collapsing the window.
                if (Math.Abs(value) < Double.Epsilon) value = _duration / 100;
                // Clamped to [0.1, OverallDuration] before the bounds check, e.g. asking for 5e9
                // on 2e9 of data gives 2e9.
                _duration = Math.Max(Math.Min(OverallDuration, value), 0.1);
                EnforceBoundaries();
                CenterDate = Start + _duration / 2;
                RaisePropertyChanged("Duration");
                if (_duration > 0)
                {
                    RaisePropertyChanged("FormattedCenterDate");
                }
                OnViewportChanged();
            }
        }

        protected virtual void OnCenterChanged(DoubleValueChangedEventArgs e)
        {
            if (CenterChanged != null)
            {
                CenterChanged(this, e);
            }
        }

        /// <summary>
        /// Center date formatted in the displayed time unit
        /// </summary>
        public string FormattedCenterDate
        {
            get
            {
                return FormatCurrentDate();
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns elementary time unit value for a specific date, useful when unit = PerState
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static ValueChangeStruct GetEtuValue(double date)
        {
            if (EtuChanges == null) return new ValueChangeStruct(0, 0);
            // The second ValueChangeStruct is passed as the comparer; EtuChanges must be sorted by
            // date for the search to be valid.
            var index = EtuChanges.BinarySearch(new ValueChangeStruct(date, 0), new ValueChangeStruct(0, 0));
            if (index < 0)
            {
                // ~index is the first entry after date; stepping back one gives the entry in force
                // at date. Dates before the first entry get (0, 0).
                index = ~index;
                if (index > 0) index--;
                else return new ValueChangeStruct(0, 0);
            }
            return EtuChanges[index];
        }

        /// <summary>
        /// Returns frequence 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static ValueChangeStruct GetFrequence(double date)
        {
            if (ViewportData.FreqChanges == null || ViewportData.FreqChanges.Count == 0) return new ValueChangeStruct(0, 0);
            var index = ViewportData.FreqChanges.BinarySearch(new ValueChangeStruct(date, 0), new ValueChangeStruct(0, 0));
            if (index < 0)
            {
                // A miss takes the change in force at date, the last one before it; dates before
                // the first change take the first one.
                index = Math.Max(~index - 1, 0);
            }
            return ViewportData.FreqChanges[index];
        }


        /// <summary>
        /// Returns center date, formatted in function of chosen timeunit (ns current unit)
        /// </summary>
        /// <returns></returns>
        public string FormatCurrentDate()
        {

            // Every unit except PerFc formats in TraceUnit; CurrentUnit only selects the PerFc
            // path.
            if (CurrentUnit != TimeUnit.PerFc)
            {
                //This is the case PerState but also, per µs, per ETU, etc..
                return TimeFormatter.NanoToString(CenterDate, TimeFormatter.Convert(TraceUnit));
            }
            else
            {
                //in PerFc mode, we need to convert ns into formatted time in function of the carrier frequency
                return TimeFormatter.NanoToPerFcString(CenterDate, Fc);
            }
        }

        //carrier frequency, used by the "unit/fc" displayed mode
        public int Fc { get; set; }

        /// <summary>
        /// Displayed unit:  ns, µs, ms or s
        /// </summary>
        public TimeUnit CurrentUnit
        {
            get
            {
                return _currentUnit;
            }
            set
            {
                _currentUnit = value;
                RaisePropertyChanged("FormattedCenterDate"); //yes, unit change implicitly change also center date value
            }
        }
        /// <summary>
        /// Date exactly at the middle of viewport
        /// </summary>
        public double CenterDate
        {
            get
            {
                // Truncated to whole nanoseconds, so the formatted centre never shows fractions of
                // a nanosecond.
                return (long)(Start + Duration / 2);
            }
            // Assignments elsewhere are ignored; the centre is always derived from Start and
            // Duration.
            set { }
        }

        /// <summary>
        /// Duration of the viewport shared by all views (never below 0.1)
        /// </summary>
        public static double DurationStatic
        {
            get { return _duration; }
            set { _duration = Math.Max(value,0.1); }
        }

        public static double StartStatic
        {
            get { return _start; }
            // Unlike Start, this writes no bounds check and raises no notification.
            set { _start = value; }
        }

        /// <summary>
        /// Duration of the overall data, independent of current duration or zoom
        /// </summary>
        public static double OverallDuration
        {
            get { return _overallDuration; }
        }

        /// <summary>
        /// Duration of the overall data, independent of current duration or zoom
        /// </summary>
        public double DataDuration
        {
            get { return _overallDuration; }
            set { _overallDuration = value; 
                // if current end date is bigger than last data date, change duration.
                if (End> OverallEnd)
                {
                    Duration = OverallEnd - Start;
                }
                RaisePropertyChanged("DataDuration");
                RaisePropertyChanged("OverallDuration");
                RaisePropertyChanged("Start");
                RaisePropertyChanged("Duration");
                OnViewportChanged();
            }
        }

        /// <summary>
        /// Start of the overall data
        /// </summary>
        public static double OverallStart
        {
            get { return _overallStart; }
        }

        /// <summary>
        /// Start of the overall data
        /// </summary>
        public double DataStart
        {
            get { return _overallStart; }
            // Changing the data start does not re-clamp the current window.
            set { _overallStart = value;
            RaisePropertyChanged("DataStart");
            RaisePropertyChanged("OverallStart");
            OnViewportChanged();
            }
        }

        /// <summary>
        /// Width of the current viewport's control/view
        /// </summary>
        public static double WindowWidth
        {
            get { return _windowWidth; }
        }

        public static List<ValueChangeStruct> EtuChanges { get; set; }

        public static List<ValueChangeStruct> FreqChanges { get; set; }

        public Timeunit TraceUnit { get; set; }
        #endregion

        #region Viewport manipulation helpers

        /// <summary>
        /// Move view port with chosen amount in ns
        /// </summary>
        /// <param name="amount"></param>
        public void MoveViewPort(double amount)
        {
            Start += amount;
        }

        ///<summary>
        ///Move view port to amount relative to width.
        ///</summary>
        public void MoveViewPortFromWidth(double amount)
        {
            var viewportRelativeDuration = ToViewportRelativeDuration(amount);
            MoveViewPort(viewportRelativeDuration);
        }

        /// <summary>
        /// When window's size changed, store the new width and adjust the duration
        /// </summary>
        /// <param name="msg"></param>
        private void WidthChanged(WindowSizeChangedMessage msg)
        {
            Size size = msg.Content;
            // The difference is taken against the old width, so the visible span grows or shrinks
            // with the band and the scale is kept; a first width (old width 0) only sets the scale.
            var widthDiff = msg.Content.Width - _windowWidth;
            var viewportRelativeDuration = ToViewportRelativeDuration(widthDiff);
            _windowWidth = size.Width;

            // If the initial AcvtualWidth is zero (as in a mocked designer environment), fallback to zero
            if (Math.Abs(_windowWidth) < Double.Epsilon) return;

            Duration += viewportRelativeDuration;
        }

        /// <summary>
        /// When current high level Data changed, notify the viewport change and move / zoom to the selected data if needed
        /// </summary>
        /// <param name="msg"></param>
        public void GridSelectionChanged(HighLevelDataSelectionChangedMessage msg)
        {
            OnViewportChanged();
            // The viewport change is signalled even when no move is needed, so views redraw for
            // the new selection.
            if (!msg.IsMoveNeeded)
            {
                return;
            }

            if (msg.IsZoomNeeded)
            {
                ScaleViewportTo(msg.Content);
                return;
            }

            CenterViewportTo(msg.Content);
        }

        /// <summary>
        /// Center viewport and adapt scale for adjusting to selected LODElement + its duration
        /// </summary>
        /// <param name="data"></param>
        public void ScaleViewportTo(CLodElement data)
        {
            var targetDuration = data.Duration;
            // A 10% margin on each side, e.g. a 1000 ns element gives a 1200 ns window starting
            // 100 ns before it.
            var margin = targetDuration * 0.1;
            // Duration is set before Start so the start is clamped against the final width.
            Duration = targetDuration + margin * 2;
            Start = data.Date - margin;
        }

        public void ScaleViewportTo(double start, double end)
        {
            var targetDuration = Math.Abs(end - start);
            var margin = targetDuration * 0.1;
            // Fields are written directly so only one round of notifications is raised for both
            // values.
            _duration = targetDuration + margin * 2;
            _start = Math.Min(start, end) - margin;
            EnforceBoundaries();
            CenterDate = Start + Duration / 2;
            RaisePropertyChanged("FormattedCenterDate");
            OnViewportChanged();
        }

        /// <summary>
        /// Center viewport with LODElement's middle at the middle
        /// </summary>
        /// <param name="data"></param>
        public void CenterViewportTo(CLodElement data)
        {
            CenterViewportTo(data.Date + data.Duration / 2);
        }

        private void dispatcherTimer_Tick(object sender, EventArgs args)
        {
            var difference = Math.Abs(_targetStart - _start);
            // Equality to 10 digits stops the animation once the gap is negligible, avoiding
            // endless tiny steps.
            if (!difference.MpEqual10DigitsPrecision(0))
            {
                // Each tick moves at most _step and never overshoots the target.
                Start = _start + Math.Min(_step, difference) * Math.Sign(_targetStart - _start);
            }
            else
            {
                // Snapping to the exact target removes any remaining rounding error before the
                // timer stops.
                Start = _targetStart;
                _disp.Stop();

                if (AnimationFinished != null)
                {
                    AnimationFinished(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Center viewport with the given date at the middle
        /// </summary>
        /// <param name="date"></param>
        public void CenterViewportTo(double date)
        {
            // Ensure we don't go over end of data
            if (date + Duration / 2 > OverallEnd)
            {
                // Near the end of data the target is clamped so the window ends exactly at
                // OverallEnd.
                _targetStart = OverallEnd - Duration;
                // The step is at least a tenth of the window or a fifth of the distance, so a pan
                // takes at most about five ticks. E.g. a 1000 ns window moving 20,000 ns uses 4000
                // ns steps.
                _step = Math.Max(Duration / 10, Math.Abs(_targetStart - _start) / 5);
            }
            else
            {
                _targetStart = Math.Max(date - Duration / 2, OverallStart);
                _step = Math.Max(Duration / 10, Math.Abs(_targetStart - _start) / 5);
            }

            if (!CPersistentContext.AnimatedSetting)
            {
                Start = _targetStart;
            }
            else
            {
                // A running animation is not restarted; it simply heads for the new target with
                // the new step.
                if (!_disp.IsEnabled)
                {
                    _disp.Start();
                }
            }
        }

        #endregion

        /// <summary>
        /// Public conversion function helpers
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static double ToAbsoluteWidth(double duration)
        {
            if (Math.Abs(_overallDuration) < Double.Epsilon)
            {
                return 0;
            }
            var widthRatio = duration / _overallDuration;
            return WindowWidth * widthRatio;
        }

        public static double ToViewportRelativeWidth(double duration, TimeUnit unit = TimeUnit.NS )
        {
            double ratio;
            if (unit == TimeUnit.ETU)
            {
                if (Math.Abs(OverallDuration) < Double.Epsilon)
                {
                    return 0;
                }
                // In ETU mode the window duration is first converted to ETU with the same ratio as
                // StartInEtu, so duration must also be given in ETU.
                ratio = DurationStatic * EtuDuration / OverallDuration;
            }
            else
            {
                if (Math.Abs(DurationStatic) < Double.Epsilon)
                {
                    return 0;
                }
                ratio = DurationStatic;
            }

            var widthRatio = duration / ratio;
            return WindowWidth * widthRatio;
        }

        public static double ToAbsoluteDuration(double width)
        {
            if (Math.Abs(_windowWidth) < Double.Epsilon)
            {
                return 0;
            }
            var widthRatio = width / _windowWidth;
            return OverallDuration * widthRatio;
        }

        public static double ToViewportRelativeDuration(double width)
        {
            if (Math.Abs(_windowWidth) < Double.Epsilon)
            {
                return 0;
            }
            var widthRatio = width / _windowWidth;
            return DurationStatic * widthRatio;
        }

        public static double ToViewportRelativePosition(double date)
        {
            if (Math.Abs(_overallDuration) < Double.Epsilon)
            {
                return 0;
            }
            // Guards on _overallDuration, but divides by _duration, which setters keep at 0.1 or
            // more.
            return (date - _start) * _windowWidth / _duration;
        }

        public static double ToViewportRelativeDate(double position)
        {
            if (Math.Abs(_windowWidth) < Double.Epsilon)
            {
                return 0;
            }
            return position * _duration / _windowWidth + _start;
        }

        public static double ToAbsolutePosition(double date)
        {
            if (Math.Abs(_overallDuration) < Double.Epsilon)
            {
                return 0;
            }
            return (date - _overallStart) * _windowWidth / _overallDuration;
        }

        public static double ToAbsoluteDate(double position)
        {
            // No zero-width guard: with _windowWidth at 0 this returns infinity or NaN.
            return position * _overallDuration / _windowWidth + _overallStart;
        }

        public void SetInterval(double startDate, double endDate)
        {
            double start = startDate;
            double end = endDate;
            // Endpoints may come in either order; they are swapped so the duration is positive.
            if (startDate > endDate)
            {
                start = endDate;
                end = startDate;
            }
            _start = start;
            _duration = Math.Max(0.1, end - start);
            EnforceBoundaries();
            RaisePropertyChanged("Start");
            RaisePropertyChanged("Duration");
            RaisePropertyChanged("FormattedCenterDate");

            // Notifications are raised before this line; that is harmless because CenterDate is
            // computed on read.
            CenterDate = Start + _duration / 2;
            OnViewportChanged();
        }

        internal void ZoomOut()
        {
            IsZoomed = true;
            // Start moves back 5% and the duration grows 10%, keeping the centre roughly fixed;
            // the new end is clamped by EnforceBoundaries.
            Start -= Duration / 20;
            Duration += Duration / 10;
        }

        internal void ZoomIn()
        {
            IsZoomed = true;
            // Dividing by 11 shrinks the window to 10/11, the inverse of ZoomOut's 11/10; Start
            // then moves by 5% of the already reduced duration.
            Duration -= Duration / 11;
            Start += Duration / 20;
        }

        public void ZoomAround(double position, double zoomFactor)
        {
            IsZoomed = true;
            // The date under the cursor is read before the duration changes, because the
            // conversion uses the current window.
            var viewportRelativeDate = ToViewportRelativeDate(position);
            Duration /= zoomFactor;
            // Keeps the date under the cursor fixed: zoom 2 at 400 with Start 0 gives a new Start
            // of 200.
            Start = viewportRelativeDate + (Start - viewportRelativeDate) / zoomFactor;
        }

        /// <summary>
        /// Called when the viewer is closed. Cleanup all references so this instance can be garbage collected.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister(this, (Action<WindowSizeChangedMessage>)WidthChanged);
            Messenger.Default.Unregister(this, (Action<HighLevelDataSelectionChangedMessage>)GridSelectionChanged);
            Messenger.Default.Unregister(this, (Action<ZoomToDateMessage>) ZoomRequested);
            // Clearing the static tables affects every instance, not just this one.
            ViewportData.EtuChanges = null;
            ViewportData.FreqChanges = null;
        }
    };
}
