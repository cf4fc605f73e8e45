/*
 * A timing analysis tab with a type, a name and a collection view of its rows.
 */
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Controls;
using System;
using System.Windows.Data;

namespace SymeRex.Model
{
    public class TimingAnalysisTab
    {
        public TimingAnalysisTab(TabTypeEnum tabType, String tabName, ListCollectionView rows)
        {
            TabType = tabType;
            TabName = tabName;
            Rows = rows;
            // Registering with the default messenger makes every ErrorTypeVisibilityChange message
            // refresh the rows view, which re-applies its filter and sort.
            Messenger.Default.Register<ErrorTypeVisibilityChange>(this, ErrorTypeVisibilityChanged);
        }

        private void ErrorTypeVisibilityChanged(ErrorTypeVisibilityChange obj)
        {
            Rows.Refresh();
        }                    

        public TabTypeEnum TabType { get; set; }
        public String TabName { get; set; }
        public ListCollectionView Rows { get; set; }

        public enum TabTypeEnum
        {
           VALUE, ERROR
        }
    }
}
