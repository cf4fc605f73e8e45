using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;
using SymeRex.ViewModel;

namespace SymeRex.Controls.TraceViews
{
    /// <summary>
    /// The viewer's main band: toolbar, cursor couples, time ruler, lanes and minimap.
    /// </summary>
    public partial class TraceContainerView : UserControl
    {
        public TraceContainerView()
        {
            InitializeComponent();
            // The viewport turns dates into positions from the band's width.
            SizeChanged += (s, e) => Messenger.Default.Send(new WindowSizeChangedMessage(e.NewSize));
            // Shift held while a cursor is dragged places it freely, without the magnet.
            PreviewMouseMove += (s, e) =>
            {
                var main = DataContext as MainViewModel;
                if (main != null && main.ViewportData != null)
                    main.ViewportData.ShiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            };
        }
    }
}
