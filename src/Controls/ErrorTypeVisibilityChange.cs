using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Controls
{
    /// <summary>
    /// Payload-free signal that an error type of the timing analysis was shown or hidden; result
    /// tabs refresh their rows on it.
    /// </summary>
    public class ErrorTypeVisibilityChange : MessageBase
    {
    }
}
