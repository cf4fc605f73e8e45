/*
 * Chooses the group header template: ProtocolTemplate when the group is keyed by a
 * TimelineEventType, otherwise DoubleTemplate, with no item-count check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SymeRex.Model;

namespace SymeRex.TemplateSelector
{
    class HeaderTemplateSelector : DataTemplateSelector
    {
        #region Properties

        public DataTemplate DoubleTemplate { get; set; }
        public DataTemplate ProtocolTemplate { get; set; }

        #endregion

        #region Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-group item makes the cast throw InvalidCastException.
            CollectionViewGroup collectionViewGroup = (CollectionViewGroup)item;
            if (collectionViewGroup.Name is TimelineEventType)
            {
                return ProtocolTemplate;
            }
            return DoubleTemplate;
        }

        #endregion
    }
}
