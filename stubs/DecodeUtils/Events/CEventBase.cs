// Stand-in for DecodeUtils.Events.CEventBase of the outside DecodeUtils library: one decoded
// event (a frame) with its dates, sender, bytes, detail tree and timings.
using System;
using DecodeUtils.Enums;
using DecodeUtils.Events.MPMLite;

namespace DecodeUtils.Events
{
    public class CEventBase
    {
        public CEventBase()
        {
            ShowInViewerFilter = true;
        }

        public string ProtocolName { get; set; }
        public string DecoderName { get; set; }
        public string ShortTitle { get; set; }

        /// <summary>Hidden from the viewer, grid and statistics (frames the filter leaves out).</summary>
        public bool EventShouldNotBeDisplayed { get; set; }

        /// <summary>False when the frame filter leaves the event out of the viewer.</summary>
        public bool ShowInViewerFilter { get; set; }

        public ESender Direction { get; set; }
        public CEventNode ValueNode { get; set; }

        /// <summary>Readable error of the event; "None" for a good frame.</summary>
        public string ErrorString { get; set; }

        public double EventDate { get; set; }
        public double EventDateEnd { get; set; }

        public double Duration
        {
            get { return EventDateEnd - EventDate; }
        }

        public int NBBytes { get; set; }
        public byte[] ValueBytes { get; set; }
        public CEventType EventType { get; set; }
        public CEventTiming EventTiming { get; set; }

        /// <summary>Gap to the previous frame of the other side, set by the decoder.</summary>
        internal double? Fdt { get; set; }

        public bool IsCard()
        {
            return Direction.DirectionIndex() == 1;
        }

        /// <summary>count bytes from offset; fewer when the event holds fewer.</summary>
        public byte[] ReadData(int offset, int count)
        {
            if (ValueBytes == null || offset >= ValueBytes.Length || count <= 0)
                return new byte[0];
            var n = Math.Min(count, ValueBytes.Length - offset);
            var data = new byte[n];
            Array.Copy(ValueBytes, offset, data, 0, n);
            return data;
        }

        /// <summary>The status text of the event's detail tree; empty for a good frame.</summary>
        public string GetEventStatusLabel()
        {
            if (ValueNode == null || ValueNode.EventNodeStatus == null)
                return string.Empty;
            return ValueNode.EventNodeStatus.StatusDescription ?? string.Empty;
        }

        public MpmLiteDetailedEvent ToDetailedEvent()
        {
            return new MpmLiteDetailedEvent
            {
                ProtocolName = ProtocolName,
                EventType = EventType == null ? null : EventType.EventType,
                Sender = Direction.Name(),
                EventDate = EventDate,
                EventDateEnd = EventDateEnd,
                Data = ReadData(0, NBBytes),
                Error = ErrorString
            };
        }
    }
}
