/*
 * Code-behind for a user control in the statistics area; it adds no logic and only loads its XAML
 * layout.
 */
using System.Windows.Controls;

namespace SymeRex.Controls.Statistiques
{
    /// <summary>
    /// Interaction logic for StaticInformationView.xaml
    /// </summary>
    public partial class StaticInformationView : UserControl
    {
        #region Constructors

        public StaticInformationView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
