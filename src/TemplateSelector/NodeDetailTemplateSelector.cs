using SymeRex.Model;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.TemplateSelector
{
    /// <summary>
    /// Selecteur de template pour l'affichage dee dans un objet de type <see cref="EventDetailNode"/>
    /// </summary>
    public class NodeDetailTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Template applique pour les donnees de type tableau d'octets
        /// </summary>
        public DataTemplate BytesTemplate { get; set; }

        /// <summary>
        /// Template applique pour toute les propeietes non traitees particulierement
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }
        #region implementation

        /// <summary>
        /// Methode redefinie de <see cref="DataTemplateSelector"/>
        /// </summary>
        /// <param name="item"><see cref="EventDetailNode"/></param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item passes this cast, but any other non-EventDetailNode object throws
            // InvalidCastException.
            var node = (EventDetailNode)item;
            if (node != null)
            {
                // Every node, and a null item, gets DefaultTemplate; this method never returns
                // BytesTemplate.
                return DefaultTemplate;
            }
            return DefaultTemplate;
        }

        #endregion
    }
}
