// Stand-in for DecodersHandler.Messages.LoadInViewerMessage of the outside DecodersHandler
// library: asks the viewer to load one trace.
using DecodeUtils;
using MPModel.Tools;

namespace DecodersHandler.Messages
{
    public class LoadInViewerMessage
    {
        public LoadInViewerMessage()
        {
            ShowInViewer = true;
        }

        public string FilePath { get; set; }

        /// <summary>Whether errors are shown in a message box.</summary>
        public bool ShowPopup { get; set; }

        /// <summary>Whether the decoded events go to the viewer (true by default).</summary>
        public bool ShowInViewer { get; set; }

        /// <summary>Options to give to decoders, by decoder name.</summary>
        public CSerializableDictionary<string, CDecoderOptions> Options { get; set; }

        /// <summary>Extra handlers of decoded blocks, by decoder name.</summary>
        public CSerializableDictionary<string, CEventToOutputsStrategy.CEventDecodedHandler> Receive { get; set; }
    }
}
