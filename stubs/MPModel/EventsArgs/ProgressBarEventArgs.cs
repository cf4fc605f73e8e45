// Stand-in for MPModel.EventsArgs.ProgressBarEventArgs of the host's MPModel library: what the
// host's progress bar shows.
using System;

namespace MPModel.EventsArgs
{
    public class ProgressBarEventArgs : EventArgs
    {
        public enum EState
        {
            Hide,
            Display,
            IsDone
        }

        /// <summary>Percentage, 0 to 100.</summary>
        public int NewValue { get; set; }

        public string Text { get; set; }

        public EState State { get; set; }
    }
}
