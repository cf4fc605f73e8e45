// Stand-in for MPManager.Messages.SwitchPluginMessage of the host's MPManager library: a plug-in
// asks the host to bring it to the front.
namespace MPManager.Messages
{
    public class SwitchPluginMessage
    {
        public SwitchPluginMessage(string pluginName)
        {
            PluginName = pluginName;
        }

        public string PluginName { get; private set; }
    }
}
