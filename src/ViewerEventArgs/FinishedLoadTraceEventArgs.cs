/*
 * Event data that reports whether a trace load ended with an error.
 */
using System;

namespace SymeRex.ViewerEventArgs
{
    public class FinishedLoadTraceEventArgs : EventArgs
    {
        public bool Error { get; set; }
    }
}
