/*
 * Parses the embedded XML resources and checks their shape. The interpreter files read as an
 * Interpreters root with an entry attribute and named Decoder children. The default viewer
 * configuration is a Dictionary whose item keys each match the Type Name of their
 * ProtocolConfiguration, and every decoder named in configInterpreters must have such a key.
 */
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace SymeRex.Tests
{
    public class ResourcesTests
    {
        private static XElement Interpreters(byte[] file)
        {
            // The resources are raw UTF-8 bytes, so they are decoded to text before parsing, and
            // the root element is returned.
            return XDocument.Parse(Encoding.UTF8.GetString(file)).Root;
        }

        [Fact]
        public void InterpreterFilesReadBackWithTheEntryDecoderAndTheirDecoders()
        {
            var contact = Interpreters(Properties.Resources.config7816_3);

            Assert.Equal("Interpreters", contact.Name.LocalName);
            Assert.Equal("MPLog", (string)contact.Attribute("entry"));
            Assert.Equal(new[] { "ISO7816 Char", "C7" }, contact.Elements("Decoder").Select(d => (string)d.Attribute("name")));
            Assert.NotEmpty(Interpreters(Properties.Resources.config14443).Elements("Decoder"));
        }

        [Fact]
        public void DefaultConfigurationHasAProtocolForEveryDecoderOfTheInterpreterFiles()
        {
            // The viewer configuration takes the root as the node after the XML declaration.
            var doc = new XmlDocument();
            doc.LoadXml(Properties.Resources._defaultConfig);
            // Index 1 relies on the XML declaration being the first child node of the document.
            Assert.Equal("ViewerDetailGridConfiguration", doc.ChildNodes[1].Name);

            var items = XDocument.Parse(Properties.Resources._defaultConfig).Root.Element("Dictionary").Elements("item").ToList();
            var keys = items.Select(i => (string)i.Element("key").Element("string")).ToList();
            // Each key must equal its own item's type name, item by item and in the same order.
            Assert.Equal(keys, items.Select(i => (string)i.Element("value").Element("ProtocolConfiguration").Element("Type").Element("Name")));

            var decoders = Interpreters(Properties.Resources.configInterpreters).Elements("Decoder").Select(d => (string)d.Attribute("name"));
            Assert.All(decoders, name => Assert.Contains(name, keys));
        }
    }
}
