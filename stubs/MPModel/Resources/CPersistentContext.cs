// Stand-in for MPModel.Resources.CPersistentContext of the host's MPModel library: the host's
// persisted settings. Values live in memory; Save() writes the ones that were set to
// PersistentContext.xml in the base folder (ProductInfo), and the next start reads them back.
// Folders not set point under the base folder and are created when first used.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace MPModel.Resources
{
    public static class CPersistentContext
    {
        #region Storage

        private const string SettingsFileName = "PersistentContext.xml";
        private const string RootTag = "PersistentContext";
        private const string SettingTag = "Setting";
        private const string NameAttribute = "Name";
        private const string ItemTag = "Item";
        private const string ListAttribute = "List";

        private static readonly object _sync = new object();

        /// <summary>Values set or read back from the file: a string (as read), a StringCollection or a typed value.</summary>
        private static readonly Dictionary<string, object> _values = Load();

        private static string SettingsFile
        {
            get { return Path.Combine(ProductInfo.Instance.GetCommonAppDataPath, SettingsFileName); }
        }

        private static Dictionary<string, object> Load()
        {
            var values = new Dictionary<string, object>();
            var file = SettingsFile;
            if (!File.Exists(file))
            {
                return values;
            }

            foreach (var setting in XDocument.Load(file).Root.Elements(SettingTag))
            {
                if ((bool?)setting.Attribute(ListAttribute) == true)
                {
                    var collection = new StringCollection();
                    collection.AddRange(setting.Elements(ItemTag).Select(i => i.Value).ToArray());
                    values[(string)setting.Attribute(NameAttribute)] = collection;
                }
                else
                {
                    values[(string)setting.Attribute(NameAttribute)] = setting.Value;
                }
            }
            return values;
        }

        /// <summary>
        /// Writes every value that was set (or read back) to the settings file.
        /// </summary>
        public static void Save()
        {
            var root = new XElement(RootTag);
            lock (_sync)
            {
                foreach (var pair in _values.Where(p => p.Value != null))
                {
                    var setting = new XElement(SettingTag, new XAttribute(NameAttribute, pair.Key));
                    var collection = pair.Value as StringCollection;
                    if (collection != null)
                    {
                        setting.Add(new XAttribute(ListAttribute, true), collection.Cast<string>().Select(s => new XElement(ItemTag, s)));
                    }
                    else
                    {
                        setting.Value = TypeDescriptor.GetConverter(pair.Value.GetType()).ConvertToInvariantString(pair.Value);
                    }
                    root.Add(setting);
                }
            }
            new XDocument(root).Save(SettingsFile);
        }

        private static T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            lock (_sync)
            {
                object value;
                if (!_values.TryGetValue(name, out value) || value == null)
                {
                    return defaultValue;
                }
                if (!(value is T))
                {
                    // Read back from the file as text.
                    value = TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString((string)value);
                    _values[name] = value;
                }
                return (T)value;
            }
        }

        private static void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (_sync)
            {
                _values[name] = value;
            }
        }

        /// <summary>
        /// A folder that was set, or else the given sub-folder of the base folder, created here.
        /// </summary>
        private static string GetFolder(string subFolder, bool endWithSeparator = false, [CallerMemberName] string name = null)
        {
            var folder = Get<string>(null, name);
            if (folder == null)
            {
                folder = Path.Combine(ProductInfo.Instance.GetCommonAppDataPath, subFolder);
                Directory.CreateDirectory(folder);
            }
            if (endWithSeparator && !folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            return folder;
        }

        #endregion

        #region Folders

        /// <summary>Capture folder; ends with a separator, as callers append file names to it.</summary>
        public static string SpyTraceDirectory { get { return GetFolder("Spy", true); } set { Set(value); } }

        /// <summary>Last folder a trace was opened from; none at first.</summary>
        public static string ViewerDirectory { get { return Get<string>(null); } set { Set(value); } }

        /// <summary>Last folder a trace was saved to; none at first.</summary>
        public static string SaveViewerDirectory { get { return Get<string>(null); } set { Set(value); } }

        public static string ProjectDirectory { get { return GetFolder("Projects"); } set { Set(value); } }

        public static string ViewerConfigDirectory { get { return GetFolder("ViewerConfig"); } set { Set(value); } }

        /// <summary>Last folder a viewer configuration was saved to; none at first.</summary>
        public static string ConfigDirectory { get { return Get<string>(null); } set { Set(value); } }

        public static string DocPanelsDirectory { get { return GetFolder("DocPanels"); } set { Set(value); } }

        /// <summary>Folder of the *.MPIcf files; ends with a separator, as the code stores it.</summary>
        public static string DefaultInterpretersConfigPath { get { return GetFolder("Interpreters", true); } set { Set(value); } }

        #endregion

        #region Interpreters

        /// <summary>One of the configuration files the viewer writes out on first use.</summary>
        public static string DefaultInterpretersConfigFile
        {
            get { return "configInterpreters.MPIcf"; }
        }

        public static string CurrentInterpretersConfigFile { get { return Get(DefaultInterpretersConfigFile); } set { Set(value); } }

        #endregion

        #region Viewer

        public static StringCollection ViewerRecentFiles { get { return Get<StringCollection>(null); } set { Set(value); } }

        public static bool TraceLoading { get { return Get(false); } set { Set(value); } }

        /// <summary>Size in KB above which a trace is offered to be cut.</summary>
        public static int ViewerMaxTraceSize { get { return Get(100 * 1024); } set { Set(value); } }

        public static bool IsEtuTest { get { return Get(false); } set { Set(value); } }

        public static bool IsPerFrequency { get { return Get(false); } set { Set(value); } }

        /// <summary>Carrier frequency in Hz (13.56 MHz, as the viewer starts with).</summary>
        public static int FrequencyCarrier { get { return Get(13560000); } set { Set(value); } }

        public static bool IsContactTrace { get { return Get(false); } set { Set(value); } }

        public static bool AnimatedSetting { get { return Get(true); } set { Set(value); } }

        public static bool IsColorProtocolVisible { get { return Get(true); } set { Set(value); } }

        /// <summary>
        /// True: this host keeps no earlier versions whose viewer configuration could be taken over.
        /// </summary>
        public static bool RecoveryPreviousViewerConfig { get { return Get(true); } set { Set(value); } }

        public static bool RecoveryPreviousContext { get { return Get(false); } set { Set(value); } }

        #endregion

        #region Spy

        public static bool SpyContactContinuousFlow { get { return Get(false); } set { Set(value); } }

        public static bool SpyMp007ShowInViewer { get { return Get(true); } set { Set(value); } }

        #endregion

        #region Export and server mode

        public static bool ExportColumnsCsvViewer { get { return Get(false); } set { Set(value); } }

        public static bool ExportFilterCsvViewer { get { return Get(false); } set { Set(value); } }

        public static bool ExportViewerCsvActivate { get { return Get(true); } set { Set(value); } }

        public static bool ExportViewerExcelActivate { get { return Get(false); } set { Set(value); } }

        public static bool ExportViewerXmlActivate { get { return Get(false); } set { Set(value); } }

        public static string ExportViewerCsvSeparator { get { return Get(";"); } set { Set(value); } }

        public static bool IsConnectServerMode { get { return Get(false); } set { Set(value); } }

        #endregion
    }
}
