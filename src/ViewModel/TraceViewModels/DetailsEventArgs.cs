using System;
using LodAlg.LodObj;

namespace SymeRex.ViewModel.TraceViewModels
{
    /// <summary>
    /// Event data for a request to show the details of a timeline element.
    /// </summary>
    public class DetailsEventArgs : EventArgs
    {
        public CLodElement RequestedElement { get; set; }
    }
}
