/*
 * Wraps one decoded timeline event for display and export: nanosecond start and end, sender,
 * protocol, titles, an error label, raw bytes and an EventDetailNode tree. The CEventBase
 * constructor fills everything from the decoder and uses ConvertNode to rebuild its node tree,
 * merging each run of consecutive Hexa children into one node. For CSV export, GetCsvTitle gives
 * the header and ToCsvLine gives matching columns in the same order, each passed through
 * EscapeCSV. Select and Unselect change the selection silently, while the Selected setter raises
 * BecomeSelected when set to true. Clone copies an event, and Clean empties its Brothers lists
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecodeUtils.Events.MPMLite;
using MPModel.Conversions;
using SymeRex.Utils;

namespace SymeRex.Model
{
  [Serializable]
  public class HighLevelData
  {
    /// <summary>
    /// Used both to join CSV columns and, in EscapeCSV, to decide whether a field needs quoting.
    /// </summary>
    private const string Separator = ",";

    public delegate void BecomeSelectedEventHandler(object sender, BecomeSelectedEventArgs eventArgs);

    public event BecomeSelectedEventHandler BecomeSelected;

    /// <summary>
    /// The handler is copied to a local first, so an unsubscribe between the null check and the
    /// call cannot leave a null delegate to invoke.
    /// </summary>
    protected virtual void OnBecomeSelected(BecomeSelectedEventArgs args)
    {
      BecomeSelectedEventHandler handler = BecomeSelected;
      if (handler != null)
        handler(this, args);
    }

    /// <summary>
    /// Divisors that turn nanoseconds into microseconds (1,000), milliseconds (1,000,000) and
    /// seconds (1,000,000,000).
    /// </summary>
    private static readonly double US = Math.Pow(10, 3);
    private static readonly double MS = Math.Pow(10, 6);
    private static readonly double S = Math.Pow(10, 9);

    public HighLevelData()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="title">Title of the event (translated)</param>
    /// <param name="direction">What sent the event</param>
    /// <param name="type">Protocol</param>
    /// <param name="start">Starting date of the event (ns)</param>
    /// <param name="end">Ending date of the event (ns)</param>
    /// <param name="valueNode">Detail node of the event</param>
    /// <param name="eventBytes">Bytes of the event</param>
    /// <param name="timeLabel">Time label to display</param>

    public HighLevelData(string title, string shortTitle, ESender direction, TimelineEventType type, double start, double end,
                         EventDetailNode valueNode, byte[] eventBytes, string timeLabel = "", string error = "None")
    {
      // The node is stored as given, neither converted nor copied. NbBytes is not set here, so it
      // stays 0 and FormatedBytesCount reads "0 byte(s)".
      ValueNode = valueNode;
      Sender = direction;
      Protocol = type;
      Start = start;
      End = end;
      TimeLabel = timeLabel;
      Title = title;
      ShortTitle = shortTitle;
      Error = error;
      // Only the array reference is kept; RawBytes formats it as hex each time it is read.
      _rawBytes = eventBytes;
    }

    /// <summary>
    /// Clone highLevelData
    /// </summary>
    /// <param name="clone">NOde to clone</param>
    public HighLevelData(HighLevelData clone)
    {
      // ValueNode is deep-cloned and throws if the source has none. RawBytes copies the formatted
      // hex string into _rawBytesClone, so the copy returns that string while its own byte array
      // stays null.
      ValueNode = clone.ValueNode.Clone();
      NbBytes = clone.NbBytes;
      RawBytes = clone.RawBytes;
      Error = clone.Error;
      Title = clone.Title;
      ShortTitle = clone.ShortTitle;
      Sender = clone.Sender;
      Protocol = clone.Protocol;
      Start = clone.Start;
      StartEllipsis = clone.StartEllipsis;
      End = clone.End;
      EndEllipsis = clone.EndEllipsis;
      TimeLabel = clone.TimeLabel;
      // The list is new but its elements are the same objects, so Clean on the copy also cleans
      // the shared brothers.
      Brothers = clone.Brothers == null ? null : new List<HighLevelData>(clone.Brothers);
      DetailedEvent = clone.DetailedEvent;
      // Setting this through the property raises BecomeSelected when true, but no handlers are
      // subscribed on a fresh copy, so nothing is notified.
      Selected = clone.Selected;
    }

    /// <summary>
    /// Constructor from an event base.
    /// </summary>
    /// <param name="eventBase">The event base from which to create this object.</param>
    /// <param name="type">The protocol of this event.</param>
    public HighLevelData(CEventBase eventBase, TimelineEventType type)
    {
      // Prefers the event's status label. Only when that is blank and the event is a CEvent with a
      // status other than NO_ERROR is the name taken from the error code; otherwise the blank
      // label is kept.
      var errorLabel = eventBase.GetEventStatusLabel();
      if (string.IsNullOrWhiteSpace(errorLabel) && eventBase is CEvent && ((CEvent) eventBase).Status != EErrorCode.NO_ERROR)
      {
        errorLabel = CErrorLabel.GetErrorName(((CEvent) eventBase).Status);
      }
      // Falls back to the full value when the short value is blank.
      var shortTitle = string.IsNullOrWhiteSpace(eventBase.ValueNode.ShortValue)
                         ? eventBase.ValueNode.Value
                         : eventBase.ValueNode.ShortValue;

      Sender = eventBase.Direction;
      Protocol = type;
      Start = eventBase.EventDate;
      // The display copies start equal to the real bounds. They are marked XmlIgnore, so XML
      // serialization does not keep them.
      StartEllipsis = eventBase.EventDate;
      End = eventBase.EventDateEnd;
      EndEllipsis = eventBase.EventDateEnd;
      // An event with no timing gets an empty label rather than null.
      TimeLabel = eventBase.EventTiming == null ? "" : eventBase.EventTiming.TimingShortLabel;
      Title = eventBase.ValueNode.Value;
      ShortTitle = shortTitle;
      Error = errorLabel;

      // Must be set before ConvertNode, which uses it as the root node's byte count.
      NbBytes = eventBase.NBBytes;
      ValueNode = ConvertNode(eventBase.ValueNode, NbBytes);
      _rawBytes = eventBase.ReadData(0, eventBase.NBBytes);
      DetailedEvent = eventBase.ToDetailedEvent();
    }

    /// <summary>
    /// Rebuilds the tree recursively. The root gets eventNbBytes, and every non-hex child gets its
    /// own NBBytes. Each run of Hexa children becomes one node whose text joins their values, each
    /// followed by a space, counting one byte per child. For example, children Hexa "0A", Hexa
    /// "0B", Text T, Hexa "0C" give the nodes "0A 0B " (2 bytes), the converted T, and "0C " (1
    /// byte). Merged hex nodes carry no error, and the hex children's own subnodes are dropped.
    /// </summary>
    private EventDetailNode ConvertNode(CEventNode baseNode, int eventNbBytes)
    {
      string error = string.Empty;
      // A node with no status gets an empty error, which AddChild ignores.
      if (baseNode.EventNodeStatus != null)
      {
        error = baseNode.EventNodeStatus.StatusDescription;
      }
      EventDetailNode n = new EventDetailNode(baseNode.Value, baseNode.ShortValue, baseNode.EventNodeType.EventNodeType, eventNbBytes, error);
      string currentHexaString = string.Empty;
      CEventNode currentHexaEvent = null;
      int hexaNbBytes = 0;
      foreach (CEventNode child in baseNode.Nodes)
      {
        if (child.EventNodeType.EventNodeType == EventDetailNode.HEXA_STRING)
        {
          // Concat to previous hexa
          if (currentHexaEvent == null)
          {
            currentHexaEvent = child;
          }
          currentHexaString += child.Value + " ";
          hexaNbBytes++;
        }
        else
        {
          // Push previous hexa and start next one
          if (currentHexaEvent != null)
          {
            // A non-hex child closes the current run, so the merged node is added before that
            // child and order is kept.
            EventDetailNode hexaChild = new EventDetailNode(currentHexaString, currentHexaString, currentHexaEvent.EventNodeType.EventNodeType,
                                                            hexaNbBytes, string.Empty);
            n.AddChild(hexaChild);
            currentHexaString = string.Empty;
            currentHexaEvent = null;
            hexaNbBytes = 0;
          }
          // Add ordinary item
          n.AddChild(ConvertNode(child, child.NBBytes));
        }
      }
      // Push last hexa
      if (currentHexaEvent != null)
      {
        // Flushes a run that reaches the end of the children, which no non-hex child would
        // otherwise close.
        EventDetailNode hexaChild = new EventDetailNode(currentHexaString, currentHexaString, currentHexaEvent.EventNodeType.EventNodeType, hexaNbBytes, string.Empty);
        n.AddChild(hexaChild);
      }
      return n;
    }

    public EventDetailNode ValueNode { get; set; }
    public int NbBytes { get; set; }


    #region CSV

    /// <summary>
    /// Eight columns, in the same order as ToCsvLine produces them.
    /// </summary>
    public static string GetCsvTitle()
    {
      return "Protocol" + Separator + "Title" + Separator +
             "Sender" + Separator +
             "Start" + Separator + "End" + Separator +
             "Duration" + Separator + "Bytes Count" + Separator +
             "Bytes";
    }

    /// <summary>
    /// Times are written in nanoseconds through FormatDate. Error and ShortTitle are not exported.
    /// A null Title throws inside EscapeCSV.
    /// </summary>
    public string ToCsvLine()
    {
      return EscapeCSV(Protocol.ToString()) + Separator +
             EscapeCSV(Title) + Separator +
             EscapeCSV(CSenderLabel.Name(Sender)) + Separator +
             EscapeCSV(StartDate) + Separator +
             EscapeCSV(FormatedEnd) + Separator +
             EscapeCSV(FormatedDuration) + Separator +
             EscapeCSV(FormatedBytesCount) + Separator +
             EscapeCSV(RawBytes);
    }

    /// <summary>
    /// For example, x,y is written as "x,y", while plain text is returned unchanged.
    /// </summary>
    private string EscapeCSV(string content)
    {
      // The separator, a double quote or a line break triggers quoting, and double quotes are
      // doubled. Null content throws.
      if (content.Contains(Separator) || content.Contains("\"") || content.Contains("\n") || content.Contains("\r")) // avoid unecessary quotes
      {
        // We must add escape characters
        return '"' + content.Replace("\"", "\"\"") + '"';
      }
      return content;
    }

    #endregion

    #region Getters/Setters

    /// <summary>
    /// Set only by the constructors.
    /// </summary>
    public string Error { get; private set; }

    private readonly byte[] _rawBytes;
    private string _rawBytesClone;

    /// <summary>
    /// A non-empty assigned string takes priority, then the hex form of the stored bytes, then an
    /// empty string. Assigning null or "" falls back to the bytes again.
    /// </summary>
    public string RawBytes
    {
      get
      {
        if (!string.IsNullOrEmpty(_rawBytesClone))
        {
          return _rawBytesClone;
        }
        if (_rawBytes != null && _rawBytes.Length > 0)
        {
          return CHexTools.ConvertBytesToHexStringWithSpaces(_rawBytes);
        }
        return string.Empty;
      }
      set { _rawBytesClone = value; }
    }

    public string Title { get; set; }

    public string ShortTitle { get; set; }

    public ESender Sender { get; set; }

    public TimelineEventType Protocol { get; set; }

    public double Start { get; set; }

    public double End { get; set; }

    /// <summary>
    /// Display-only copies of Start and End, kept apart from the real bounds.
    /// </summary>
    [XmlIgnore]
    public double StartEllipsis { get; set; }

    [XmlIgnore]
    public double EndEllipsis { get; set; }

    public string TimeLabel { get; set; }

    /// <summary>
    /// Only the copy constructor fills this; the other constructors leave it null.
    /// </summary>
    public List<HighLevelData> Brothers { get; set; }

    public MpmLiteDetailedEvent DetailedEvent { get; set; }

    /// <summary>
    /// In nanoseconds; it is negative when End is before Start.
    /// </summary>
    public double Duration
    {
      get { return End - Start; }
    }

    private string FormatDate(double date)
    {
      return NanoToString(date, TimeUnit.NS);
    }

    /// <summary>
    /// Uses invariant culture and "n0", so values are rounded to whole numbers with comma grouping:
    /// 1234567.8 ns gives "1,234,568 ns". An unknown unit throws ArgumentOutOfRangeException.
    /// </summary>
    private string NanoToString(double nanoTime, TimeUnit unit)
    {
      CultureInfo c = CultureInfo.InvariantCulture;
      switch (unit)
      {
        case TimeUnit.CLK:
          return string.Format(c, "{0:n0} clk", nanoTime);
        case TimeUnit.ETU:
          return string.Format(c, "{0:n0} etu", nanoTime);
        case TimeUnit.NS:
          return string.Format(c, "{0:n0} ns", nanoTime);
        case TimeUnit.US:
          return string.Format(c, "{0:n0} µs", nanoTime / US);
        case TimeUnit.MS:
          return string.Format(c, "{0:n0} ms", nanoTime / MS);
        case TimeUnit.S:
          return string.Format(c, "{0:n0} s", nanoTime / S);
        default:
          throw new ArgumentOutOfRangeException("unit");
      }
    }

    public string StartDate
    {
      get { return FormatDate(Start); }
    }

    public string FormatedEnd
    {
      get { return FormatDate(End); }
    }

    public string FormatedDuration
    {
      // Same value as Duration, formatted in nanoseconds.
      get { return FormatDate(End - Start); }
    }

    public string FormatedBytesCount
    {
      // For example, 5 gives "5 byte(s)".
      get { return NbBytes.ToString("D") + " byte(s)"; }
    }

    #endregion

    // Internal stuff

    public void Select()
    {
      // Writes the field directly, so unlike the Selected setter it raises no event.
      _selected = true;
    }

    public void Unselect()
    {
      _selected = false;
    }

    /// <summary>
    /// Allows to select or unselect a hlEvent throwing the Become selected event.
    /// </summary>
    private bool _selected;
    /// <summary>
    /// Setting true raises BecomeSelected every time, even when already selected; setting false is
    /// silent.
    /// </summary>
    public bool Selected
    {
      get { return _selected; }
      set
      {
        _selected = value;
        if (value)
        {
          OnBecomeSelected(new BecomeSelectedEventArgs());
        }
      }
    }

    /// <summary>
    /// Cleans each brother's own Brothers first, then empties this list. A null or empty list is
    /// left as it is.
    /// </summary>
    public void Clean()
    {
      if (Brothers != null && Brothers.Count > 0)
      {
        foreach (HighLevelData brother in Brothers)
        {
          brother.Clean();
        }
        Brothers.Clear();
      }

    }

    /// <summary>
    /// Same copy as the copy constructor: a deep-cloned ValueNode and a shallow Brothers list.
    /// </summary>
    public HighLevelData Clone()
    {
      return new HighLevelData(this);
    }
  }


  /// <summary>
  /// Event raised when the object become the selected one.
  /// </summary>
  public class BecomeSelectedEventArgs : EventArgs
  {
    private bool _isDoubleClick;
    private string _selector;

    /// <summary>
    /// These are the arguments the Selected setter passes: no selector and not a double click.
    /// </summary>
    public BecomeSelectedEventArgs()
    {
      _selector = null;
      _isDoubleClick = false;
    }

    public BecomeSelectedEventArgs( string selector, bool isDoubleClick )
    {
      _selector = selector;
      _isDoubleClick = isDoubleClick;
    }

    #region ------------------------------------------ properties

    public bool IsDoubleClick
    {
      get { return _isDoubleClick; }
      set { _isDoubleClick = value; }
    }

    public string Selector
    {
      get { return _selector; }
      set { _selector = value; }
    }

    #endregion
  }
}
