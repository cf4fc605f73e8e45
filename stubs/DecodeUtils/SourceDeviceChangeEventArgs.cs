// Stand-in for the source device report of the outside DecodeUtils library: the spy device a trace
// comes from, raised through CDecoder.SourceDeviceChanged.
using System;

namespace DecodeUtils
{
    public class SpyDevice
    {
        public string DeviceName { get; set; }
        public string DriverVersion { get; set; }
    }

    public class SourceDeviceChangeEventArgs : EventArgs
    {
        public SpyDevice SpyDevice { get; set; }
    }
}
