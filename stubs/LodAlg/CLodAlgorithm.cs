// Stand-in for LodAlg.CLodAlgorithm of the outside LodAlg library: keeps the points of one lane
// and answers the elements of a date range, merging neighbours when more are found than asked.
//
// How points make elements, by trace type:
// - HighLevelMisc, G_HighLevel: the first point is the origin of the lane (it counts in the
//   bounds only); after it each event comes as its start point followed by its end point, as
//   HighLevelEventStore adds them. The element runs from start to end, with the start point's
//   title, sender and timing label and the end point's error flag.
// - G_Graph, G_Icon: each point is an element of no duration.
// - the other types: each point holds its value until the next point.
using System;
using System.Collections.Generic;
using LodAlg.LodEnum;
using LodAlg.LodObj;

namespace LodAlg
{
    public class CLodAlgorithm
    {
        private readonly object _lock = new object();

        private readonly ELodTraceType _traceType;

        /// <summary>The points of a low-level lane, sorted by date.</summary>
        private readonly List<CLodPoint> _points = new List<CLodPoint>();

        /// <summary>The events of a high-level lane, sorted by date.</summary>
        private readonly List<CLodElement> _events = new List<CLodElement>();

        private bool _hasOrigin;

        private CLodPoint _pendingStart;

        /// <summary>The longest high-level event, so a range search knows how far back to look.</summary>
        private double _longestEvent;

        private bool _hasBounds;

        /// <summary>name is the lane's (protocol or series) name.</summary>
        public CLodAlgorithm(ELodTraceType traceType, string name)
        {
            _traceType = traceType;
        }

        /// <summary>The date of the first point (0 while there is none).</summary>
        public double DateStart { get; private set; }

        /// <summary>The date of the last point (0 while there is none).</summary>
        public double DateEnd { get; private set; }

        /// <summary>The lowest value of the points (0 while there is none).</summary>
        public double MinValue { get; private set; }

        /// <summary>The highest value of the points (0 while there is none).</summary>
        public double MaxValue { get; private set; }

        private bool IsHighLevel
        {
            get { return _traceType == ELodTraceType.G_HighLevel || _traceType == ELodTraceType.HighLevelMisc; }
        }

        private bool IsInstant
        {
            get { return _traceType == ELodTraceType.G_Graph || _traceType == ELodTraceType.G_Icon; }
        }

        public void AddPoint(CLodPoint point)
        {
            if (point == null)
            {
                return;
            }

            lock (_lock)
            {
                UpdateBounds(point);

                if (!IsHighLevel)
                {
                    // Points mostly come in date order: then this appends.
                    var index = UpperBound(_points, point.X, p => p.X);
                    _points.Insert(index, point);
                    return;
                }

                if (!_hasOrigin)
                {
                    _hasOrigin = true;
                    return;
                }

                if (_pendingStart == null)
                {
                    _pendingStart = point;
                    return;
                }

                var start = _pendingStart;
                _pendingStart = null;
                var element = new CLodElement
                {
                    Type = ELodElementType._point,
                    Date = Math.Min(start.X, point.X),
                    EndDate = Math.Max(start.X, point.X),
                    MinValue = Math.Min(start.Y, point.Y),
                    MaxValue = Math.Max(start.Y, point.Y),
                    Str = start.Str,
                    Sender = start.Sender,
                    IsError = start.IsError || point.IsError,
                    HighLevelIntervalStr = start.HighLevelIntervalStr
                };
                _longestEvent = Math.Max(_longestEvent, element.Duration);
                _events.Insert(UpperBound(_events, element.Date, e => e.Date), element);
            }
        }

        /// <summary>
        /// The elements of the lane that overlap [start, end], at most count of them; when there are
        /// more, neighbours are merged. With withNeighbours, the element just before and the one
        /// just after the range are taken too.
        /// </summary>
        public List<CLodElement> GetElementsRange(double start, double end, bool withNeighbours, int count)
        {
            return GetRange(start, end, withNeighbours, count);
        }

        /// <summary>
        /// As GetElementsRange. Every point is kept here, so the detailed answer and the overall one
        /// are computed the same way.
        /// </summary>
        public List<CLodElement> GetDetailedElementsRange(double start, double end, bool withNeighbours, int count)
        {
            return GetRange(start, end, withNeighbours, count);
        }

        private List<CLodElement> GetRange(double start, double end, bool withNeighbours, int count)
        {
            if (count <= 0 || end < start)
            {
                return new List<CLodElement>();
            }

            List<CLodElement> elements;
            lock (_lock)
            {
                if (IsHighLevel)
                {
                    elements = GetEvents(start, end, withNeighbours);
                }
                else
                {
                    elements = GetLevels(start, end, withNeighbours);
                }
            }

            return elements.Count <= count ? elements : Merge(elements, start, end, count);
        }

        private List<CLodElement> GetEvents(double start, double end, bool withNeighbours)
        {
            var result = new List<CLodElement>();
            var first = LowerBound(_events, start - _longestEvent, e => e.Date);
            var firstFound = -1;
            var lastFound = -1;
            for (var i = first; i < _events.Count && _events[i].Date <= end; i++)
            {
                if (_events[i].EndDate < start)
                {
                    continue;
                }
                if (firstFound < 0)
                {
                    firstFound = i;
                }
                lastFound = i;
                result.Add(_events[i]);
            }

            if (withNeighbours)
            {
                // Without an event in the range, the neighbours are the events around its start.
                var before = firstFound >= 0 ? firstFound - 1 : LowerBound(_events, start, e => e.Date) - 1;
                var after = lastFound >= 0 ? lastFound + 1 : before + 1;
                if (before >= 0)
                {
                    result.Insert(0, _events[before]);
                }
                if (after < _events.Count && after > before)
                {
                    result.Add(_events[after]);
                }
            }
            return result;
        }

        private List<CLodElement> GetLevels(double start, double end, bool withNeighbours)
        {
            var result = new List<CLodElement>();
            if (_points.Count == 0)
            {
                return result;
            }

            int first;
            if (IsInstant)
            {
                first = LowerBound(_points, start, p => p.X);
            }
            else
            {
                // The level in force at the start of the range began at the last point before it.
                first = Math.Max(0, UpperBound(_points, start, p => p.X) - 1);
            }
            var last = UpperBound(_points, end, p => p.X);

            if (withNeighbours)
            {
                first = Math.Max(0, first - 1);
                last = Math.Min(_points.Count, last + 1);
            }

            for (var i = first; i < last; i++)
            {
                var point = _points[i];
                var endDate = IsInstant || i + 1 >= _points.Count ? point.X : _points[i + 1].X;
                result.Add(new CLodElement
                {
                    Type = ELodElementType._point,
                    Date = point.X,
                    EndDate = endDate,
                    MinValue = point.Y,
                    MaxValue = point.Y,
                    Str = point.Str,
                    Sender = point.Sender,
                    IsError = point.IsError,
                    HighLevelIntervalStr = point.HighLevelIntervalStr
                });
            }
            return result;
        }

        /// <summary>
        /// Cuts [start, end] into count equal slices and merges the elements that start in the
        /// same slice into one group, so the answer holds at most count elements. An element alone
        /// in its slice is kept as it is.
        /// </summary>
        private static List<CLodElement> Merge(List<CLodElement> elements, double start, double end, int count)
        {
            var result = new List<CLodElement>();
            var sliceWidth = (end - start) / count;
            var groupSize = (elements.Count + count - 1) / count;

            var groupStart = 0;
            var groupSlice = Slice(elements[0], 0, start, sliceWidth, groupSize, count);
            for (var i = 1; i <= elements.Count; i++)
            {
                var slice = i < elements.Count ? Slice(elements[i], i, start, sliceWidth, groupSize, count) : -1;
                if (slice == groupSlice)
                {
                    continue;
                }
                result.Add(MergeGroup(elements, groupStart, i));
                groupStart = i;
                groupSlice = slice;
            }
            return result;
        }

        private static int Slice(CLodElement element, int index, double start, double sliceWidth, int groupSize, int count)
        {
            if (!(sliceWidth > 0) || double.IsInfinity(sliceWidth))
            {
                // A range of no width (or too wide to cut): equal groups of neighbours instead.
                return index / groupSize;
            }
            var slice = Math.Floor((element.Date - start) / sliceWidth);
            return (int)Math.Max(0, Math.Min(count - 1, slice));
        }

        private static CLodElement MergeGroup(List<CLodElement> elements, int from, int to)
        {
            if (to - from == 1)
            {
                return elements[from];
            }

            var group = new CLodElement
            {
                Type = ELodElementType._group,
                Date = elements[from].Date,
                EndDate = elements[from].EndDate,
                MinValue = elements[from].MinValue,
                MaxValue = elements[from].MaxValue,
                Sender = elements[from].Sender,
                IsError = elements[from].IsError
            };
            for (var i = from + 1; i < to; i++)
            {
                var element = elements[i];
                group.Date = Math.Min(group.Date, element.Date);
                group.EndDate = Math.Max(group.EndDate, element.EndDate);
                group.MinValue = Math.Min(group.MinValue, element.MinValue);
                group.MaxValue = Math.Max(group.MaxValue, element.MaxValue);
                group.IsError |= element.IsError;
                if (group.Sender != element.Sender)
                {
                    group.Sender = -1;
                }
            }
            return group;
        }

        private void UpdateBounds(CLodPoint point)
        {
            if (!_hasBounds)
            {
                _hasBounds = true;
                DateStart = DateEnd = point.X;
                MinValue = MaxValue = point.Y;
                return;
            }
            DateStart = Math.Min(DateStart, point.X);
            DateEnd = Math.Max(DateEnd, point.X);
            MinValue = Math.Min(MinValue, point.Y);
            MaxValue = Math.Max(MaxValue, point.Y);
        }

        /// <summary>The first index whose key is at least value.</summary>
        private static int LowerBound<T>(List<T> list, double value, Func<T, double> key)
        {
            int lo = 0, hi = list.Count;
            while (lo < hi)
            {
                var mid = lo + (hi - lo) / 2;
                if (key(list[mid]) < value)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }

        /// <summary>The first index whose key is above value.</summary>
        private static int UpperBound<T>(List<T> list, double value, Func<T, double> key)
        {
            int lo = 0, hi = list.Count;
            while (lo < hi)
            {
                var mid = lo + (hi - lo) / 2;
                if (key(list[mid]) <= value)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }
    }
}
