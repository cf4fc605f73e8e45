/*
 * Supplies the viewer plugin's state under the name "ViewerState". Applying a model or XML input
 * changes nothing, and serialization uses an XmlSerializer built for this type.
 */
using System.Xml;
using System.Xml.Serialization;
using MPModel.Interfaces.Plugins;

namespace SymeRex
{
    public class ViewerState : PluginState
    {
        public override string Name { get { return "ViewerState"; } }

        public override void Set(object model, string opt = "")
        {
        }

        public override void SetSerializedState(XmlReader reader)
        {
        }

        protected override XmlSerializer GetSerializer()
        {
            return new XmlSerializer(typeof(ViewerState));
        }
    }
}
