using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using LodAlg.LodObj;
using SymeRex.Controls;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Utils;
using SymeRex.ViewModel.TraceViewModels;
using WPFControls.Collection;

namespace SymeRex.ViewModel.Cursor
    {
    /// <summary>
    ///     Abstract ViewModel for a cursor.
    /// </summary>
    public abstract class AbstractCursorViewModel : ViewModelBase
        {
        #region ETU Manipulation

        /// <summary>
        /// Fallback ETU used by GetDateEtu when the viewport reports an ETU of 0, so the division
        /// there always has a nonzero divisor.
        /// </summary>
        private const double DefaultEtu = 372.0d;

        #endregion

        #region Options

            /// <summary>
            /// Max width of a event which will be used for magnetize the cursor
            /// </summary>
        private const double MagnetWidthTrigger = 200;

        #endregion

        #region Events

        public event EventHandler ShownValueChanged;

        #endregion

        #region Constructors

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="cursor">Model cursor object.</param>
        /// <param name="viewModels">List with all events.</param>
        /// <param name="viewport">Viewport to bind.</param>
        /// <param name="color">Color of the cursor.</param>
        protected AbstractCursorViewModel(Model.Cursor cursor, ObservableCollectionExtended<TraceViewModel> viewModels, ViewportData viewport, Color color, Timeunit traceUnit, int frequencyCarrier)
            {
            Cursor = cursor;
            Color = color;
            _traceUnitBase = traceUnit;

            // Only visible, magnetic trace lines pass the filter, so MagnetizeDate never snaps to
            // hidden or non-magnetic lines.
            FilteredViewModels = new ListCollectionView(viewModels) { Filter = IsVisible };
            _viewport = viewport;

            _viewport.ViewportChangedEvent += ViewportChanged;

            Visibility = Visibility.Visible;
            _showLabel = true;

            Cursor.ShownValueChanged += CursorOnShownValueChanged;
            // Setting ShownValue here fires CursorOnShownValueChanged, so the handler must be
            // attached first; FilteredViewModels must also exist by now because that handler
            // refreshes it.
            Cursor.ShownValue = ViewportData.StartStatic + ViewportData.DurationStatic / 2; //Center of viewport.
            
            Messenger.Default.Register<CursorUnitChangedMessage>(this, OnCursorUnitChanged);

            // Each flag is persisted for its own kind of trace, so, as the main view model does,
            // ETU counts only on a contact trace and PerFc only on another one: never both.
            _isPerFc = MPModel.Resources.CPersistentContext.IsPerFrequency && !MPModel.Resources.CPersistentContext.IsContactTrace;
            _isEtuActivated = MPModel.Resources.CPersistentContext.IsEtuTest && MPModel.Resources.CPersistentContext.IsContactTrace;
            _fc = frequencyCarrier;
                    _traceUnit = _traceUnitBase;
                    if (_isEtuActivated)
                        {
                    _traceUnit = Timeunit.Etu;
                    }
                    if (_isPerFc)
                        {
                    _traceUnit = Timeunit.PerFc;
                    }
            }

        private void OnCursorUnitChanged(CursorUnitChangedMessage message)
            {
            _isPerFc = message.IsEPerFrequencyActivated;
            _fc = message.Fc;
            _isEtuActivated = message.IsEtuActivated;

            // As in the constructor; the main view model never sends both flags on.
            _traceUnit = _traceUnitBase;
            if (_isEtuActivated)
                {
                _traceUnit = Timeunit.Etu;
                }
            if (_isPerFc)
                {
                _traceUnit = Timeunit.PerFc;
                }

            // Listeners are told once _traceUnit is recomputed, so what they read is in the new unit.
            if (ShownValueChanged != null)
                {
                ShownValueChanged(this, null);
                }
            RaisePropertyChanged(() => FormattedDate);
            }

        #endregion

        #region Properties

        #region ShowLabel

        private bool _showLabel;

        /// <summary>
        /// Show the label of the cursor ? Label is the date time.
        /// </summary>
        public virtual bool ShowLabel {
            get { return _showLabel; }
            set {
                _showLabel = value;
                RaisePropertyChanged(() => ShowLabel);
            }
        }

        #endregion

        #region Size and location
        /// <summary>
        ///     Date of cursor.
        /// </summary>
        public double Date {
            get { return Cursor.ShownValue; }
            set { Cursor.ShownValue = value; }
        }

        #region ETU Manipulation

        public ValueChangeStruct CurrentEtu {
            // Each read queries the viewport and caches the result in _currentEtu, which
            // GetDateEtu(false) reads later.
            get { return _currentEtu = ViewportData.GetEtuValue(Date); }
            }

        public ValueChangeStruct CurrentFrequence {
            get { return _currentFrequence = ViewportData.GetFrequence(Date); }
        }

        private bool _isEtuActivated;
        private bool _isPerFc;
        private int _fc;
        private ValueChangeStruct _currentEtu;
        private ValueChangeStruct _currentFrequence;

        /// <summary>
        /// Converts the cursor date into a count of ETUs. With recalculate false it uses the values
        /// cached by the last read of CurrentEtu and CurrentFrequence; these stay zero until a
        /// first read, so the result is then 0.
        /// </summary>
        public double GetDateEtu(bool recalculate)
            {
            double frequency, etu;

            if(recalculate)
                {
                frequency = this.CurrentFrequence.Value;
                etu = this.CurrentEtu.Value;
                }
            else
                {
                frequency = _currentFrequence.Value;
                etu = _currentEtu.Value;
                }

            // Si l'ETU est à 0 c'est que l'on a pas d'ETU, alors on affecte une valeur par défaut
            if (etu == 0)
            {
                etu = DefaultEtu;
            }
            // For a Clk trace the date is divided by the ETU alone, e.g. 744 / 372 = 2. For other
            // units the date in ns is taken in us and divided by etu / frequency (MHz), e.g.
            // 744000 / 1000 / (372 / 2) = 4. It returns 0 when the frequency is 0 on a non-Clk trace.
            return
                ((etu == 0)
                // Division par 0 impossible
                 ||
                 ((_traceUnitBase != Timeunit.Clk)
                && (frequency == 0)))
                    ? 0
                    : ((_traceUnitBase == Timeunit.Clk)
                    ? Date / etu
                    : (Date / 1000) / (etu / frequency));
            }

        #endregion

        /// <summary>
        ///     Cursor date formatted.
        /// </summary>
        public string FormattedDate
            {
            get
                {
                if (_isEtuActivated)
                    {
                    return
                     TimeFormatter.NanoToString(GetDateEtu(true), TimeFormatter.Convert(_traceUnit));
                    }
                if (!_isPerFc)
                    {
                    return
                    TimeFormatter.NanoToString(Date, TimeFormatter.Convert(_traceUnit));
                    }
                return TimeFormatter.NanoToPerFcString(Date, _fc);
                }
            }

        /// <summary>
        ///     Color of cursor.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        ///     Cursor margin in viewport
        /// </summary>
        public Thickness CursorMargin { get { return GetMargin(); } }

        /// <summary>
        ///     Get the best date which is nearest from evenement.
        /// </summary>
        public double MagnetizeDate {
            get {
                // MinValue marks "nothing found". An event whose date really equals
                // Double.MinValue would also be treated as no match.
                double bestDate = Double.MinValue;
                double bestDuration = Double.MaxValue;
                double currentDate;

                // +/-100px around cursor
                var minDate = Date - ViewportData.ToViewportRelativeDuration(100);
                var maxDate = Date + ViewportData.ToViewportRelativeDuration(100);

                foreach (TraceViewModel timelineLineVm in FilteredViewModels)
                    {
                    if (timelineLineVm.Configuration.IsHighLevel)
                        {
                        // High-level lines may snap to both the start and the end of an event. The
                        // shapes in the next block snap to the start only.
                        foreach (CLodElement e in timelineLineVm.EventList)
                            {
                            currentDate = e.Date;
                            if (IsDateIn(currentDate, minDate, maxDate))
                                {
                                double currentDuration = Math.Abs(currentDate - Date);
                                // A strict comparison, so on a tie the first event met in list
                                // order is kept.
                                if (currentDuration < bestDuration)
                                    {
                                    bestDuration = currentDuration;
                                    bestDate = currentDate;
                                    }
                                }
                            currentDate = e.EndDate;
                            if (IsDateIn(currentDate, minDate, maxDate))
                                {
                                double currentDuration = Math.Abs(currentDate - Date);
                                if (currentDuration < bestDuration)
                                    {
                                    bestDuration = currentDuration;
                                    bestDate = currentDate;
                                    }
                                }
                            }
                        }

                    // These flags are independent of IsHighLevel, so a line can be scanned by both
                    // loops; this only repeats candidates and does not change the result.
                    if (timelineLineVm.Configuration.IsRectangle || timelineLineVm.Configuration.IsCrenel || timelineLineVm.Configuration.IsIcon || timelineLineVm.Configuration.IsPoint)
                        {
                        foreach (CLodElement e in timelineLineVm.EventList)
                            {
                            currentDate = e.Date;
                            if (IsDateIn(currentDate, minDate, maxDate))
                                {
                                double currentDuration = Math.Abs(currentDate - Date);
                                if (currentDuration < bestDuration)
                                    {
                                    bestDuration = currentDuration;
                                    bestDate = currentDate;
                                    }
                                }
                            }
                        }
                    }
                // If no event lies within the window, the current date is returned unchanged.
                return bestDate == Double.MinValue ? Date : bestDate;
                }
            }

        /// <summary>
        ///     Cursor visiblity
        /// </summary>
        public Visibility Visibility {
            get { return _visibility; }
            set {
                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                }
            }

        private Visibility _visibility;
            
        #endregion

        #endregion

        #region Bindings callback

        private void CursorOnShownValueChanged(object sender, EventArgs eventArgs)
            {
            // Refreshes the filter by date.
            FilteredViewModels.Refresh();
            if (ShownValueChanged != null)
                {
                ShownValueChanged(this, null);
                }
            RaisePropertyChanged(() => Date);
            RaisePropertyChanged(() => FormattedDate);
            RaisePropertyChanged(() => CursorMargin);
            }

        private void ViewportChanged(object sender, EventArgs args)
            {
            RaisePropertyChanged(() => CursorMargin);
            }

        #endregion

        #region Helper methods

        private readonly ViewportData _viewport;
        protected ListCollectionView FilteredViewModels;
        protected Model.Cursor Cursor;
        private SymeRex.Controls.Timeunit _traceUnit;
        private SymeRex.Controls.Timeunit _traceUnitBase;

        /// <summary>
        /// Get the cursor margins (left and top). Use the ViewportData.ToViewportRelativePosition function and add a left margin.
        /// The left margin ends with '- 5' because the size of the triangle at the top is 10 pixels and apply a middle.
        /// For example, if the cursor has to be at 15 upon the viewport, it's with 15 - 5 = 10 that the cursor will be placed after calibrate it.
        /// </summary>
        /// <returns>The cursors margins</returns>
        protected abstract Thickness GetMargin();

        /// <summary>
        /// Determine if a date is between min and max.
        /// </summary>
        /// <param name="date">date to test.</param>
        /// <param name="min">lower date to test.</param>
        /// <param name="max">upper date to test.</param>
        /// <returns>A boolean to know if the date is between min and max or not</returns>
        private bool IsDateIn(double date, double min, double max) {
            return (date >= min
                && date <= max);
            }

        /// <summary>
        /// Check whether a TimelineLineViewModel is Visible or not
        /// </summary>
        /// <param name="timelineLineVm">TimelineLineVm to evaluate</param>
        /// <returns>Whether a TimelineLineViewModel is Visible or not</returns>
        private bool IsVisible(object timelineLineVm) {
            // Only TraceViewModel items are expected in the source collection; any other item
            // throws here.
            TraceViewModel tmp = (TraceViewModel)timelineLineVm;
            if (tmp.Configuration.Visibility != Visibility.Visible) {
                return false;
                }
            if (!tmp.Configuration.Magnetic) {
                return false;
                }
            return true;
            }

        #endregion

        #region MVVM Cleanup

        /// <summary>
        ///     Remove everything
        /// </summary>
        public override void Cleanup()
            {
            base.Cleanup();
            // Unregistering detaches the cursor from the static Messenger and from the model and
            // viewport events. Any subscription still attached could keep this object alive and
            // keep firing on it after cleanup.
            Messenger.Default.Unregister<CursorUnitChangedMessage>(this, OnCursorUnitChanged);

            if (Cursor != null)
                {
                Cursor.ShownValueChanged -= CursorOnShownValueChanged;
                }
            if(_viewport != null)
                {
                _viewport.ViewportChangedEvent -= ViewportChanged;
                }
            Cursor = null;
            FilteredViewModels = null;
            }

        #endregion
        }
    }
