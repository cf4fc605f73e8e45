// Stand-in for MPModel.Messages.CloseModalDialogMessage of the host's MPModel library: closes the
// dialog shown by ModalDialogTools.ShowModal.
namespace MPModel.Messages
{
    public class CloseModalDialogMessage
    {
    }
}
