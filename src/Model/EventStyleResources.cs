/*
 * Builds the formatted text and brush used to draw event labels. The three label factories create
 * a new FormattedText on each call, in Arial, left-to-right, with en-us culture. The error brush
 * is a single shared instance created lazily on first request.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SymeRex.Model
{
    internal sealed class EventStyleResources
    {
        private readonly SolidColorBrush _errorColorBrush = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Lazy defers construction until GetErrorsColorBrush first reads Instance, and the default
        /// Lazy mode makes that first initialization thread-safe.
        /// </summary>
        private static readonly Lazy<EventStyleResources> Lazy = new Lazy<EventStyleResources>(() => new EventStyleResources());
        private static EventStyleResources Instance { get { return Lazy.Value; } }
        
        public static FormattedText GetFormattedHighLevelTimeLabel(string timeLabel)
        {
            return new FormattedText(timeLabel,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial").ToString()),
                8, Brushes.White);
        }

        public static FormattedText GetFormattedLowLevelTitle(string title)
        {
            return new FormattedText(title,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial").ToString()),
                8, Brushes.White);
        }

        /// <summary>
        /// Unlike the two 8-point white variants, the high-level title is 12 point and uses the
        /// brush the caller passes in.
        /// </summary>
        public static FormattedText GetFormattedHighLevelTitle(string title, Brush textBrush)
        {
            return new FormattedText(title,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial").ToString()),
                12, textBrush);
        }

        public static SolidColorBrush GetErrorsColorBrush()
        {
            return Instance._errorColorBrush;
        }
    }
}
