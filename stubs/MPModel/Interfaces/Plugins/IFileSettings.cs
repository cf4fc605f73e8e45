// Stand-in for MPModel.Interfaces.Plugins.IFileSettings of the host's MPModel library: what a
// plug-in tells the host about its files.
using System.Collections.Generic;
using MPModel.Tools;

namespace MPModel.Interfaces.Plugins
{
    public interface IFileSettings
    {
        string FileTypeName { get; }

        bool CurrentFileSaved { get; }

        string Filename { get; }

        string InitialDirectory { get; }

        HistoricalList<string> RecentFiles { get; }

        /// <summary>Extension (without dot) to display name, for opening.</summary>
        Dictionary<string, string> FileExtensionLoad { get; }

        /// <summary>Extension (without dot) to display name, for saving.</summary>
        Dictionary<string, string> FileExtensionSave { get; }

        bool IsFilenameDefined { get; }
    }
}
