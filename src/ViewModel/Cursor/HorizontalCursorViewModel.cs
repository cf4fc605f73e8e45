using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using SymeRex.Model;
using SymeRex.Utils;

namespace SymeRex.ViewModel.Cursor
    {
    /// <summary>
    /// The ViewModel for the horizontal cursor
    /// The cursor for viewing values of a timeline
    /// </summary>
    public class HorizontalCursorViewModel : ViewModelBase
        {
        #region Constructors

        /// <summary>
        /// The main constructor for the horizontal cursors
        /// </summary>
        /// <param name="cursor">
        /// The cursor
        /// </param>
        /// <param name="minValue">
        /// The min value of the timeline which will own this cursor
        /// </param>
        /// <param name="maxValue">
        /// The max value of the timeline which will own this cursor
        /// </param>
        /// <param name="height">
        /// The height of the timeline which will own this cursor
        /// </param>
        /// <param name="configuration">
        /// The timeline configuration which will own this cursor
        /// </param>
        /// <param name="color">
        /// The color of the cursor
        /// </param>
        /// <param name="value">
        /// The value which will initialize this cursor
        /// </param>
        /// <param name="isHeightVisibility">
        /// If you have to know of the type of the timeline : numerical or discrete.
        /// The numerical cursor has a red line.
        /// The discrete cursor does not have a red line
        /// </param>
        public HorizontalCursorViewModel(SymeRex.Model.Cursor cursor, double minValue, double maxValue, double height
                                         , ProtocolConfiguration configuration, Color color,
                                         double value = Double.MinValue, bool isHeightVisibility = false)
            {
            Cursor = cursor;
            MinValue = minValue;
            MaxValue = maxValue;
            Color = color;
            IsHeightVisibility = isHeightVisibility;
            TimelineHeight = height;
            Configuration = configuration;
            // The handler is attached before Value is set, so the initial value also raises the
            // margin and label notifications.
            _cursor.ShownValueChanged += OnShownValueChanged;
            // Double.MinValue is the default meaning "no value given", and the cursor then starts
            // midway. For example, min 0 and max 5000 give 2500. Any value passed in is clamped by
            // the Value setter.
            Value = value > Double.MinValue ? value : minValue + (maxValue - minValue) / 2;
            }

        #endregion

        #region Properties Fields

        private double _timelineHeight;
        private Visibility _isLargeEnough;
        private SymeRex.Model.Cursor _cursor;

        #endregion

        #region Properties

        /// <summary>
        /// Cursor on the timeline
        /// </summary>
        public SymeRex.Model.Cursor Cursor {
            get { return _cursor; }
            set { _cursor = value; }
            }

        /// <summary>
        /// The value which is shown
        /// </summary>
        public double Value {
            get { return _cursor.ShownValue; }
            set {
                // The shown value is clamped to [MinValue, MaxValue], so the margins never place
                // the cursor outside the timeline.
                if (value < MinValue) {
                    _cursor.ShownValue = MinValue;
                    }
                else if (value > MaxValue) {
                    _cursor.ShownValue = MaxValue;
                    }
                else {
                    _cursor.ShownValue = value;
                    }
                }
            }

        /// <summary>
        /// The value which is shown adapted to the timeline
        /// Value is the value with many decimal, FormattedValue is the value which is shown
        /// For example, for the Voltage, we can have 4.56 V, 4576 mV or 4 500 000 µV
        /// This value is adapted to the timeline
        /// </summary>
        public string FormattedValue {
            get {
                if (Configuration.IsCurrent) {
                    return CurrentFormatter.MilliToString(Value);
                }
                if (Configuration.IsVoltage) {
                    return VoltageFormatter.MilliToString(Value);
                }
                if (Configuration.IsPower) {
                    return PowerFormatter.MilliToString(Value);
                }
                // Only current, voltage and power lines have a formatter; any other configuration
                // shows this fixed text.
                return "Erreur de type";
                }
            }

        /// <summary>
        /// Min value on the timeline
        /// </summary>
        public double MinValue { get; set; }

        /// <summary>
        /// Max value on the timeline
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// Should not use that property, but it works.
        /// We assume that we will never shown DiscreteCursor with numerical value and vice-versa
        /// So the cursor will never show Arrow for one and SizeNS for the other
        /// </summary>
        public System.Windows.Input.Cursor MouseCursor {
            get { return IsHeightVisibility ? Cursors.Arrow : Cursors.SizeNS; }
            }

        /// <summary>
        /// For know if the type of the HorizontalCursor
        /// </summary>
        public bool IsHeightVisibility { get; set; }

        /// <summary>
        /// Show the cursor only if the height of the timeline is higher than the height trigger
        /// </summary>
        public Visibility IsLargeEnough {
            get { return _isLargeEnough; }
            set {
                _isLargeEnough = value;
                RaisePropertyChanged(() => IsLargeEnough);
                }
            }

        /// <summary>
        /// Height of the timeline
        /// </summary>
        public double TimelineHeight {
            get { return _timelineHeight; }
            set {
                _timelineHeight = value;
                // A cursor with IsHeightVisibility set is collapsed when the timeline is 50 px
                // high or less. Other cursors are always visible.
                IsLargeEnough = IsHeightVisibility
                                    ? TimelineHeight > HeightTrigger ? Visibility.Visible : Visibility.Collapsed
                                    : Visibility.Visible;
                RaisePropertyChanged(()=>CursorMargin);
                RaisePropertyChanged(()=>LabelMargin);
                }
            }

        /// <summary>
        /// Timeline's configuration (numerical or discret)
        /// </summary>
        public ProtocolConfiguration Configuration { get; set; }

        /// <summary>
        /// The color of the cursor, could be global (black) or specific (a random color)
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Left and top margins of the cursor
        /// </summary>
        public Thickness CursorMargin {
            get {
                var bottom = ValueComputationHelper.ToHeight(Value, MaxValue, MinValue, TimelineHeight);
                return new Thickness(0, 0, 0, bottom);
                }
            }

        /// <summary>
        /// Left and top margins of the label
        /// </summary>
        public Thickness LabelMargin {
            get {
                var bottom = CursorMargin.Bottom;
                // When the label would reach past the top of the timeline, it is drawn under the
                // line. For example, with height 100 and bottom 95, 95 + 10 > 100 gives a margin
                // of 87, versus 25 + 5 = 30 for bottom 25.
                if (bottom + 10 > TimelineHeight) {
                    return new Thickness(0, 0, 0, bottom - 8); 
                    }
                return new Thickness(0, 0, 0, bottom + 5);
                }
            }

        private const int HeightTrigger = 50; 
        #endregion
        
        #region Callbacks

        /// <summary>
        /// Update the value when the cursor move
        /// </summary>
        /// <param name="sender">the ObservableObject who calls the event</param>
        /// <param name="eventArgs"></param>
        private void OnShownValueChanged(object sender, EventArgs eventArgs) {
            RaisePropertyChanged("CursorMargin");
            RaisePropertyChanged("LabelMargin");
            RaisePropertyChanged("FormattedValue");
            }

        #endregion

        #region MVVM Cleanup

        /// <summary>
        ///     Remove everything
        /// </summary>
        public override void Cleanup()
            {
            base.Cleanup();
            // The model cursor can outlive this object, so the handler is detached first.
            if (_cursor != null)
                {
                _cursor.ShownValueChanged -= OnShownValueChanged;
                }
            Cursor = null;
            if (Configuration != null)
                {
                Configuration.Cleanup();
                }
            Configuration = null;
            }

        #endregion
        }
    }
