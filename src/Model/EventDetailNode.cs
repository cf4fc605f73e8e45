/*
 * Holds one node of a decoded event's detail tree: full and short text, a type label, a byte
 * count, its own error and the latest error reported by a child, plus an observable list of child
 * nodes. Children are attached through AddChild, which passes a child's non-blank Error up into
 * the parent's ChildError. The copy constructor deep-copies the whole subtree through Clone, and
 * CleanNodes empties it depth-first. The static helpers treat a node as byte data when its own
 * type or its first child's type equals HEXA_STRING.
 */
using System;
using System.Collections.ObjectModel;

namespace SymeRex.Model
{
  [Serializable]
  public class EventDetailNode
  {
    /// <summary>
    /// These labels are compared with EventNodeType by string value; HEXA_STRING marks nodes whose
    /// Value is raw byte text.
    /// </summary>
    public static string UNKNOWN_STRING = "Unknown";
    public static string HEXA_STRING = "Hexa";
    public static string HISTORICAL_BYTES_STRING = "Historical bytes";
    public static string RFU_STRING = "RFU";

    #region Constructors

    ///<summary>
    /// Default constructor
    ///</summary>
    public EventDetailNode()
    {
    }

    /// <summary>
    /// Deep copy: each child is cloned recursively through Clone, so the copy shares no nodes with
    /// the source. The source's Nodes must not be null, or the foreach throws. ChildError is copied
    /// as it is, not recomputed from the copied children.
    /// </summary>
    public EventDetailNode(EventDetailNode clone)
    {
      Error = clone.Error;
      ChildError = clone.ChildError;
      Value = clone.Value;
      ShortValue = clone.ShortValue;
      EventNodeType = clone.EventNodeType;
      Nodes = new ObservableCollection<EventDetailNode>();
      foreach (EventDetailNode node in clone.Nodes)
      {
        Nodes.Add(node.Clone());
      }
      NbBytes = clone.NbBytes;
    }

    /// <summary>
    /// ChildError starts equal to the node's own error, so a failing node reports its error even
    /// before it has any children.
    /// </summary>
    public EventDetailNode(string mValue, string mShortValue, string mEventNodeType, int mNbByte, string error)
    {
      Value = mValue;
      ShortValue = mShortValue;
      EventNodeType = mEventNodeType;
      NbBytes = mNbByte;
      Error = error;
      ChildError = Error;
      // Unlike the default constructor, this one creates the child list, so AddChild works on the
      // result.
      _nodes = new ObservableCollection<EventDetailNode>();
    }

    #endregion

    #region Properties

    public string Error { get; set; }

    public string ChildError { get; set; }

    private string _value;

    public string Value
    {
      get { return _value; }
      set { _value = value; }
    }

    private string _shortValue;

    public string ShortValue
    {
      get { return _shortValue; }
      set { _shortValue = value; }
    }

    private string _eventNodeType;

    public string EventNodeType
    {
      get { return _eventNodeType; }
      set { _eventNodeType = value; }
    }

    private ObservableCollection<EventDetailNode> _nodes;

    public ObservableCollection<EventDetailNode> Nodes
    {
      get { return _nodes; }
      set { _nodes = value; }
    }

    private int _nbBytes;

    public int NbBytes
    {
      get { return _nbBytes; }
      set { _nbBytes = value; }
    }

    #endregion

    /// <summary>
    /// Add child node with eventual error handling
    /// </summary>
    /// <param name="node">Child node</param>
    public void AddChild(EventDetailNode node)
    {
      // set error if not to null
      if (!string.IsNullOrWhiteSpace(node.Error))
      {
        // replace childError by new error
        ChildError = node.Error;
      }
      // The child is added whether or not it carries an error. Only the child's own Error is
      // checked, not its ChildError, so one call moves an error up one level only. When several
      // children fail, the last one added wins.
      Nodes.Add(node); 
    }

    /// <summary>
    /// Gives "" for 0, "(1 byte)" for 1 and "(4 bytes)" for 4; any other count, negative included,
    /// uses "bytes".
    /// </summary>
    public string BytesNumberString
    {
      get
      {
        if (NbBytes == 0)
        {
          return "";
        }
        if (NbBytes == 1)
        {
          return "(" + NbBytes + " byte)";
        }
        return "(" + NbBytes + " bytes)";
      }

    }

    /// <summary>
    /// Empties every subtree bottom-up before clearing this list. It returns at once when Nodes is
    /// null or empty.
    /// </summary>
    public void CleanNodes()
    {
      if (Nodes == null || Nodes.Count == 0)
      {
        return;
      }
      foreach (EventDetailNode n in Nodes)
      {
        n.CleanNodes();
      }
      Nodes.Clear();
    }

    public EventDetailNode Clone()
    {
      return new EventDetailNode(this);
    }

    public static bool IsNotByteNode(EventDetailNode node)
    {
      return !isByteNode(node);
    }

    /// <summary>
    /// Throws when node is null. Only HEXA_STRING counts; the other type labels never make a node a
    /// byte node.
    /// </summary>
    public static bool isByteNode(EventDetailNode node)
    {
      if (node.EventNodeType == HEXA_STRING)
      {
        return true;
      }
      return IsChildHexa(node);
    }

    /// <summary>
    /// Only the first child is checked, so a node whose later children are hex but whose first
    /// child is not counts as not hexa.
    /// </summary>
    private static bool IsChildHexa(EventDetailNode node)
    {
      if (node.Nodes != null && node.Nodes.Count > 0)
      {
        EventDetailNode firstNode = node.Nodes[0];
        return firstNode.EventNodeType == HEXA_STRING;
      }
      return false;
    }


  }
}
