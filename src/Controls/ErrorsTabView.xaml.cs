/*
 * Code-behind for a user control that only builds its XAML-defined content and adds no logic.
 */
using System.Windows.Controls;

namespace SymeRex.Controls
{
    /// <summary>
    /// Interaction logic for ErrorsTabView.xaml
    /// </summary>
    public partial class ErrorsTabView : UserControl
    {
        #region Constructeurs

        public ErrorsTabView()
        {
            InitializeComponent();
        }

        #endregion Constructeurs
    }
}
