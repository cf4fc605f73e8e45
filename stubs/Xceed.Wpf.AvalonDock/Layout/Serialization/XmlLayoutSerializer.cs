// Stand-in for Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer of the outside docking
// library: writes the manager's layout tree as XML (panels with their orientation, panes with their
// sizes, contents by ContentId with their hidden, auto-hidden and floating state and floating place
// and size) and reads it back into the manager. A read layout takes the contents of the current
// layout by ContentId; contents it does not name leave the layout, and names it has that the
// current layout lacks are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager;
        }

        #region Write

        public void Serialize(TextWriter writer)
        {
            // The XML shape belongs to this stub alone; AvalonDock's serializer writes the
            // LayoutRoot through XmlSerializer, with side bars, floating windows and hidden
            // anchorables as elements of their own, so the files of the two differ.
            var document = new XDocument(new XElement("LayoutRoot", WritePanel(_manager.Layout.RootPanel)));
            using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true }))
            {
                document.Save(xmlWriter);
            }
        }

        private static XElement WritePanel(LayoutPanel panel)
        {
            var element = new XElement("LayoutPanel",
                                       new XAttribute("Orientation", panel.Orientation),
                                       WriteSize(panel.DockWidth, panel.DockHeight));
            foreach (var child in panel.Children)
            {
                if (child is LayoutPanel)
                    element.Add(WritePanel((LayoutPanel)child));
                else if (child is LayoutAnchorablePane)
                    element.Add(WritePane("LayoutAnchorablePane", (LayoutAnchorablePane)child));
                else if (child is LayoutDocumentPane)
                    element.Add(WritePane("LayoutDocumentPane", (LayoutDocumentPane)child));
            }
            return element;
        }

        private static XElement WritePane<T>(string name, LayoutGroup<T> pane) where T : LayoutContent
        {
            return new XElement(name,
                                WriteSize(pane.DockWidth, pane.DockHeight),
                                pane.Children.Select(WriteContent));
        }

        private static XElement WriteContent(LayoutContent content)
        {
            var element = new XElement(content is LayoutAnchorable ? "LayoutAnchorable" : "LayoutDocument",
                                       new XAttribute("ContentId", content.ContentId ?? string.Empty),
                                       new XAttribute("Title", content.Title ?? string.Empty),
                                       new XAttribute("IsFloating", content.IsFloating),
                                       new XAttribute("FloatingWidth", ToText(content.FloatingWidth)),
                                       new XAttribute("FloatingHeight", ToText(content.FloatingHeight)),
                                       new XAttribute("FloatingLeft", ToText(content.FloatingLeft)),
                                       new XAttribute("FloatingTop", ToText(content.FloatingTop)));
            var anchorable = content as LayoutAnchorable;
            if (anchorable != null)
            {
                element.Add(new XAttribute("IsHidden", anchorable.IsHidden),
                            new XAttribute("IsAutoHidden", anchorable.IsAutoHidden));
            }
            return element;
        }

        private static IEnumerable<XAttribute> WriteSize(GridLength width, GridLength height)
        {
            var converter = new GridLengthConverter();
            yield return new XAttribute("DockWidth", converter.ConvertToInvariantString(width));
            yield return new XAttribute("DockHeight", converter.ConvertToInvariantString(height));
        }

        private static string ToText(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Read

        /// <summary>
        /// Reads the whole layout before changing the manager, so a file that cannot be read
        /// throws and leaves the current layout as it is.
        /// </summary>
        public void Deserialize(TextReader reader)
        {
            var document = XDocument.Load(reader);
            var rootPanel = document.Root == null ? null : document.Root.Element("LayoutPanel");
            if (document.Root == null || document.Root.Name != "LayoutRoot" || rootPanel == null)
                throw new InvalidDataException("Not a layout file.");

            var contents = new Dictionary<string, LayoutContent>();
            foreach (var content in _manager.Layout.Descendents().OfType<LayoutContent>())
                if (!string.IsNullOrEmpty(content.ContentId) && !contents.ContainsKey(content.ContentId))
                    contents.Add(content.ContentId, content);
            var states = new List<Action>();
            var panel = ReadPanel(rootPanel, contents, states);

            // The manager lets the old tree go before the contents move into the new one.
            _manager.Layout = null;
            var root = new LayoutRoot { RootPanel = panel };
            foreach (var state in states)
                state();
            _manager.Layout = root;
        }

        private static LayoutPanel ReadPanel(XElement element, Dictionary<string, LayoutContent> contents, List<Action> states)
        {
            var panel = new LayoutPanel
                            {
                                Orientation = (Orientation)Enum.Parse(typeof(Orientation), (string)element.Attribute("Orientation"))
                            };
            ReadSize(element, panel);
            foreach (var child in element.Elements())
            {
                if (child.Name == "LayoutPanel")
                {
                    panel.Children.Add(ReadPanel(child, contents, states));
                }
                else if (child.Name == "LayoutAnchorablePane")
                {
                    var pane = new LayoutAnchorablePane();
                    ReadSize(child, pane);
                    foreach (var anchorable in ReadContents(child, contents, states).OfType<LayoutAnchorable>())
                        states.Add(() => pane.Children.Add(anchorable));
                    panel.Children.Add(pane);
                }
                else if (child.Name == "LayoutDocumentPane")
                {
                    var pane = new LayoutDocumentPane();
                    ReadSize(child, pane);
                    foreach (var document in ReadContents(child, contents, states).OfType<LayoutDocument>())
                        states.Add(() => pane.Children.Add(document));
                    panel.Children.Add(pane);
                }
            }
            return panel;
        }

        /// <summary>
        /// Finds the contents named in a pane element and queues their saved states, which are set
        /// once the old tree is let go.
        /// </summary>
        private static IEnumerable<LayoutContent> ReadContents(XElement pane, Dictionary<string, LayoutContent> contents, List<Action> states)
        {
            var found = new List<LayoutContent>();
            foreach (var element in pane.Elements())
            {
                LayoutContent content;
                var id = (string)element.Attribute("ContentId");
                // A ContentId the current layout lacks is dropped silently; this stub has no
                // LayoutSerializationCallback event, which AvalonDock's serializer raises to let
                // the caller supply the content.
                if (string.IsNullOrEmpty(id) || !contents.TryGetValue(id, out content))
                    continue;
                var isFloating = (bool)element.Attribute("IsFloating");
                var floatingWidth = ReadDouble(element, "FloatingWidth");
                var floatingHeight = ReadDouble(element, "FloatingHeight");
                var floatingLeft = ReadDouble(element, "FloatingLeft");
                var floatingTop = ReadDouble(element, "FloatingTop");
                var isHidden = (bool?)element.Attribute("IsHidden") ?? false;
                var isAutoHidden = (bool?)element.Attribute("IsAutoHidden") ?? false;
                states.Add(() =>
                               {
                                   content.IsFloating = isFloating;
                                   content.FloatingWidth = floatingWidth;
                                   content.FloatingHeight = floatingHeight;
                                   content.FloatingLeft = floatingLeft;
                                   content.FloatingTop = floatingTop;
                                   var anchorable = content as LayoutAnchorable;
                                   if (anchorable != null)
                                   {
                                       anchorable.IsHidden = isHidden;
                                       anchorable.IsAutoHidden = isAutoHidden;
                                   }
                               });
                found.Add(content);
            }
            return found;
        }

        private static void ReadSize<T>(XElement element, LayoutGroup<T> group) where T : LayoutElement
        {
            var converter = new GridLengthConverter();
            group.SetDockSize((GridLength)converter.ConvertFromInvariantString((string)element.Attribute("DockWidth")),
                              (GridLength)converter.ConvertFromInvariantString((string)element.Attribute("DockHeight")));
        }

        private static double ReadDouble(XElement element, string name)
        {
            return double.Parse((string)element.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
