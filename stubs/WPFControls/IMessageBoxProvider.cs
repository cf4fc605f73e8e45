// Stand-in for WPFControls.IMessageBoxProvider of the outside WPFControls library: how a view
// model shows an error message without knowing the UI.
namespace WPFControls
{
    public interface IMessageBoxProvider
    {
        void ShowErrorMessageBox(string message);
    }
}
