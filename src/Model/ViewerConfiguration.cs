/*
 * Holds the viewer's per-protocol display settings in two layers. The dictionary itself holds the
 * protocols currently shown, and _defaultConfigurations holds everything read from the XML file
 * plus grid grouping, sorting, column sizes and other grid state. Construction first migrates
 * lastConfig.xml once from an older sibling version folder, then makes sure a file exists (from
 * the embedded resource if needed) and reads it. ReadXml recognises the current format by its root
 * element and converts the older bare-dictionary format in place. When a file cannot be read it
 * falls back to a freshly written default file, signalled through the shared _fileToDelete flag.
 * Lookups check the live layer before the loaded one, and the Write methods persist the whole grid
 * state to lastConfig.xml.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows.Media;
using MPModel.Tools;
using MPModel.Resources;
using File = Alphaleonis.Win32.Filesystem.File;
using System.Xml;
using Path = System.IO.Path;
using System.Windows;
using System.Xml.Serialization;
using SymeRex.Model.Statistiques;
using SymeRex.Properties;

namespace SymeRex.Model
{
    /// <summary>
    /// Keys are protocol type names (Type.Name); the AddProtocol overloads never replace an
    /// existing key, they only add missing ones.
    /// </summary>
    public class ViewerConfiguration : Dictionary<string, ProtocolConfiguration>, IDisposable
    {
        #region Members

        /// <summary>
        /// Both files sit in the viewer config directory; lastConfig.xml is preferred whenever it
        /// exists, and default.xml is the fallback and the file DeleteAndCreateFile rewrites.
        /// </summary>
        private static readonly string _defaultConfigFile = Path.Combine(CPersistentContext.ViewerConfigDirectory, "default.xml");
        private static readonly string _lastConfigFile = Path.Combine(CPersistentContext.ViewerConfigDirectory, "lastConfig.xml");
        /// <summary>
        /// Holds the loaded file's full state, not only protocol defaults: ReadXml fills it and
        /// every Write method serializes it.
        /// </summary>
        private readonly ViewerDetailGridConfiguration _defaultConfigurations;
        /// <summary>
        /// Set when a file cannot be parsed or converted; ReadXml then deletes that file and reads
        /// a fresh default instead, and DeleteAndCreateFile clears it. It lives on the instance, so
        /// a failure during migration also affects the constructor's later read.
        /// </summary>
        private bool _fileToDelete;
        
        #endregion

        #region Properties

        public ViewerDetailGridConfiguration DefaultConfigurations
        {
            get
            {
                return _defaultConfigurations;
            }
        }

        #endregion

        #region Events

        public event EventHandler<ProtocoleventArgs> ProtocolsVisibilityChanged;
        /// <summary>
        /// Raised from configuration_PropertyChanged only for Visibility changes on configurations
        /// loaded by ReadXml.
        /// </summary>
        protected virtual void OnProtocolsVisibilityChanged(ProtocolConfiguration protocol)
        {
            // Copying the delegate to a local keeps a subscriber removed between the null check
            // and the call from causing a NullReferenceException.
            var handler = ProtocolsVisibilityChanged;
            if (handler != null) handler(this, new ProtocoleventArgs { Protocol = protocol });
        }

        public event EventHandler ResetConfig;

        /// <summary>
        /// Raised at the end of Load, after values from the file have been pushed onto the live
        /// entries.
        /// </summary>
        protected void OnResetConfig()
        {
            var handler = ResetConfig;
            if (handler != null) handler(this, new EventArgs());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Live entries win over the loaded file's entries; an unknown name returns null, unlike
        /// GetType, which never returns null.
        /// </summary>
        public ProtocolConfiguration GetConfiguration(string name)
        {
            if (ContainsKey(name))
                return this[name];

            return _defaultConfigurations.Dictionary.ContainsKey(name) ? _defaultConfigurations.Dictionary[name] : null;
        }

        #endregion

        #region constructors

        public ViewerConfiguration()
            : this(true)
        {}

        /// <summary>
        /// Evaluated when the instance is created; RecoveryPreviousViewerConfig recomputes it after
        /// possibly creating lastConfig.xml, so a migrated file is the one read.
        /// </summary>
        private string _viewerConfig = File.Exists(_lastConfigFile) ? _lastConfigFile : _defaultConfigFile;
        
        /// <summary>
        /// With initConfig false only an empty grid configuration is created and no file is read or
        /// written.
        /// </summary>
        public ViewerConfiguration(bool initConfig)
        {
            _defaultConfigurations = new ViewerDetailGridConfiguration();
            if (!initConfig) return;

            // Before all, copy the configuration of the preview version of the Viewer
            // if the preview version has been used and the viewer was used for the first time at the load of the current app
            // only on create
            RecoveryPreviousViewerConfig();

            // Order matters: the migration may create the file this check looks for, and the
            // resource copy makes sure ReadXml finds a file at this path.
            if (!File.Exists(_viewerConfig))
            {
                CreateViewerConfigFromResource();
            }
            ReadXml(_viewerConfig, _defaultConfigurations);
        }

        /// <summary>
        /// Only reached when the chosen file is missing, which in the constructor means
        /// default.xml, since lastConfig.xml is chosen only when it exists.
        /// </summary>
        private void CreateViewerConfigFromResource()
        {
            File.WriteAllText(_viewerConfig, Properties.Resources._defaultConfig);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Merges the two layers for saving: starts from the loaded file's entries and overlays the
        /// live ones, e.g. file {A, B} and live {B', C} give {A, B', C}.
        /// </summary>
        public CSerializableDictionary<string, ProtocolConfiguration> ToStore
        {
            get
            {
                CSerializableDictionary<string, ProtocolConfiguration> toStore = new CSerializableDictionary<string, ProtocolConfiguration>(_defaultConfigurations.Dictionary);
                foreach (var key in Keys)
                {
                    if (toStore.ContainsKey(key))
                        toStore[key] = this[key];
                    else
                        toStore.Add(key, this[key]);
                }
                return toStore;
            }
        }

        /// <summary>
        /// Same lookup order as GetConfiguration, but an unknown name yields a new
        /// TimelineEventType built from the name rather than null.
        /// </summary>
        public TimelineEventType GetType(string protocolName)
        {
            if (ContainsKey(protocolName))
                return this[protocolName].Type;
            if (_defaultConfigurations.Dictionary.ContainsKey(protocolName))
                return _defaultConfigurations.Dictionary[protocolName].Type;
            return new TimelineEventType(protocolName);
        }

        public void AddProtocol(ProtocolConfiguration protocolConf)
        {
            // ToDictionary keys the live entries by Order, so two live entries sharing an Order
            // make it throw ArgumentException.
            var toProtocolOrder = this.ToDictionary(ToOrder);
            AddProtocol(protocolConf, toProtocolOrder);
        }

        /// <summary>
        /// Bumps Order until it is free among the given orders, e.g. taken {0, 1, 2} and Order 1
        /// become 3; the entry is then added under Type.Name only if that key is absent.
        /// </summary>
        private void AddProtocol(ProtocolConfiguration protocolConf, Dictionary<int, KeyValuePair<string, ProtocolConfiguration>> orderedProtocol)
        {
            while (orderedProtocol.ContainsKey(protocolConf.Order))
            {
                protocolConf.Order = protocolConf.Order + 1;
            }
            if(!ContainsKey(protocolConf.Type.Name))
                Add(protocolConf.Type.Name, protocolConf);
        }

        private int ToOrder(KeyValuePair<string, ProtocolConfiguration> arg)
        {
            return arg.Value.Order;
        }

        /// <summary>
        /// Sets the visibility of an existing series, then tries to add its settings from the
        /// loaded file, either by exact name or by the shortest unique prefix match. Last it adds a
        /// purple, order 0 fallback, which is added only when serieName is still not a key. Entries
        /// taken from the file keep their own visibility.
        /// </summary>
        public void AddProtocol(Visibility visibility, string serieName, ProtocolConfiguration.DataLevelDisplay levelDisplay)
        {
            if (ContainsKey(serieName))
            {
                this[serieName].Visibility = visibility;
            }

            if (_defaultConfigurations.Dictionary.ContainsKey(serieName))
            {
                AddFromDefaultConfiguration(serieName);                
            }
            // for serie from Custom protocol ==> the serie name compared to default configuration ==> "RS232 1" "RS232 2"
            else // Let's img that serieName equals "RS232 2"
            {
                int num = 1;
                // An empty serieName makes Substring throw ArgumentOutOfRangeException here.
                string root = serieName.Substring(0, num); // Will grab 'R' then 'RS', ...
                var rootLikeConf = _defaultConfigurations.Dictionary.Keys.Where(key => key.StartsWith(root)).ToList();

                // Worked example with loaded keys RS232 and RS485: 'R' and 'RS' each match two
                // keys, 'RS2' matches one, so the loop stops at num 3.
                while (rootLikeConf.Count > 1) // While we always have 'RS' he will continue to search with the next character in 'RS232 2'
                {
                    num++;
                    // If even the whole name is a prefix of two or more keys, no longer prefix
                    // exists and this throws.
                    if (num > serieName.Length)
                        throw new Exception("2 protocols with same name in Default Configuration");
                    root = serieName.Substring(0, num);
                    rootLikeConf = _defaultConfigurations.Dictionary.Keys.Where(key => key.StartsWith(root)).ToList();
                }

                // When a prefix matches no key, no settings are cloned and only the fallback below
                // can add the series.
                if (rootLikeConf.Count() == 1) // So here we get "RS232" from the default configuration, so we add the configuration, and change the name by the good one
                    AddProtocol(_defaultConfigurations.Dictionary[rootLikeConf[0]].CloneWithDifferentType(serieName));
                else
                    rootLikeConf.Clear();
            }

            // GetType reuses the type of a matching live or loaded entry, otherwise it builds a
            // new one from the name.
            AddProtocol(new ProtocolConfiguration(GetType(serieName), visibility, Colors.Purple, 0, levelDisplay, null, null));
        }

        /// <summary>
        /// Adds the loaded file's own object, so the Order bump in AddProtocol and later changes to
        /// the live entry also show in _defaultConfigurations.
        /// </summary>
        private void AddFromDefaultConfiguration(string serieName)
        {
            ProtocolConfiguration conf = _defaultConfigurations.Dictionary[serieName];
            AddProtocol(conf);
        }

        /// <summary>
        /// Every write targets lastConfig.xml, so default.xml is only written from the resource.
        /// </summary>
        public void WriteXmlLastConfig()
        {
            WriteXml(_lastConfigFile, _defaultConfigurations);
        }

        /// <summary>
        /// The value is stored on the shared grid configuration first, so it is serialized together
        /// with the rest of the state; the two methods below work the same way.
        /// </summary>
        public void WriteXmlLastConfig(List<double> listSize)
        {
            _defaultConfigurations.SizeColumnList = listSize;
            WriteXml(_lastConfigFile, _defaultConfigurations);
        }

        public void WriteStaticInfo(StaticInformationModel staticInfo)
        {
            _defaultConfigurations.StatInfo = staticInfo;
            WriteXml(_lastConfigFile, _defaultConfigurations);
        }

        public void WriteDetailGridColumns(DetailGridColumnsModel infoColumn)
        {
            _defaultConfigurations.DetailGridColumns = infoColumn;
            WriteXml(_lastConfigFile, _defaultConfigurations);
        }

        /// <summary>
        /// Replaces the loaded dictionary with the given one, so later GetConfiguration and GetType
        /// calls see it too.
        /// </summary>
        public void WriteXml(string fileName, CSerializableDictionary<string, ProtocolConfiguration> objectToSerialize)
        {
            _defaultConfigurations.Dictionary = objectToSerialize;
            WriteXml(fileName, _defaultConfigurations);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and '/' is mapped to the platform separator.
        /// Any exception is traced and swallowed, so the caller gets no error from a failed save.
        /// </summary>
        public void WriteXml(string fileName, ViewerDetailGridConfiguration objectToSerialize)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(ViewerDetailGridConfiguration));
                using (var stream = File.Open(fileName.Replace('/', Path.DirectorySeparatorChar), System.IO.FileMode.Create))
                {
                    var textWriter = new StreamWriter(stream);
                    serializer.Serialize(textWriter, objectToSerialize);
                    textWriter.Close();
                }
            }
            catch (Exception ex)
            {
                CFileTools.TraceError(ex);
            }
        }

        public void Load()
        {
            Load(_defaultConfigFile);
        }

        /// <summary>
        /// ReadXml overwrites matching keys in the loaded layer and replaces the grid state; keys
        /// absent from the file stay as they were.
        /// </summary>
        public void Load(string fileName)
        {
            ReadXml(fileName, _defaultConfigurations);

            // for all existing protocol in GRid, update Visibility, Color, SecondColor
            var keys = new List<string>(Keys);
            foreach (var serieName in keys)
            {
                // We check the Default Configuration because the serie can be no specified in the default device configuration
                if (_defaultConfigurations.Dictionary.ContainsKey(serieName))
                {
                    this[serieName].Color = _defaultConfigurations.Dictionary[serieName].Color;
                    this[serieName].SecondColor = _defaultConfigurations.Dictionary[serieName].SecondColor;
                    this[serieName].Visibility = _defaultConfigurations.Dictionary[serieName].Visibility;
                    this[serieName].Magnetic = _defaultConfigurations.Dictionary[serieName].Magnetic;
                }
            }

            OnResetConfig();
        }

        /// <summary>
        /// A current-format file is read directly, and an older bare-dictionary file is first
        /// rewritten in place. A file that cannot be parsed or converted sets _fileToDelete, is
        /// deleted, and default.xml is recreated from the resource and read instead.
        /// </summary>
        private void ReadXml(string fileName, ViewerDetailGridConfiguration config)
        {
            // IsCurrentFormat runs first and may itself set _fileToDelete, in which case the
            // conversion is skipped.
            if (!IsCurrentFormat(fileName) && !_fileToDelete)
                ConvertOldToNewFormat(fileName);

            if(_fileToDelete)
               fileName = DeleteAndCreateFile(fileName);

            var serializer = new XmlSerializer(typeof(ViewerDetailGridConfiguration));
            //will FIND DUPLICATED ORDER
            Dictionary<int, bool> orderedList = new Dictionary<int, bool>();

            using (var stream = File.Open(fileName.Replace('/', Path.DirectorySeparatorChar), System.IO.FileMode.Open))
            {
                var textReader = new StreamReader(stream);
                var temporaryConfig = (ViewerDetailGridConfiguration)serializer.Deserialize(textReader);
                // Orders are made unique within this file only, e.g. orders 0, 0, 1 become 0, 1,
                // 2; entries without a Type are dropped.
                foreach (var configuration in temporaryConfig.Dictionary.Values)
                {
                    if (configuration.Type != null)
                    {
                        //prevent duplicated order
                        while (orderedList.ContainsKey(configuration.Order))
                        {
                            configuration.Order = configuration.Order + 1;
                        }
                        // Assignment by key replaces an existing entry with the same Type.Name
                        // rather than throwing.
                        config.Dictionary[configuration.Type.Name] = configuration;
                        // Each loaded entry is subscribed so that its Visibility changes raise
                        // ProtocolsVisibilityChanged.
                        configuration.PropertyChanged += configuration_PropertyChanged;

                        orderedList.Add(configuration.Order, true);
                    }
                }
                textReader.Close();
                // The grid state is replaced as a whole, not merged.
                config.GroupsList = temporaryConfig.GroupsList;
                config.SortList = temporaryConfig.SortList;
                config.SizeColumnList = temporaryConfig.SizeColumnList;
                config.StatInfo = temporaryConfig.StatInfo;
                config.DetailGridColumns = temporaryConfig.DetailGridColumns;
            }
        }

        /// <summary>
        /// Returns true for the current format and false for the older one. Any load failure, such
        /// as a missing file, malformed XML or fewer than two child nodes, also returns true but
        /// sets _fileToDelete, which callers must check.
        /// </summary>
        private bool IsCurrentFormat(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities are not fetched while loading.
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileName);
                // Index 1 skips the first child, expected to be the XML declaration. The document
                // element is then compared with the default root name XmlSerializer gives
                // ViewerDetailGridConfiguration.
                string root = doc.ChildNodes[1].Name;
                if (root == "ViewerDetailGridConfiguration")
                {
                    return true;
                }
            }
            catch
            {
                _fileToDelete = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The older format is a bare serialized dictionary. It is wrapped in a grid configuration
        /// grouped by Protocol, sorted by Start ascending, with nine columns of width 107.55, and
        /// written to fileNameDest or, when that is empty, back over fileName.
        /// </summary>
        private void ConvertOldToNewFormat(string fileName, string fileNameDest = "")
        {
            var serializer = new XmlSerializer(typeof (CSerializableDictionary<string, ProtocolConfiguration>));

            using (var stream = File.Open(fileName.Replace('/', Path.DirectorySeparatorChar), System.IO.FileMode.Open))
            {
                CSerializableDictionary<string, ProtocolConfiguration> oldConfig;
                StreamReader textReader;
                try
                {
                    textReader = new StreamReader(stream);
                    oldConfig = (CSerializableDictionary<string, ProtocolConfiguration>)serializer.Deserialize(textReader);
                    textReader.Close();
                }
                catch
                {
                    // A file in neither format gets nothing written; the flag makes the next
                    // ReadXml replace it with defaults.
                    _fileToDelete = true;
                    return;
                }
                ViewerDetailGridConfiguration newConfig = new ViewerDetailGridConfiguration{Dictionary = oldConfig};
                newConfig.GroupsList.Add("Protocol");
                newConfig.SortList.Add(new SortDescription {PropertyName = "Start", Direction = ListSortDirection.Ascending});
                for (int i = 0; i < 9; i++)
                {
                    newConfig.SizeColumnList.Add(107.55);
                }

                WriteXml(String.IsNullOrEmpty(fileNameDest) ? fileName : fileNameDest, newConfig);
            }
        }

        /// <summary>
        /// Always returns the default file path, whatever fileName was, and writes the resource
        /// there. The flag is cleared, so a later valid file is read as it is.
        /// </summary>
        private string DeleteAndCreateFile(string fileName)
        {
            // Removing the unreadable file, which may be lastConfig.xml, also means the next
            // construction falls back to default.xml.
            if (File.Exists(fileName))
                File.Delete(fileName);

            File.WriteAllText(_defaultConfigFile, Properties.Resources._defaultConfig);
            _fileToDelete = false;

            return _defaultConfigFile;
        }

        /// <summary>
        /// Runs only while the persistent RecoveryPreviousViewerConfig flag is unset. The current
        /// version folder is the parent of the config directory, and its siblings are the other
        /// installed versions. A version number is the folder-name text after the searched prefix,
        /// parsed as System.Version.
        /// </summary>
        private void RecoveryPreviousViewerConfig()
        {
            if (CPersistentContext.RecoveryPreviousViewerConfig) return;

            DirectoryInfo currentVersion = Directory.GetParent(CPersistentContext.ViewerConfigDirectory);
            string[] versionsFolder = Directory.GetDirectories(Directory.GetParent(currentVersion.ToString()).ToString());
            System.Version currentVersionMPM = new System.Version(currentVersion.Name.Substring((currentVersion.Name.ToLower().IndexOf("mpmanager ", StringComparison.Ordinal) + "mpmanager ".Length)));

            // Candidates have the prefix (case-insensitive), do not continue with 'lite', parse
            // with major 3 and are lower than the current version; unparsable names are skipped.
            // E.g. current 3.10 with siblings 3.2, 3.9 and 4.0 keeps 3.2 and 3.9 and picks 3.9.
            if (versionsFolder.Any())
            {
                // keep directory with difference of version < than the current version of MPM
                var mpManager = versionsFolder.Where(p => new DirectoryInfo(p).Name.ToLower().StartsWith("mpmanager ") && !new DirectoryInfo(p).Name.ToLower().StartsWith("mpmanager lite")).Where(p =>
                                                                                                                                                                                               {
                                                                                                                                                                                                   DirectoryInfo pPath = new DirectoryInfo(p);
                                                                                                                                                                                                   int start = pPath.Name.ToLower().IndexOf("mpmanager ", StringComparison.Ordinal) + "mpmanager ".Length;
                                                                                                                                                                                                   try
                                                                                                                                                                                                   {
                                                                                                                                                                                                       System.Version v = new System.Version(pPath.Name.Substring(start));
                                                                                                                                                                                                       return (v.Major == 3 && !p.ToLower().Equals(currentVersion.FullName.ToLower()) && v.CompareTo(currentVersionMPM) < 0);
                                                                                                                                                                                                   }
                                                                                                                                                                                                   catch
                                                                                                                                                                                                   {
                                                                                                                                                                                                       return false;
                                                                                                                                                                                                   }
                                                                                                                                                                                               });

                // Folders are ordered by version, so "...3.10" comes before "...3.9".
                var lastMpManagerFolder = mpManager.
                                    OrderByDescending(p => new System.Version(new DirectoryInfo(p).Name.Substring(new DirectoryInfo(p).Name.ToLower().IndexOf("mpmanager ", StringComparison.Ordinal) + "mpmanager ".Length))).
                                    FirstOrDefault();

                // With no candidate nothing is copied, but the flags below are still set, so the
                // search is not repeated.
                if (!String.IsNullOrEmpty(lastMpManagerFolder))
                {
                    var lastFilePreviousVersion = lastMpManagerFolder + @"\ViewerConfig\lastConfig.xml";

                    // Returns without saving the persistent context or refreshing _viewerConfig.
                    if (!File.Exists(lastFilePreviousVersion))
                    {
                        CPersistentContext.RecoveryPreviousViewerConfig = true;
                        return;
                    }

                    // An older-format file is converted straight into the current folder; a
                    // current-format one is merged with the bundled defaults.
                    var lastFileCurrentVersion = currentVersion + @"\ViewerConfig\lastConfig.xml";
                    if (!IsCurrentFormat(lastFilePreviousVersion))
                        ConvertOldToNewFormat(lastFilePreviousVersion, lastFileCurrentVersion);
                    else
                        CreateConfigWithLastConfig(lastFilePreviousVersion, lastFileCurrentVersion);
                }
            }

            CPersistentContext.RecoveryPreviousViewerConfig = true;
            CPersistentContext.RecoveryPreviousContext = true; // to update Recovery of context
            CPersistentContext.Save();

            // Recomputed so that the constructor reads the migrated lastConfig.xml if one was
            // written.
            _viewerConfig = File.Exists(_lastConfigFile) ? _lastConfigFile : _defaultConfigFile;
        }

        /// <summary>
        /// The bundled resource defines which protocols exist: a key found only in the previous
        /// file is dropped. For a shared key the user's Magnetic, Visibility, colors and Order are
        /// kept, while LevelDisplay, Type and Children come from the resource. Groups, column sizes
        /// and sort come from the previous file, and StatInfo and DetailGridColumns keep their new
        /// defaults.
        /// </summary>
        private void CreateConfigWithLastConfig(string lastFilePreviousVersion, string lastFileCurrentVersion)
        {
            using (var streamPrev = File.Open(lastFilePreviousVersion, System.IO.FileMode.Open))
            {
                ViewerDetailGridConfiguration newConfig = new ViewerDetailGridConfiguration();
                ViewerDetailGridConfiguration configCurrent, configPrev;

                XmlSerializer serializerPrev, serializerCurrent;
                StringReader textReaderCurrent;
                StreamReader textReaderPrev;

                try
                {
                    serializerPrev = new XmlSerializer(typeof(ViewerDetailGridConfiguration));
                    serializerCurrent = new XmlSerializer(typeof(ViewerDetailGridConfiguration));

                    textReaderCurrent = new StringReader(Properties.Resources._defaultConfig);
                    configCurrent = (ViewerDetailGridConfiguration)serializerCurrent.Deserialize(textReaderCurrent);
                    textReaderCurrent.Close();

                    textReaderPrev = new StreamReader(streamPrev);
                    configPrev = (ViewerDetailGridConfiguration)serializerPrev.Deserialize(textReaderPrev);
                    textReaderPrev.Close();
                }
                catch
                {
                    // A read failure sets _fileToDelete, so the constructor's ReadXml later
                    // deletes the file it was about to read and uses default.xml.
                    _fileToDelete = true;
                    CPersistentContext.RecoveryPreviousContext = true; // to update Recovery of context
                    CPersistentContext.RecoveryPreviousViewerConfig = false;
                    CPersistentContext.Save();
                    return;
                }

                foreach (var configuration in configCurrent.Dictionary)
                {
                    var keyValue = configPrev.Dictionary.FirstOrDefault(p => p.Key == configuration.Key);
                    // FirstOrDefault yields a pair with a null key when nothing matches, so an
                    // empty key means the protocol exists only in the bundled defaults.
                    if (String.IsNullOrEmpty(keyValue.Key))
                        newConfig.Dictionary.Add(configuration.Key, configuration.Value);
                    else
                    {
                        ProtocolConfiguration newPrototype = new ProtocolConfiguration
                        {
                            LevelDisplay = configuration.Value.LevelDisplay,
                            Magnetic = keyValue.Value.Magnetic,
                            Visibility = keyValue.Value.Visibility,
                            Color = keyValue.Value.Color,
                            SecondColor = keyValue.Value.SecondColor,
                            Order = keyValue.Value.Order,
                            Type = configuration.Value.Type,
                            Children = configuration.Value.Children
                        };
                        newConfig.Dictionary.Add(configuration.Key, newPrototype);
                    }
                }

                //set specific(and custom) grid
                newConfig.GroupsList = configPrev.GroupsList;
                newConfig.SizeColumnList = configPrev.SizeColumnList;
                newConfig.SortList = configPrev.SortList;

                // XmlWriter.Create overwrites any existing file at the target path.
                using (var writer = XmlWriter.Create(lastFileCurrentVersion))
                {
                    try
                    {
                        var viewerConfigSerializer = new XmlSerializer(typeof(ViewerDetailGridConfiguration));
                        viewerConfigSerializer.Serialize(writer, newConfig);
                    }
                    catch
                    {
                        _fileToDelete = true;
                        CPersistentContext.RecoveryPreviousContext = true; // to update Recovery of context
                        CPersistentContext.RecoveryPreviousViewerConfig = true;
                        CPersistentContext.Save();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only Visibility changes are forwarded; senders of another type are ignored.
        /// </summary>
        private void configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Visibility") return;

            var protocol = sender as ProtocolConfiguration;
            if (protocol == null) return;

            OnProtocolsVisibilityChanged(protocol);
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
