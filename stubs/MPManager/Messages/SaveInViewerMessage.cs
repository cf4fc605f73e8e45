// Stand-in for MPManager.Messages.SaveInViewerMessage of the host's MPManager library: the host
// asks the viewer to save the shown trace.
namespace MPManager.Messages
{
    public class SaveInViewerMessage
    {
        public string FilePath { get; set; }
    }
}
