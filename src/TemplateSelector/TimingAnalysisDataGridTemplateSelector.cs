/*
 * Chooses a grid template for a timing analysis tab: ERROR tabs get ErrorTemplate, all other tab
 * types get ValueTemplate.
 */
using SymeRex.Model;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.TemplateSelector
{
    public class TimingAnalysisDataGridTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item throws at the TabType read, and any other type fails the cast.
            var tab = (TimingAnalysisTab)item;
            if (tab.TabType != TimingAnalysisTab.TabTypeEnum.ERROR)
            {
                return ValueTemplate;
            }
            return ErrorTemplate;
        }

        public DataTemplate ValueTemplate { get; set; }

        public DataTemplate ErrorTemplate { get; set; }
    }
}
