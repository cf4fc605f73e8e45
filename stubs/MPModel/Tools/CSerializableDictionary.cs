// Stand-in for MPModel.Tools.CSerializableDictionary of the host's MPModel library: a Dictionary that
// XmlSerializer can read and write as <item><key>…</key><value>…</value></item> elements, the form
// of the viewer configuration files (src/Properties/Resources.Designer.cs, _defaultConfig).
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MPModel.Tools
{
    public class CSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemTag = "item";
        private const string KeyTag = "key";
        private const string ValueTag = "value";

        public CSerializableDictionary()
        {
        }

        public CSerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.LocalName != ItemTag)
                {
                    reader.Skip();
                    reader.MoveToContent();
                    continue;
                }

                reader.ReadStartElement(ItemTag);
                reader.MoveToContent();
                reader.ReadStartElement(KeyTag);
                reader.MoveToContent();
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.MoveToContent();
                reader.ReadEndElement();
                reader.MoveToContent();

                reader.ReadStartElement(ValueTag);
                reader.MoveToContent();
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.MoveToContent();
                reader.ReadEndElement();
                reader.MoveToContent();

                this[key] = value;

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            foreach (var pair in this)
            {
                writer.WriteStartElement(ItemTag);

                writer.WriteStartElement(KeyTag);
                keySerializer.Serialize(writer, pair.Key, namespaces);
                writer.WriteEndElement();

                writer.WriteStartElement(ValueTag);
                valueSerializer.Serialize(writer, pair.Value, namespaces);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
