// Stand-in for MPManager.Messages.StartStopSpyMessage of the host's MPManager library: a spy
// capture starts (Content true) or stops.
namespace MPManager.Messages
{
    public class StartStopSpyMessage
    {
        public StartStopSpyMessage(bool content, bool showInViewer)
        {
            Content = content;
            ShowInViewer = showInViewer;
        }

        /// <summary>True to start, false to stop.</summary>
        public bool Content { get; private set; }

        public bool ShowInViewer { get; private set; }
    }
}
