// Stand-in for MPModel.Interfaces.Plugins.PluginState of the host's MPModel library: the state a
// plug-in gives the host to keep.
using System.Xml;
using System.Xml.Serialization;

namespace MPModel.Interfaces.Plugins
{
    public abstract class PluginState
    {
        public abstract string Name { get; }

        /// <summary>Takes the state from the plug-in's model.</summary>
        public abstract void Set(object model, string opt = "");

        /// <summary>Takes the state from XML the host kept.</summary>
        public abstract void SetSerializedState(XmlReader reader);

        /// <summary>The serializer that writes this state.</summary>
        protected abstract XmlSerializer GetSerializer();
    }
}
