// Stand-in for MPModel.Enums.EModalMessageBoxButton of the host's MPModel library: the buttons of
// MessageBoxTools.ShowModal.
namespace MPModel.Enums
{
    public enum EModalMessageBoxButton
    {
        Ok
    }
}
