/*
 * Carries everything persisted for the detail grid as one XML-serialized object: per-protocol
 * settings keyed by type name, grouping, sort order, column widths, static information and column
 * setup. The constructor creates every collection, so the older-format conversion can add groups,
 * sorts and widths to a new instance directly.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MPModel.Tools;
using SymeRex.Model.Statistiques;

namespace SymeRex.Model
{
    public class ViewerDetailGridConfiguration
    {
        public ViewerDetailGridConfiguration()
        {
            Dictionary = new CSerializableDictionary<string, ProtocolConfiguration>();
            GroupsList = new List<string>();
            SortList = new List<SortDescription>();
            SizeColumnList = new List<double>();
            StatInfo = new StaticInformationModel();
            DetailGridColumns = new DetailGridColumnsModel();
        }

        public CSerializableDictionary<string, ProtocolConfiguration> Dictionary { get; set; }
        public List<string> GroupsList { get; set; }
        public List<SortDescription> SortList { get; set; }
        public List<double> SizeColumnList { get; set; }
        public StaticInformationModel StatInfo { get; set; }
        public DetailGridColumnsModel DetailGridColumns { get; set; }
    }
}
