#region Using directives

using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using MPModel.Interfaces.Plugins;
using MPModel.Resources;
using MPModel.Tools;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace SymeRex.Business
{
    /// <summary>
    /// Contain the settings concerning Files management
    /// </summary>
    public class CFileViewerSettings : IFileSettings
    {
		#region Constants

		/// <summary>
		/// File type name.
		/// </summary>
		private const string FILE_TYPE_NAME = "Trace";

		/// <summary>
		/// Extension des fichiers de type superimposed.
		/// </summary>
		public const string FileExtSuperimposed = "mplog2";
		
		#endregion

		#region Attributes
		#endregion

		#region Private members
		#endregion

		#region Internal members

		private CViewerModel m_model;

		#endregion

		#region Accessors

		/// <summary>
		/// Accesseur à la clé du fichier.
		/// </summary>
		public string FileTypeName
		{
			// The key is fixed, whatever the model holds.
			get
			{
				return FILE_TYPE_NAME;
			}
		}

		/// <summary>
		/// Indique si le fichier courant est sauvegarde
		/// </summary>
		public bool CurrentFileSaved
		{
			get
			{
				// Always reports saved, so no unsaved state is ever signalled.
				return true;
			}

		}

		/// <summary>
		/// Nom du fichier courant
		/// </summary>
		public string Filename
		{
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// Accesseur au chemin d'ouverture des fichier
		/// </summary>
		public string InitialDirectory
		{
			get 
			{
                // Rebuilt on every read, so the folder follows any change to the project
                // directory.
                return Path.Combine(CPersistentContext.ProjectDirectory, "Spy");
			}
		}

        /// <summary>
        /// Accesseur à la liste des fichiers récents.
        /// </summary>
        public HistoricalList<string> RecentFiles
        {
            get
            {
                // Needs a non-null model, unlike IsFilenameDefined.
                return m_model.RecentConfigFiles;   //it is "config files" not "log files" !!!!!
            }
        }

        /// <summary>
        /// Accesseur aux couple clé/nom des extentions pouvant être chargés
        /// </summary>
		public Dictionary<string, string> FileExtensionLoad
		{
			get
			{
				// Returns the shared static dictionary, so a caller that edits it changes the load
				// list for every instance.
				return Extension;
			}
		}

        /// <summary>
        /// Accesseur aux couple clé/nom des extentions pouvant être enregistrés
        /// </summary>
        public Dictionary<string, string> FileExtensionSave
        {
            get
            {
                // Only one save format is offered, matching the current mode: mplog for a single
                // trace, mplog2 when overlaid. The mpspy, mp007 and MP7 formats can be loaded but
                // never saved.
                if (!m_model.IsSuperimposed)
                    return ExtensionSingle;
                return ExtensionSuperimposed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current filename is defined or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the current filename is defined; otherwise, <c>false</c>.
        /// </value>
        public bool IsFilenameDefined
        {
            get
            {
                // False when there is no model or the path is null or empty.
                return m_model != null && !string.IsNullOrEmpty(m_model.MplogPath);
            }
        }

		#endregion
		#region Constructors

        public CFileViewerSettings(CViewerModel model)
		{
            m_model = model;
		}


		#endregion

		#region Private methods
		#endregion

		#region Internal methods
		#endregion

		#region Public methods

		#endregion

		#region Events
		#endregion

        /// <summary>
        /// Keys are extensions without the leading dot, values are display names. The default
        /// comparer is case-sensitive, so "MP7" does not match "mp7".
        /// </summary>
        private static readonly Dictionary<string, string> Extension =
           new Dictionary<string, string> { 
                { "mplog", "Trace" }, 
                { "mplog2", "Superimposed Traces" }, 
                { "mpspy",  "Trace" }, 
                { "mp007", "Trace mp007" },
                { "MP7", "Trace SD" },
			};

        private static readonly Dictionary<string, string> ExtensionSingle =
           new Dictionary<string, string> {
                { "mplog", "Trace" } };

        private static readonly Dictionary<string, string> ExtensionSuperimposed =
           new Dictionary<string, string> { 
                { "mplog2", "Superimposed Traces" } };

        private static readonly Dictionary<string, string> ExtensionNew =
           new Dictionary<string, string> { 
                { "mpspy",  "Trace" } };

    }
}
