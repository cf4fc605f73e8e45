/*
 * Defines a grid-centering notification that carries one DetailGridRow, and a view model that
 * exposes a list of event detail rows supplied at construction.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using SymeRex.Messages;
using SymeRex.Utils;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.ViewModel
{
    /// <summary>
    /// The notification text is always empty, so the row passed in, exposed as the message's
    /// Content, is the only payload.
    /// </summary>
    class CenterGridOn : NotificationMessage<DetailGridRow>
    {
        public CenterGridOn(DetailGridRow selectedItem) : base(selectedItem, "")
        {
        }
    }

    public class DetailViewModel : ViewModelBase
    {

        public DetailViewModel(List<EventDetailRowViewModel> highLevelEvents)
        {
           
            HighLevelEvents = highLevelEvents;
        }

        public List<EventDetailRowViewModel> HighLevelEvents { get; set; }
    }
}
