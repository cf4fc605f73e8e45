// Stand-in for DecodeUtils.Events.CEventNode of the outside DecodeUtils library: the detail tree
// of an event (frame, fields, bytes) with per-node type and status.
using System.Collections.Generic;

namespace DecodeUtils.Events
{
    public class CEventNode
    {
        public CEventNode()
        {
            Nodes = new List<CEventNode>();
            EventNodeType = new CEventNodeType(CEventNodeType.EEventNodeTypeBase.Frame);
        }

        public string Value { get; set; }
        public string ShortValue { get; set; }
        public List<CEventNode> Nodes { get; set; }
        public int NBBytes { get; set; }

        /// <summary>Null when the node carries no error.</summary>
        public CEventNodeStatus EventNodeStatus { get; set; }

        public CEventNodeType EventNodeType { get; set; }

        /// <summary>The first node of the tree (this one included, depth first) of the given type label.</summary>
        public CEventNode FindFirst(string eventNodeType)
        {
            if (EventNodeType != null && EventNodeType.EventNodeType == eventNodeType)
                return this;
            foreach (var node in Nodes)
            {
                var found = node.FindFirst(eventNodeType);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class CEventNodeStatus
    {
        /// <summary>Error code name, e.g. "CRC_ERROR".</summary>
        public string StatusName { get; set; }

        public string StatusDescription { get; set; }
    }

    public class CEventNodeType
    {
        public enum EEventNodeTypeBase
        {
            Frame,
            Field,
            Hexa,
            BitRate
        }

        public CEventNodeType(EEventNodeTypeBase type)
        {
            EventNodeType = GetTypeBaseLabel(type);
        }

        public string EventNodeType { get; set; }

        public static string GetTypeBaseLabel(EEventNodeTypeBase type)
        {
            switch (type)
            {
                case EEventNodeTypeBase.Field: return "Field";
                case EEventNodeTypeBase.Hexa: return "Hexa";
                case EEventNodeTypeBase.BitRate: return "Bit rate";
                default: return "Frame";
            }
        }
    }
}
