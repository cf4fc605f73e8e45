// Stand-in for MPModel.EventsArgs.EnablePluginEventArgs of the host's MPModel library: raised when
// a plug-in is enabled or disabled.
using System;

namespace MPModel.EventsArgs
{
    public class EnablePluginEventArgs : EventArgs
    {
    }
}
