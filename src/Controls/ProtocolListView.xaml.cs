using System.Windows.Controls;

namespace SymeRex.Controls
{
    /// <summary>
    /// Interaction logic for ProtocolListView.xaml: the lanes of a ProtocolListViewModel with their
    /// visibility, magnet and colour, the level switches and the configuration commands.
    /// </summary>
    public partial class ProtocolListView : UserControl
    {
        public ProtocolListView()
        {
            InitializeComponent();
        }
    }
}
