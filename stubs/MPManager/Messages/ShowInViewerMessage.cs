// Stand-in for MPManager.Messages.ShowInViewerMessage of the host's MPManager library: whether
// the coming spy capture is shown in the viewer.
namespace MPManager.Messages
{
    public class ShowInViewerMessage
    {
        public bool ShowInViewer { get; set; }
    }
}
