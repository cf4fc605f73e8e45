/*
 * User control code-behind with no state or logic; the constructor only loads the layout defined
 * in XAML.
 */
using System.Windows.Controls;

namespace SymeRex.Controls
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        #region Constructors

        public DeviceView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
