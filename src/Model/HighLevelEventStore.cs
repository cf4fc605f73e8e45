/*
 * Collects decoded high-level protocol events into per-protocol level-of-detail series, keyed by
 * protocol name, and tracks the earliest start and latest end time seen. AddEvent creates a
 * protocol's CLodAlgorithm on first use and seeds it with a point at (0, 0). It then appends one
 * point at the event's start and one at its end. GetLodDataForProtocol returns that same series,
 * or creates it the same way. When the ini detail-grid setting is on, each event is also forwarded
 * through EventBaseAdded, and ClearEvents drops all series, resets the bounds and empties the
 * list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DecodeUtils;
using DecodeUtils.Events;
using LodAlg;
using LodAlg.LodEnum;
using LodAlg.LodObj;
using MPModel.Tools;
using MPModel.Tools.Ini;
using SymeRex.ViewerEventArgs;

namespace SymeRex.Model
{
    public class HighLevelEventStore : List<CEventBase>
    {
        public EventHandler<EventBaseArgs> EventBaseAdded;
        public bool ViewerDisplayGrid { get; private set; }
        private ConcurrentDictionary<string, CLodAlgorithm> _lodDict = new ConcurrentDictionary<string, CLodAlgorithm>();
        public MpLockHelper CollectionChangedLock = new MpLockHelper();

        public HighLevelEventStore()
        {
            // The grid setting is read once here, so later ini changes do not affect an existing
            // store.
            ViewerDisplayGrid = MPManagerIniFile.Instance.ViewerDisplayDetailGrid;
            ResetBounds();
        }

        private void ResetBounds()
        {
            // These extremes act as sentinels: the first AddEvent replaces both, since any date is
            // below MaxValue and above MinValue. With no events, the bounds stay at these values.
            FirstStartInTime = double.MaxValue;
            LastEndInTime = double.MinValue;
        }

        public HighLevelEventStore All
        {
            get
            {
                return this;
            }
        }

        public double FirstStartInTime { get; private set; }
        public double LastEndInTime { get; private set; }

        public void AddEvent(CEventBase eventBase, bool isLast)
        {
            // A last event skips the LOD series and the time bounds entirely; it only reaches grid
            // subscribers.
            if (isLast)
            {
                if (ViewerDisplayGrid)
                {
                    this.OnEventBaseAdded(eventBase);
                }
                return;
            }
            var lodKey = eventBase.ProtocolName;
            CLodAlgorithm lod;

            if (!_lodDict.TryGetValue(lodKey, out lod))
            {
                var traceType = this.ProtocolNameToTraceType(lodKey);
                lod = new CLodAlgorithm(traceType, lodKey);
                _lodDict.AddOrUpdate(lodKey, lod, (key, oldLod) => { return lod; });

                // A new series gets a (0, 0) point before any event point, the same seeding
                // GetLodDataForProtocol uses, so the series looks the same whichever method
                // creates it.
                CLodPoint lodPoint = new CLodPoint(0, 0);
                lod.AddPoint(lodPoint);
            }

            // Any non-blank ErrorString other than the exact text "None" marks an error, so "none"
            // or "CRC" both set IsError; the flag goes on the end point only.
            var isError = !string.IsNullOrWhiteSpace(eventBase.ErrorString) && eventBase.ErrorString != "None";

            var title = string.IsNullOrWhiteSpace(eventBase.ShortTitle) ? eventBase.ValueNode.Value : eventBase.ShortTitle;

            var hlIntervalString = eventBase.EventTiming != null ? eventBase.EventTiming.TimingShortLabel : "";

            // Both points sit at Y 0 and share the title, sender index and interval label; only
            // the end point carries the error flag and an empty Str.
            var startPoint = new CLodPoint(eventBase.EventDate, 0, title)
            {
                Sender = DecodeUtils.Enums.CSenderLabel.DirectionIndex(eventBase.Direction),
                HighLevelIntervalStr = hlIntervalString
            };
            lod.AddPoint(startPoint);
            var endPoint = new CLodPoint(eventBase.EventDateEnd, 0, title)
            {
                Sender = DecodeUtils.Enums.CSenderLabel.DirectionIndex(eventBase.Direction),
                IsError = isError,
                Str = "",
                HighLevelIntervalStr = hlIntervalString
            };
            lod.AddPoint(endPoint);
            
            if (ViewerDisplayGrid)
            {
                this.OnEventBaseAdded(eventBase);
            }

            // The bounds only widen: events spanning 2–5 and then 1–4 give FirstStartInTime 1 and
            // LastEndInTime 5.
            if (eventBase.EventDate < FirstStartInTime)
            {
                FirstStartInTime = eventBase.EventDate;
            }

            if (eventBase.EventDateEnd > LastEndInTime)
            {
                LastEndInTime = eventBase.EventDateEnd;
            }
        }

        private ELodTraceType ProtocolNameToTraceType(string lodKey)
        {
            // This is a case-insensitive exact match: "MISC." maps to HighLevelMisc, while "misc"
            // or "misc.x" map to G_HighLevel.
            if (lodKey != null && string.Compare(lodKey, "misc.", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return ELodTraceType.HighLevelMisc;
            }
            return ELodTraceType.G_HighLevel;
        }

        public CLodAlgorithm GetLodDataForProtocol(string protocolName)
        {
            if (string.IsNullOrEmpty(protocolName))
            {
                return null;
            }

            CLodAlgorithm lod;

            if (_lodDict.TryGetValue(protocolName, out lod))
            {
                return lod;
            }
            else
            {
                var traceType = this.ProtocolNameToTraceType(protocolName);
                lod = new CLodAlgorithm(traceType, protocolName);
                _lodDict.AddOrUpdate(protocolName, lod, (key, oldLod) => { return lod; });

                CLodPoint lodPoint = new CLodPoint(0, 0);
                lod.AddPoint(lodPoint);

                return lod;
            }
        }

        private void OnEventBaseAdded(CEventBase item)
        {
            if (this.EventBaseAdded != null)
            {
                this.EventBaseAdded(this, new EventBaseArgs() { Data = item });
            }
        }

        public void ClearEvents()
        {
            if (_lodDict != null)
            {
                _lodDict.Clear();
            }
            // A fresh dictionary replaces the cleared one, so series handed out earlier are no
            // longer tracked, and later requests build new seeded series.
            _lodDict = new ConcurrentDictionary<string, CLodAlgorithm>();
            this.ResetBounds();
            this.Clear();
        }
    }
}
