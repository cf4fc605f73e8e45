#region Using Directives

using System;
using System.Windows.Input;

#endregion

namespace SymeRex.ViewModel.TraceViewModels
{
    /// <summary>
    /// Class for combine key and modifier event.
    /// </summary>
    public class InputKeys : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets Modifier.
        /// </summary>
        public ModifierKeys Modifier { get; set; }

        /// <summary>
        /// Gets or sets Key.
        /// </summary>
        public Key Key { get; set; }

        #endregion
    }
}
