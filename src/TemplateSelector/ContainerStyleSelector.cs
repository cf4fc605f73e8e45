/*
 * Picks the container style for a grouped grid. Groups with fewer than two items get a new empty
 * Style on every call, groups keyed by a TimelineEventType get ProtocolStyle, and all other groups
 * get DateStyle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SymeRex.Model;

namespace SymeRex.TemplateSelector
{
    class ContainerStyleSelector : StyleSelector
    {
        #region Properties

        public Style DateStyle { get; set; }
        public Style PlainStyle
        {
            get
            {
                return new Style();
            }
        }
        public Style ProtocolStyle { get; set; }

        #endregion

        #region Methods

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The item must be a CollectionViewGroup; anything else makes the cast throw
            // InvalidCastException.
            CollectionViewGroup collectionViewGroup = (CollectionViewGroup)item;
            if (collectionViewGroup.ItemCount < 2)
            {
                return PlainStyle;
            }
            if (collectionViewGroup.Name is TimelineEventType)
            {
                return ProtocolStyle;
            }
            return DateStyle;
        }
        #endregion
    }
}
