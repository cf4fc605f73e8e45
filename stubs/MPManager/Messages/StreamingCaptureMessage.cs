// Stand-in for MPManager.Messages.StreamingCaptureMessage of the host's MPManager library: the
// host starts or stops a live spy capture that the viewer shows as it comes.
using System.Collections.Generic;
using System.Threading;

namespace MPManager.Messages
{
    public enum EStreamingCaptureState
    {
        /// <summary>Start showing a spy capture (IsStreamingMp007 tells which device).</summary>
        Start,

        /// <summary>Stop; the capture is deleted once it is shown.</summary>
        StartCrypted,

        /// <summary>The viewer stops an MP007 capture.</summary>
        STOPPING
    }

    public class StreamingCaptureMessage
    {
        public StreamingCaptureMessage(EStreamingCaptureState captureState, AutoResetEvent synchroEvent, bool showInViewer)
        {
            CaptureState = captureState;
            SynchroEvent = synchroEvent;
            ShowInViewer = showInViewer;
        }

        public EStreamingCaptureState CaptureState { get; private set; }

        /// <summary>Set by the viewer once it has started reading the capture.</summary>
        public AutoResetEvent SynchroEvent { get; private set; }

        public bool ShowInViewer { get; private set; }

        /// <summary>The capture file the viewer writes and shows.</summary>
        public string CaptureFile { get; set; }

        /// <summary>The raw data file of the capture.</summary>
        public string RawFile { get; set; }

        public bool IsStreamingMp007 { get; set; }

        public List<string> LicenseMp007 { get; set; }

        public string SerialNumberMp007 { get; set; }

        public string BoardIdMp007 { get; set; }

        public string VersionFpga { get; set; }
    }
}
