/*
 * Draws one lane's events into the control's own visual in OnRender, placing dates through
 * ViewportData and values through ValueComputationHelper. The lane is the DataContext, a
 * TraceViewModel; its PropertyChanged is followed so every change triggers a redraw on the UI
 * thread, and the subscription moves with each DataContext change. The three value cursors of the
 * lane get their TimelineHeight from this control's height on each resize, DataContext change or
 * cursor replacement.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LodAlg.LodEnum;
using LodAlg.LodObj;
using SymeRex.Model;
using SymeRex.ViewModel;
using SymeRex.ViewModel.Cursor;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.Controls.TraceViews
{
    /// <summary>
    /// Draws the events of one lane (TraceViewModel.EventList) at their dates: in the visible range
    /// on a zoomable lane, over the whole trace on a minimap lane. High-level events are boxes with
    /// their title; low-level values are a line between the lane's lowest and highest value, and
    /// icons or points are marks.
    /// </summary>
    public partial class TraceView : UserControl
    {
        /// <summary>
        /// Frozen pens are unmodifiable and can be shared by every lane and thread.
        /// </summary>
        private static readonly Pen ErrorPen = CreatePen(Brushes.Red, 1.5);
        private static readonly Pen SelectedPen = CreatePen(Brushes.Black, 2);

        /// <summary>
        /// The lane whose PropertyChanged is followed, kept so the handler can be removed when the
        /// DataContext changes.
        /// </summary>
        private TraceViewModel _trace;

        public TraceView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // The band's new width reaches the viewport after this layout pass: the lane is drawn
            // again then (a minimap lane gets no other call on a resize).
            SizeChanged += (s, e) => { SetCursorsHeight(); Dispatcher.BeginInvoke(new Action(InvalidateVisual)); };
        }

        private static Pen CreatePen(Brush brush, double thickness)
        {
            var pen = new Pen(brush, thickness);
            pen.Freeze();
            return pen;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old lane is left first; its event would otherwise keep this view referenced and
            // redrawing.
            if (_trace != null)
                _trace.PropertyChanged -= OnTracePropertyChanged;
            _trace = DataContext as TraceViewModel;
            if (_trace != null)
                _trace.PropertyChanged += OnTracePropertyChanged;
            SetCursorsHeight();
            InvalidateVisual();
        }

        /// <summary>
        /// The lane raises its changes from its worker thread: the drawing is redone on the UI
        /// thread.
        /// </summary>
        private void OnTracePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A property such as ValueCursorData may hold a new cursor, which needs the height
                // again.
                if (e.PropertyName != null && e.PropertyName.EndsWith("CursorData"))
                    SetCursorsHeight();
                InvalidateVisual();
            }));
        }

        /// <summary>
        /// The value cursors place themselves from the lane's height.
        /// </summary>
        private void SetCursorsHeight()
        {
            if (_trace == null)
                return;
            foreach (var cursor in new[] { _trace.ValueCursorData, _trace.MinValueCursorData, _trace.MaxValueCursorData })
            {
                if (cursor != null)
                    cursor.TimelineHeight = ActualHeight;
            }
        }

        private double ToX(double date)
        {
            return _trace.Zoomable ? ViewportData.ToViewportRelativePosition(date) : ViewportData.ToAbsolutePosition(date);
        }

        private double ToY(double value, double height)
        {
            // A flat lane (Max equal to Min, or NaN, which the negated comparison also catches)
            // draws at mid-height.
            if (!(_trace.Max > _trace.Min))
                return height / 2;
            // WPF's y grows downward, so the height from the bottom is subtracted: if ToHeight
            // gives 10 for a 40-pixel lane, y is 30.
            return height - ValueComputationHelper.ToHeight(value, _trace.Max, _trace.Min, height);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var trace = _trace;
            var configuration = trace != null ? trace.Configuration : null;
            var events = trace != null ? trace.EventList : null;
            // No configuration or no events leaves the lane blank.
            if (configuration == null || events == null || events.Count == 0)
                return;

            var width = ActualWidth;
            var height = ActualHeight;
            var brush = configuration.PointBrush ?? new SolidColorBrush(trace.Color);
            var pen = new Pen(brush, 1);
            pen.Freeze();

            if (configuration.IsHighLevel)
            {
                DrawHighLevel(dc, trace, events, width, height, brush);
                return;
            }

            var marks = configuration.IsIcon || configuration.IsPoint;
            var line = new StreamGeometry();
            using (var context = line.Open())
            {
                var started = false;
                foreach (var element in events)
                {
                    var x1 = ToX(element.Date);
                    // An end date placed before the start is drawn with zero width rather than
                    // backwards.
                    var x2 = Math.Max(ToX(element.EndDate), x1);
                    var y = ToY(element.MaxValue, height);
                    if (element.Type == ELodElementType._group || marks)
                    {
                        // A group spans the values it merges; a mark stands at its date.
                        var yMin = ToY(element.MinValue, height);
                        var top = Math.Min(y, yMin);
                        var bottom = Math.Max(y, yMin);
                        // A mark that is not a group is drawn 6 pixels taller, 3 each side, so a
                        // single value stays visible.
                        if (marks && element.Type != ELodElementType._group)
                        {
                            top -= 3;
                            bottom += 3;
                        }
                        // The rectangle is at least 2 pixels wide and 1 high, starting one pixel
                        // left of the date; errors are red.
                        dc.DrawRectangle(element.IsError ? Brushes.Red : brush, null, new Rect(x1 - 1, top, Math.Max(x2 - x1, 2), Math.Max(bottom - top, 1)));
                    }
                    // Marks draw no connecting line.
                    if (marks)
                        continue;

                    // Each value holds from its date to its end; the next one joins it.
                    var start = new Point(x1, y);
                    // The figure is opened once, unfilled and open; each later value joins the end
                    // of the previous one, giving steps: 5 from 0 to 10 then 8 from 10 to 20 draws
                    // a level at y(5), a join to y(8) at x 10, then a level to x 20.
                    if (started)
                        context.LineTo(start, true, false);
                    else
                        context.BeginFigure(start, false, false);
                    started = true;
                    context.LineTo(new Point(x2, y), true, false);
                }
            }
            // Freezing the finished geometry lets WPF render it without tracking changes.
            line.Freeze();
            dc.DrawGeometry(null, pen, line);
        }

        private void DrawHighLevel(DrawingContext dc, TraceViewModel trace, System.Collections.Generic.List<CLodElement> events, double width, double height, Brush brush)
        {
            var selected = trace.SelectedEvent;
            var configuration = trace.Configuration;
            var textBrush = configuration.PrimaryTextBrush ?? Brushes.Black;
            var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var top = 2.0;
            var boxHeight = Math.Max(height - 4, 1);

            foreach (var element in events)
            {
                var x1 = ToX(element.Date);
                // Each box is at least 1 pixel wide; boxes wholly outside the band are skipped.
                var x2 = Math.Max(ToX(element.EndDate), x1 + 1);
                if (x2 < 0 || x1 > width)
                    continue;

                // Selection is matched by equal start and end dates, so any element with the same
                // span is outlined.
                var isSelected = selected != null && selected.Date == element.Date && selected.EndDate == element.EndDate;
                var box = new Rect(x1, top, x2 - x1, boxHeight);
                var fill = element.Type == ELodElementType._group ? (configuration.SecondaryBrush ?? brush) : brush;
                // The selection outline takes precedence over the error outline.
                dc.DrawRectangle(fill, isSelected ? SelectedPen : element.IsError ? ErrorPen : null, box);

                // Titles are drawn only in boxes at least 12 pixels wide.
                if (element.Str == null || box.Width < 12)
                    continue;
                var text = new FormattedText(element.Str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, textBrush, pixelsPerDip);
                // The title is clipped to its box; the Pop below must match this push.
                dc.PushClip(new RectangleGeometry(box));
                // The text is centred vertically but never starts above the box top.
                dc.DrawText(text, new Point(x1 + 2, top + Math.Max((boxHeight - text.Height) / 2, 0)));
                dc.Pop();
            }
        }
    }
}
