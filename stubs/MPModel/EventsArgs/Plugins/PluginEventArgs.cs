// Stand-in for MPModel.EventsArgs.Plugins.PluginEventArgs of the host's MPModel library: the
// events the host and the plug-ins exchange (state labels, paths to load, remote commands).
using System;

namespace MPModel.EventsArgs.Plugins
{
    /// <summary>Who sends a plug-in event.</summary>
    public enum EPluginType
    {
        MPManager,
        MPScope,
        Spy
    }

    public class PluginEventArgs : EventArgs
    {
        public PluginEventArgs(string statusLabel)
        {
            StatusLabel = statusLabel;
        }

        public string StatusLabel { get; set; }

        public EPluginType Type { get; set; }

        /// <summary>A file to load, when the event names one.</summary>
        public string Path { get; set; }

        /// <summary>Extra data, e.g. the parameters of a remote command or a CSpy.</summary>
        public object ObjectParameter { get; set; }

        /// <summary>True while a spy capture is still going on.</summary>
        public bool IsPending { get; set; }
    }
}
