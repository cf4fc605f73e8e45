using System;
using DecodeUtils.Events;

namespace SymeRex.ViewerEventArgs
{
    /// <summary>
    /// Event data for a decoded event added to the high-level store.
    /// </summary>
    public class EventBaseArgs : EventArgs
    {
        public CEventBase Data { get; set; }
    }
}
