// Stand-in for MPManager.Messages.LoadSpyCompleteMessage of the host's MPManager library: the
// viewer tells the host it has finished showing a trace.
namespace MPManager.Messages
{
    public class LoadSpyCompleteMessage
    {
        public LoadSpyCompleteMessage(string filePath, bool isLoaded)
        {
            FilePath = filePath;
            IsLoaded = isLoaded;
        }

        public string FilePath { get; private set; }

        public bool IsLoaded { get; private set; }
    }
}
