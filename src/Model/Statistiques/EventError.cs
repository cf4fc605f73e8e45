/*
 * Plain container describing one recorded error for statistics: its value, event type, date,
 * duration, error type, decoder, sender, card flag, description and direction index. Event is the
 * only member that derives a value.
 */
using DecodeUtils;

namespace SymeRex.Model.Statistiques
{
  public class EventError
  {
    public EventError()
    {
    }

    public double ErrorValue { get; set; }

    private CEventType _eventType;


    public CEventType EventType
    {
      get { return _eventType; }
      set { _eventType = value; }
    }

    /// <summary>
    /// Gives the type's text, or an empty string when no event type has been set.
    /// </summary>
    public string Event
    {
      get { return _eventType != null ? _eventType.EventType : string.Empty; }
    }

    public double ErrorEventDate { get; set; }

    public double ErrorEventDuration { get; set; }

    public string ErrorType { get; set; }

    public string DecoderName { get; set; }

    public string Sender { get; set; }

    public bool IsCard { get; set; }

    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    private string _errorDescription = string.Empty;

    public string ErrorDescription
    {
      get { return _errorDescription; }
      set { _errorDescription = value; }
    }

    public byte DirectionIndex { get; set; }
  }
}
