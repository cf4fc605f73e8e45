/*
 * Holds one row of an event statistics grid: nanosecond start and end times, descriptive text, a
 * byte count, error text and optional protocol timing values. Each of these raises PropertyChanged
 * when set. StartDate, FormattedEnd, FormattedDuration and FormattedBytesCount are recomputed from
 * the raw fields on every read and never raise notifications themselves. Parent links the row to
 * its owning DetailGridViewModel, and Nodes holds child detail entries, both released by Cleanup.
 */
using GalaSoft.MvvmLight;
using SymeRex.Model;
using SymeRex.Utils;
using System.Collections.Generic;

namespace SymeRex.ViewModel.Statistiques
{
    public class EventStatisticRowViewModel : ViewModelBase
    {
        private DetailGridViewModel _parent;
        /// <summary>
        /// Fixed caption with no setter, exposed read-only through All.
        /// </summary>
        private string _all = "All Events";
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
        private bool _selected;
        /// <summary>
        /// Rows start expanded until IsExpanded is set false.
        /// </summary>
        private bool _isExpanded = true;
        private string _event;
        /// <summary>
        /// Null means the row has no such measurement, which is distinct from a measured zero.
        /// </summary>
        private double? _fdt;
        /// <summary>
        /// Unlike the other timings, EGT can carry several values for one row.
        /// </summary>
        private List<double> _egt;
        private double? _soFlow;
        private double? _soFhigh;
        private double? _eof;
        private double? _tr0;
        private double? _tr1;
        private double? _tfsoff;
        private double? _performance;
        private int _errorCount;

        /// <summary>
        /// Leaves Parent null; only the other constructor sets the owning grid.
        /// </summary>
        public EventStatisticRowViewModel()
        {

        }

        public EventStatisticRowViewModel(DetailGridViewModel parent)
        {
            _parent = parent;
        }

        public string All
        {
            get { return _all; }
        }

        public double Start
        {
            get { return _start; }
            set
            {
                // Only Start is announced; StartDate, Duration and FormattedDuration depend on it
                // but are not re-raised, so their bindings refresh only when re-read.
                _start = value;
                RaisePropertyChanged("Start");
            }
        }

        public string StartDate
        {
            get { return FormatDate(Start); }
        }


        public double End
        {
            get { return _end; }
            set
            {
                _end = value;
                RaisePropertyChanged("End");
            }
        }

        public string FormattedEnd
        {
            get { return FormatDate(End); }
        }

        public double Duration
        {
            // Both ends are in the same unit, for example Start 1000 and End 3500 give 2500. While
            // End is still its default 0, a positive Start gives a negative duration.
            get { return End - Start; }
        }

        public string FormattedDuration
        {
            get { return FormatDate(Duration); }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string Sender
        {
            get { return _sender; }
            set
            {
                _sender = value;
                RaisePropertyChanged("Sender");
            }
        }

        public byte DirectionIndex
        {
            get { return _directionIndex; }
            set
            {
                _directionIndex = value;
                RaisePropertyChanged("DirectionIndex");
            }
        }

        public string Protocol
        {
            get { return _protocol; }
            set
            {
                _protocol = value;
                RaisePropertyChanged("Protocol");
            }
        }

        public string ProtocolName
        {
            get { return _protocolName; }
            set
            {
                _protocolName = value;
                RaisePropertyChanged("ProtocolName");
            }
        }

        public int NbBytes
        {
            get { return _nbBytes; }
            set
            {
                _nbBytes = value;
                RaisePropertyChanged("NbBytes");
            }
        }

        public string FormattedBytesCount
        {
            // "D" prints the integer with no group separators, so 42 becomes "42 byte(s)".
            get { return NbBytes.ToString("D") + " byte(s)"; }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                RaisePropertyChanged("Error");
            }
        }

        public int ErrorCount
        {
            get { return _errorCount; }
            set
            {
                // Stored without a PropertyChanged notification, unlike most setters here.
                _errorCount = value;
            }
        }

        public string RawBytes
        {
            get { return _rawBytes; }
            set
            {
                _rawBytes = value;
                RaisePropertyChanged("RawBytes");
            }
        }

        /// <summary>
        /// This and Nodes are auto-properties and raise no change notifications.
        /// </summary>
        public long LookupPosition { get; set; }

        public IEnumerable<HighLevelEventDetail> Nodes { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public DetailGridViewModel Parent
        {
            get { return _parent; }
        }

        private string FormatDate(double date)
        {
            // Treats every input as nanoseconds through TimeUnit.NS, for both absolute times and
            // the Duration difference.
            return TimeFormatter.NanoToString(date,TimeUnit.NS);
        }

        public string Event
        {
            get { return _event; }
            set
            {
                _event = value;
                RaisePropertyChanged("Event");
            }
        }

        public double? FDT
        {
            get { return _fdt; }
            set
            {
                _fdt = value;
                RaisePropertyChanged("FDT");
            }
        }

        public List<double> EGT
        {
            get { return _egt; }
            set
            {
                _egt = value;
                RaisePropertyChanged("EGT");
            }
        }

        public double? SoFLOW
        {
            get { return _soFlow; }
            set
            {
                _soFlow = value;
                RaisePropertyChanged("SoFLOW");
            }
        }

        public double? SoFHIGH
        {
            get { return _soFhigh; }
            set
            {
                _soFhigh = value;
                RaisePropertyChanged("SoFHIGH");
            }
        }

        public double? Eof
        {
            get { return _eof; }
            set
            {
                _eof = value;
                RaisePropertyChanged("Eof");
            }
        }

        public double? TR0
        {
            get { return _tr0; }
            set
            {
                _tr0 = value;
                RaisePropertyChanged("TR0");
            }
        }

        public double? TR1
        {
            get { return _tr1; }
            set
            {
                _tr1 = value;
                RaisePropertyChanged("TR1");
            }
        }

        public double? tFSOFF
        {
            get { return _tfsoff; }
            set
            {
                _tfsoff = value;
                RaisePropertyChanged("tFSOFF");
            }
        }

        public double? Performance
        {
            get { return _performance; }
            set
            {
                _performance = value;
                RaisePropertyChanged("Performance");
            }
        }

        public override void Cleanup()
        {
            // Clean STUFF
            base.Cleanup();
            // The parent link is dropped and each child node is cleaned before the list is
            // released. Then the text fields are nulled without notifications, while the numeric
            // fields, Sender and Event keep their values.
            _parent = null;
            if (Nodes != null)
            {
                foreach (var n in Nodes)
                {
                    n.Cleanup();
                }
            }
            Nodes = null;
            _title = null;
            _protocol = null;
            _rawBytes = null;
            _error = null;
        }
    }
}
