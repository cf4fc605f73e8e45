/*
 * Code-behind for a user control that holds no state or logic of its own and only loads its
 * XAML-defined layout.
 */
using System.Windows.Controls;

namespace SymeRex.Controls
{
    /// <summary>
    /// Interaction logic for DetailGridColumnsView.xaml
    /// </summary>
    public partial class DetailGridColumnsView : UserControl
    {

        #region Constructors


        public DetailGridColumnsView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
