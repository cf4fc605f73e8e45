/*
 * Holds formatted text and its drawing position; disposing clears the text reference once, and
 * later calls do nothing.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SymeRex.Controls
{
    public class TextData: IDisposable
    {
        private bool _alreadyDisposed;

        public FormattedText Text { get; set; }

        public Point Position { get; set; }

        public void Dispose()
        {
            if (_alreadyDisposed)
                return;

            _alreadyDisposed = true;
            Text = null;
        }
    }
}
