// Stand-in for DecodersHandler.Messages.LoadInViewer2FilesMessage of the outside DecodersHandler
// library: asks the viewer to load two traces superimposed.
using System.Collections.Generic;
using DecodeUtils;
using MPModel.Tools;

namespace DecodersHandler.Messages
{
    public class LoadInViewer2FilesMessage
    {
        public LoadInViewer2FilesMessage()
        {
            ShowInViewer = true;
        }

        public IEnumerable<string> FilesPath { get; set; }

        public bool ShowPopup { get; set; }

        /// <summary>Whether the decoded events go to the viewer (true by default).</summary>
        public bool ShowInViewer { get; set; }

        public CSerializableDictionary<string, CDecoderOptions> Options { get; set; }

        public CSerializableDictionary<string, CEventToOutputsStrategy.CEventDecodedHandler> Receive { get; set; }
    }
}
