using System.Windows.Controls;

namespace SymeRex.Controls
{
    /// <summary>
    /// Shows the detail trees of a DetailViewModel, one tree per row.
    /// </summary>
    public partial class DetailView : UserControl
    {
        public DetailView()
        {
            InitializeComponent();
        }
    }
}
