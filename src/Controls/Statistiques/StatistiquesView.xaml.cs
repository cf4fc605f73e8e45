/*
 * Handles view-side behavior of a statistics list: each change to the list's items refits every
 * GridView column to its content, an opened tooltip popup takes keyboard focus, and a new
 * selection is scrolled into view.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.ViewModel;

namespace SymeRex.Controls.Statistiques
{
    /// <summary>
    /// Logique d'interactions pour StatistiquesView.xaml
    /// </summary>
    public partial class StatistiquesView : UserControl
    {
        #region Constructeurs

        public StatistiquesView()
        {
            InitializeComponent();

            ((INotifyCollectionChanged)ListViewStat.Items).CollectionChanged += ListViewStatItems_CollectionChanged;
        }

        #endregion Constructeurs

        #region Méthodes

        private void ListViewStatItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var view = ListViewStat.View as GridView;
            // Test if view is a GridView
            if (view == null)
                return;
            // Width only re-measures when its value changes, so passing through 0 forces columns
            // already at NaN to fit the new rows.
            foreach (var column in view.Columns)
            {
                // Stepp 1 : Setting Width to 0 : remove the value of the hard-coded with
                column.Width = 0;
                // Step 2 : Setting Width to Double.NaN : set the column width to automatic
                column.Width = Double.NaN;
            }

        }



        /// <summary>
        /// Popups are not focusable by default, so Focusable is set before focus is moved into the
        /// popup.
        /// </summary>
        private void TooltipPopup_OnOpened(object sender, EventArgs e)
        {
            var popup = sender as System.Windows.Controls.Primitives.Popup;
            if (popup != null)
            {
                popup.Focusable = true;
                System.Windows.Input.Keyboard.Focus(popup);
                popup.Focus();
            }
        }

        private void ListViewStat_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Only the first added item is scrolled to; a change that only removes items does
            // nothing.
            if (listView != null && e.AddedItems.Count > 0)
            {
                listView.ScrollIntoView(e.AddedItems[0]);
            }
        }

        #endregion Méthodes
    }
}
