/*
 * Accumulates running totals for one decoded trace as event blocks arrive. AddEventBlock takes the
 * start date from the first event of the first non-empty block. Then, for every displayed event,
 * it increments the event count, adds the event's bytes to the card or reader total, counts S(WTX)
 * events per side, and extends the end date and duration. Numeric setters raise change for the
 * formatted string properties the view binds to. Because the start is fixed by the first non-empty
 * block, feeding an earlier block later does not move it.
 */
using System.Globalization;
using DecodeUtils.Events;
using GalaSoft.MvvmLight;

namespace SymeRex.ViewModel.Statistiques
{
    public class TraceInfoDetailViewModel : ViewModelBase
    {
        private int _eventNumber;
        private double _startDateTrace;
        private double _endDateTrace;
        private double _durationTrace;

        /// <summary>
        /// Per-side counts of events whose type text contains S(WTX), combined in Retransmission.
        /// </summary>
        private int _cardTransmission;
        private int _readerTransmission;

        /// <summary>
        /// Per-side byte totals summed from NBBytes, combined in DataTransferred.
        /// </summary>
        private int _cardDataTransferred;
        private int _readerDataTransferred;

        /// <summary>
        /// Latches after the first block holding at least one event. From then on, AddEventBlock
        /// never changes the start date.
        /// </summary>
        private bool _firstBlockReceive;

        private double _extensionTime;

        public TraceInfoDetailViewModel(string decoderName)
        {
            DecoderName = decoderName;
        }

        /// <summary>
        /// Set by the constructor. As an auto-property it raises no change notification.
        /// </summary>
        public string DecoderName { get; set; }

        public int EventNumberTrace
        {
            get { return _eventNumber; }
            set
            {
                _eventNumber = value;
                RaisePropertyChanged("EventNumberTrace");
            }
        }

        /// <summary>
        /// The setter raises only StartDateTraceString, not StartDateTrace, and does not recompute
        /// DurationTrace. The duration changes only when AddEventBlock moves the end date.
        /// </summary>
        public double StartDateTrace
        {
            get { return _startDateTrace; }
            set
            {
                _startDateTrace = value;
                RaisePropertyChanged("StartDateTraceString");
            }
        }

        /// <summary>
        /// Starts at 0, so the first displayed event with a positive end date sets it. The setter
        /// raises only EndDateTraceString.
        /// </summary>
        public double EndDateTrace
        {
            get { return _endDateTrace; }
            set
            {
                _endDateTrace = value;
                RaisePropertyChanged("EndDateTraceString");
            }
        }

        public string StartDateTraceString
        {
            // N0 with the invariant culture rounds to a whole number with comma grouping, so
            // 1234567.6 gives "1,234,568 ns".
            get { return _startDateTrace.ToString("N0", CultureInfo.InvariantCulture) + " ns"; }
        }

        public string EndDateTraceString
        {
            get { return _endDateTrace.ToString("N0", CultureInfo.InvariantCulture) + " ns"; }
        }

        public string DurationTraceString
        {
            get { return _durationTrace.ToString("N0", CultureInfo.InvariantCulture) + " ns"; }
        }

        public double DurationTrace
        {
            get { return _durationTrace; }
            set
            {
                _durationTrace = value;
                RaisePropertyChanged("DurationTraceString");
            }
        }

        public int CardTransmission
        {
            get { return _cardTransmission; }
            set
            {
                _cardTransmission = value;
                RaisePropertyChanged("Retransmission");
            }
        }

        public int ReaderTransmission
        {
            get { return _readerTransmission; }
            set
            {
                _readerTransmission = value;
                RaisePropertyChanged("Retransmission");
            }
        }

        /// <summary>
        /// A card count of 2 and a reader count of 3 give "5 (Card: 2, Reader: 3)". Both counter
        /// setters raise this property, so it refreshes whichever side changes.
        /// </summary>
        public string Retransmission
        {
            get
            {
                return string.Format("{0} (Card: {1}, Reader: {2})", _cardTransmission + _readerTransmission,
                    _cardTransmission, _readerTransmission);
            }
        }

        public int CardDataTransferred
        {
            get { return _cardDataTransferred; }
            set
            {
                _cardDataTransferred = value;
                RaisePropertyChanged("DataTransferred");
            }
        }

        public int ReaderDataTransferred
        {
            get { return _readerDataTransferred; }
            set
            {
                _readerDataTransferred = value;
                RaisePropertyChanged("DataTransferred");
            }
        }

        /// <summary>
        /// 10 card bytes and 32 reader bytes give "42 bytes (Card: 10 bytes, Reader: 32 bytes)".
        /// Both byte setters raise this property.
        /// </summary>
        public string DataTransferred
        {
            get
            {
                return string.Format("{0} bytes (Card: {1} bytes, Reader: {2} bytes)",
                    CardDataTransferred + ReaderDataTransferred, CardDataTransferred, ReaderDataTransferred);
            }
        }

        public double ExtensionTime
        {
            get { return _extensionTime; }
            set
            {
                _extensionTime = value;
                RaisePropertyChanged("ExtensionTimeString");
            }
        }

        public string ExtensionTimeString
        {
            get { return _extensionTime.ToString("N0", CultureInfo.InvariantCulture) + " ns"; }
        }

        /// <summary>
        /// EventList must be non-null, since its Count is read before any check. Totals only grow,
        /// so each block must be passed once.
        /// </summary>
        public void AddEventBlock(CEventBlock cEventBlock)
        {
            // An empty block leaves the flag unset, so the next block can supply the start. If the
            // first event is null, the flag is still set and the start stays 0.
            if (!_firstBlockReceive && cEventBlock.EventList.Count>0)
            {
                CEventBase eventBase = cEventBlock.EventList[0];
                if (eventBase != null)
                {
                    StartDateTrace = eventBase.EventDate;
                }
                _firstBlockReceive = true;
            }

            foreach (CEventBase eventBase in cEventBlock.EventList)
            {
                // Null and hidden events add nothing to the count, byte totals, S(WTX) counts or end
                // date.
                if(eventBase == null || eventBase.EventShouldNotBeDisplayed)
                    continue;
                
                EventNumberTrace += 1;
                if(eventBase.IsCard())
                    CardDataTransferred += eventBase.NBBytes;
                else
                    ReaderDataTransferred += eventBase.NBBytes;

                // Matches by substring, so any event type text containing S(WTX) counts. The side
                // is chosen by IsCard, as for the byte totals.
                if (eventBase.EventType.EventType.Contains("S(WTX)"))
                {
                    if(eventBase.IsCard())
                        CardTransmission += 1;
                    else
                        ReaderTransmission += 1;
                }

                // The end date only grows. With a start of 100 and events ending at 250 then 180,
                // the end becomes 250 and the duration 150, and the second event changes neither.
                // The duration uses the start as it stands at that moment.
                if (eventBase.EventDateEnd > EndDateTrace)
                {
                    EndDateTrace = eventBase.EventDateEnd;
                    DurationTrace = _endDateTrace - _startDateTrace;
                }
            }
        }
    }
}
