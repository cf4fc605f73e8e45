/*
 * Keeps low-level trace points grouped by timeline event type, each group in a ChartPointList. A
 * group's LOD trace type comes from the matching ProtocolConfiguration in the main view model.
 * AddEvent also widens the time and ETU bounds and raises the trace-kind flags from event titles
 * and type names; each flag setter fires its change event. GetList reads a group back, and
 * ClearEvents empties the groups and drops the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPLogDrawer;
using SymeRex.ViewModel;
using SymeRex.Converters;
using System.Windows;
using LodAlg;
using LodAlg.LodEnum;

namespace SymeRex.Model
{
    public class LowLevelEventStore
    {
        public double FirstStartInTime { get; set; }
        public double LastEndInTime { get; set; }

        public double FirstEtu { get; set; }
        public double LastEtu { get; set; }

        private bool _canConvertToEtu;
        public bool CanConvertToEtu
        {
            get
            {
                return _canConvertToEtu;
            }
            set
            {
                _canConvertToEtu = value;
                CanConvertToEtuChanged?.Invoke(this, new EventArgs());
            }
        }

        private bool _isContactlessTrace;
        public bool IsContactlessTrace
        {
            get
            {
                return _isContactlessTrace;
            }
            set
            {
                _isContactlessTrace = value;
                // The contactless flag raises CanConvertToEtuChanged, the same event as the ETU
                // flag, so one handler hears both kinds of change.
                CanConvertToEtuChanged?.Invoke(this, new EventArgs());
            }
        }

        private bool _isQiTrace;
        public bool IsQiTrace
        {
            get
            {
                return _isQiTrace;
            }
            set
            {
                _isQiTrace = value;
                IsQiTraceChanged?.Invoke(this, new EventArgs());
            }
        }

        public EventHandler CanConvertToEtuChanged;

        public EventHandler IsQiTraceChanged;


        private readonly Dictionary<TimelineEventType, ChartPointList> _points = new Dictionary<TimelineEventType, ChartPointList>();
        private MainViewModel _mainViewModel;

        public LowLevelEventStore(MainViewModel mainVM = null)
        {
            _mainViewModel = mainVM;
        }

        internal void AddEvent(CPoint myevent, TimelineEventType timelineEventType, string title, bool flushData)
        {
            // A positive EtuValue on any single event marks the trace as convertible; the guard
            // keeps the change event from firing again on every later such event.
            bool etuValSupValZero = myevent.EtuValue > 0;
            if (etuValSupValZero && !CanConvertToEtu)
            {
                CanConvertToEtu = true;
            }

            // Flags are only ever set to true here, and neither this method nor ClearEvents resets
            // them.
            if (title != null)
            {
                if (
                    (title.Contains("Transmetter Modulation") || title.Contains("Receiver Modulation"))
                   )
                    if (!IsQiTrace)
                    {
                        IsQiTrace = true;
                    }
            }

            if (timelineEventType.Name != null)
            {
                if (
                    (timelineEventType.Name.Contains("ISO 14443 Char") || timelineEventType.Name.Contains("Vicinity Char"))
                   )
                    if (!IsContactlessTrace)
                    {
                        IsContactlessTrace = true;
                    }
            }

            // Bounds start at whatever the caller set (0 by default) and only widen, and the ETU
            // value follows the event that moved a bound when that value is positive. With bounds
            // 0 to 10, an event at 12 with ETU 5 sets LastEndInTime 12 and LastEtu 5. A later
            // event at 15 with ETU 0 moves LastEndInTime to 15 but leaves LastEtu at 5.
            if (myevent.XValue < FirstStartInTime)
            {
                FirstStartInTime = myevent.XValue;
                if (etuValSupValZero)
                {
                    FirstEtu = myevent.EtuValue;
                }
            }
            if (myevent.XValue > LastEndInTime)
            {
                LastEndInTime = myevent.XValue;
                if (etuValSupValZero)
                {
                    LastEtu = myevent.EtuValue;
                }
            }

            if (!_points.ContainsKey(timelineEventType))
            {
                // The configuration is looked up by type name only when a view model was given and
                // it holds that name. Otherwise conf stays null and LodTraceType yields G_Crenel.
                ProtocolConfiguration conf = null;

                if (_mainViewModel != null &&
                    _mainViewModel.Configuration != null &&
                    _mainViewModel.Configuration.ContainsKey(timelineEventType.Name))
                {
                    conf = _mainViewModel.Configuration[timelineEventType.Name];
                }

                ELodTraceType lodTraceType = ProtocolConfiguration.LodTraceType(conf);

                var chartPointList = new ChartPointList()
                {
                    LodData = new CLodAlgorithm(lodTraceType, timelineEventType.Name)
                };

                chartPointList.AddEvent(myevent, title, flushData);
                _points.Add(timelineEventType, chartPointList);
            }
            else
            {
                _points[timelineEventType].AddEvent(myevent, title, flushData);
            }
        }

        internal ChartPointList GetList(TimelineEventType EventType)
        {
            if (_points.ContainsKey(EventType))
            {
                return _points[EventType];
            }
            // An unknown type gets a new empty list that is not stored, so points added to it are
            // not kept, and it has no LodData set.
            return new ChartPointList();
        }

        public void ClearEvents()
        {
            if (_points != null)
            {
                _points.Clear();
            }
            // With the view model dropped, types first seen after clearing find no configuration
            // and default to G_Crenel.
            _mainViewModel = null;
        }
    }
}
