/*
 * Holds the values of one event row in a detail grid and turns its timing values into display
 * strings. Times are stored as doubles, and each formatted property passes them through
 * FormatDate. FormatDate chooses clock, per-carrier or nanosecond output from TraceUnit and from
 * carrier settings that the constructor first reads from CPersistentContext. A UnitChangedMessage
 * on the default messenger replaces those settings and announces every time-formatted property
 * again. Selection is pushed up to the owning DetailGridViewModel, and Cleanup releases the parent
 * and node references.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Controls;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Utils;
using MPModel.Resources;
using System.Collections.Generic;

namespace SymeRex.ViewModel
{
    public class EventDetailRowViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Owning grid, which receives this row when it becomes selected. Cleanup sets it to null,
        /// so the row must not be selected after Cleanup.
        /// </summary>
        DetailGridViewModel _parent = null;

        /// <summary>
        /// Fixed label exposed read-only through All; nothing in this class changes it.
        /// </summary>
        string _all = "All Events";
        /// <summary>
        /// Cached display settings read by FormatDate: the per-carrier mode flag and the carrier
        /// value. The constructor seeds them from CPersistentContext and each UnitChangedMessage
        /// replaces them.
        /// </summary>
        private bool _isPerFc;
        private int _fc;
        private double _start;
        private double _end;
        private string _title;
        private string _sender;
        private byte _directionIndex;
        private string _protocol;
        private string _protocolName;
        private int _nbBytes;
        private string _error;
        private string _rawBytes;
        private double? _fdt;
        private string _bitRate;
        private double? _egt;
        private double? _sofHigh;
        private double? _soflow;
        private double? _tr0;
        private double? _tr1;
        private double? _eof;
        private double? _tFSOFF;
        private bool _selected;
        /// <summary>
        /// Rows start expanded.
        /// </summary>
        private bool _isExpanded = true;
        #endregion

        #region .ctor
        /// <summary>
        /// Passing Messenger.Default makes MessengerInstance the application-wide messenger, so the
        /// registration below receives unit changes sent through it.
        /// </summary>
        public EventDetailRowViewModel(DetailGridViewModel parent) : base(Messenger.Default)
        {
            _parent = parent;
            // Only the starting unit settings come from the persisted context; later ones arrive
            // only through OnUnitChanged.
            _fc = CPersistentContext.FrequencyCarrier;
            _isPerFc = CPersistentContext.IsPerFrequency;
            MessengerInstance.Register<UnitChangedMessage>(this, OnUnitChanged);
        }
        #endregion

        #region Properties

        public string All
        {
            get { return _all; }
        }
        public double Start
        {
            get { return _start; }
            // Setting Start raises only Start. StartDate and FormattedDuration are recomputed on
            // every read, and their notifications are raised together only in OnUnitChanged.
            set { _start = value; this.RaisePropertyChanged(() => Start); }
        }
        public string StartDate { get { return FormatDate(Start); } }

        public double End
        {
            get { return _end; }
            set { _end = value; this.RaisePropertyChanged(() => End); }
        }
        public string FormattedEnd { get { return FormatDate(End); } }

        /// <summary>
        /// Derived on each read. For example, Start 1000 and End 1500 give 500, which
        /// FormattedDuration formats with the same unit rules as a timestamp.
        /// </summary>
        public double Duration { get { return End - Start; } }
        public string FormattedDuration { get { return FormatDate(Duration); } }

        public string Title
        {
            get { return _title; }
            set { _title = value; this.RaisePropertyChanged(() => Title); }
        }

        public string Sender
        {
            get { return _sender; }
            set { _sender = value; this.RaisePropertyChanged(() => Sender); }
        }

        public byte DirectionIndex
        {
            get { return _directionIndex; }
            set { _directionIndex = value; this.RaisePropertyChanged(() => DirectionIndex); }
        }

        public string Protocol
        {
            get { return _protocol; }
            set { _protocol = value; this.RaisePropertyChanged(() => Protocol); }
        }

        public string ProtocolName
        {
            get { return _protocolName; }
            set { _protocolName = value; this.RaisePropertyChanged(() => ProtocolName); }
        }

        public int NbBytes
        {
            get { return _nbBytes; }
            set { _nbBytes = value; this.RaisePropertyChanged(() => NbBytes); }
        }
        /// <summary>
        /// The "D" format gives plain decimal digits, so 12 becomes "12 byte(s)"; the text is
        /// rebuilt on each read.
        /// </summary>
        public string FormattedBytesCount { get { return NbBytes.ToString("D") + " byte(s)"; } }

        public string Error
        {
            get { return _error; }
            set { _error = value; this.RaisePropertyChanged(() => Error); }
        }

        public string RawBytes
        {
            get { return _rawBytes; }
            set { _rawBytes = value; this.RaisePropertyChanged(() => RawBytes); }
        }

        public double? Fdt
        {
            get { return _fdt; }
            set { _fdt = value; this.RaisePropertyChanged(() => Fdt); }
        }
        /// <summary>
        /// Timing values are optional: a null value yields an empty string instead of a formatted
        /// time. The same pattern holds for each ...Format property below.
        /// </summary>
        public string FdtFormat { get { return Fdt != null ? FormatDate(Fdt.Value) : string.Empty; }}

        public string BitRate
        {
            get { return _bitRate; }
            set { _bitRate = value; this.RaisePropertyChanged(() => BitRate); }
        }

        public double? Egt
        {
            get { return _egt; }
            set { _egt = value; this.RaisePropertyChanged(() => Egt); }
        }
        public string EgtFormat { get { return Egt != null ? FormatDate(Egt.Value) : string.Empty; } }

        public double? SofHigh
        {
            get { return _sofHigh; }
            set { _sofHigh = value; this.RaisePropertyChanged(() => SofHigh); }
        }
        public string SofHighFormat { get { return SofHigh != null ? FormatDate(SofHigh.Value) : string.Empty; } }

        public double? SofLow
        {
            get { return _soflow; }
            set { _soflow = value; this.RaisePropertyChanged(() => SofLow); }
        }
        public string SofLowFormat { get { return SofLow != null ? FormatDate(SofLow.Value) : string.Empty; } }

        public double? Tr0
        {
            get { return _tr0; }
            set { _tr0 = value; this.RaisePropertyChanged(() => Tr0); }
        }
        public string Tr0Format { get { return Tr0 != null ? FormatDate(Tr0.Value) : string.Empty; } }

        public double? Tr1
        {
            get { return _tr1; }
            set { _tr1 = value; this.RaisePropertyChanged(() => Tr1); }
        }
        public string Tr1Format { get { return Tr1 != null ? FormatDate(Tr1.Value) : string.Empty; } }

        public double? Eof
        {
            get { return _eof; }
            set { _eof = value; this.RaisePropertyChanged(() => Eof); }
        }
        public string EofFormat { get { return Eof != null ? FormatDate(Eof.Value) : string.Empty; } }

        public double? TFSOFF
        {
            get { return _tFSOFF; }
            set { _tFSOFF = value; this.RaisePropertyChanged(() => TFSOFF); }
        }
        public string TFSOFFFormat { get { return TFSOFF != null ? FormatDate(TFSOFF.Value) : string.Empty; } }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;

                // Only a true value is pushed to the parent; setting false leaves the grid's
                // SelectedDetailRow as it was.
                if (_selected) _parent.SelectedDetailRow = this;

                this.RaisePropertyChanged(() => Selected);

            }
        }

        /// <summary>
        /// Variant of the Selected setter that writes the field directly. The parent is updated
        /// through SetAndSelectedDetailRow with the caller's tag rather than through
        /// SelectedDetailRow, and the notification is raised only after the parent has been
        /// updated.
        /// </summary>
        public void SelectCurrentDetailRow(bool isSelected, string from)
        {
            _selected = isSelected;

            if (_selected)
                _parent.SetAndSelectedDetailRow(this, from);

            this.RaisePropertyChanged(() => Selected);
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value;  this.RaisePropertyChanged(() => IsExpanded); }
        }

        public DetailGridViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Plain auto-properties that raise no notification. TraceUnit chooses the FormatDate
        /// branch, so it has to be set before the formatted values are first read.
        /// </summary>
        public long LookupPosition { get; set; }
        public IEnumerable<HighLevelEventDetail> Nodes { get; set; }
        public Timeunit TraceUnit { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Stores the new per-carrier flag and carrier, then announces every time-formatted
        /// property so that bindings read them again through FormatDate. FormattedBytesCount is
        /// left out because it does not depend on the unit.
        /// </summary>
        private void OnUnitChanged(UnitChangedMessage obj)
        {
            _isPerFc = obj.IsEPerFrequencyActivated;
            _fc = obj.Fc;
            RaisePropertyChanged(() => StartDate);
            RaisePropertyChanged(() => FormattedEnd);
            RaisePropertyChanged(() => FormattedDuration);
            RaisePropertyChanged(() => FdtFormat);
            RaisePropertyChanged(() => EgtFormat);
            RaisePropertyChanged(() => SofHighFormat);
            RaisePropertyChanged(() => SofLowFormat);
            RaisePropertyChanged(() => Tr0Format);
            RaisePropertyChanged(() => Tr1Format);
            RaisePropertyChanged(() => EofFormat);
            RaisePropertyChanged(() => TFSOFFFormat);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Three cases are checked in order. A Clk trace uses clock formatting whatever the carrier
        /// settings are. Otherwise, per-carrier formatting with _fc applies when per-frequency mode
        /// is on and the global context is not a contact trace. Everything else is shown in
        /// nanosecond units. IsContactTrace is read live on each call, while _isPerFc and _fc are
        /// the cached values.
        /// </summary>
        private string FormatDate(double date)
        {
            if (TraceUnit == Timeunit.Clk)
                return date.NanoToString(TimeUnit.CLK);
            else
                if (_isPerFc && !CPersistentContext.IsContactTrace)
                    return date.NanoToPerFcString(_fc);
                else
                    return date.NanoToString(TimeUnit.NS);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The row leaves the messenger, then nodes are cleaned one by one before the reference is
        /// dropped. The parent link is cut so the row does not keep the grid alive.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _parent = null;
            if (Nodes != null)
                foreach (var n in Nodes)
                    n.Cleanup();
            Nodes = null;
            // Only these text fields are cleared; the timing values, Sender and ProtocolName keep
            // their values.
            _title = null;
            _protocol = null;
            _rawBytes = null;
            _error = null;
        }

        #endregion
    }
}
