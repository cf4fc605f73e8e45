/*
 * Keeps one column header's group and sort toggle buttons in step with a DetailGridViewModel, and
 * sends the user's toggles back to it. GetGroupDescriptor turns the header's Type into a property
 * name, which is looked up in the view model's Groups and in the PropertyName of its Sorts. When
 * the DataContext changes to a view model, the header subscribes to GroupSortChanged and runs a
 * full sync. Each later notification runs SortingChanged and then GroupChanged. Clicks call
 * AddGroupDescriptor, RemoveGroupDescriptor or SortGroupDescriptor. Setting IsChecked in code
 * raises no Click, so syncing does not re-enter the click handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SymeRex.ViewModel;

namespace SymeRex.Controls
{
    /// <summary>
    /// Logique d'interactions pour DetailHeader.xaml
    /// </summary>
    public partial class DetailHeader : UserControl, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// These are registered without metadata, so until they are set, Title, TitleSort and
        /// Filter are null, ShouldGroup is false and Type holds the enum's default value.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DetailHeader));
        public static readonly DependencyProperty TitleSortProperty = DependencyProperty.Register("TitleSort", typeof(string), typeof(DetailHeader));
        public static readonly DependencyProperty ShouldGroupProperty = DependencyProperty.Register("ShouldGroup", typeof(bool), typeof(DetailHeader));
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(DetailHeaderType), typeof(DetailHeader));
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(DetailHeader));

        /// <summary>
        /// The view model currently subscribed to; it is null when DataContext is not a
        /// DetailGridViewModel, and then both click handlers do nothing.
        /// </summary>
        private DetailGridViewModel _vm;

        #endregion Variables

        #region Constructors

        public DetailHeader()
        {
            InitializeComponent();
            // The view model only arrives later through DataContext, so all wiring to it happens
            // in this handler.
            DataContextChanged += DetailHeader_DataContextChanged;
        }

        private void DetailHeader_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous view model first, so a header whose DataContext is replaced
            // stops reacting to the old model's events.
            if (_vm != null)
                _vm.GroupSortChanged -= OnGroupSortChanged;
            _vm = DataContext as DetailGridViewModel;
            if (_vm != null)
            {
                _vm.GroupSortChanged += OnGroupSortChanged;
                // The tooltips take Title as it is at this moment; a later change of Title does
                // not update them.
                toogleButton.ToolTip = string.Format("Group by {0}", Title);
                toggleSortButton.ToolTip = string.Format("Sort by {0}", Title);
                GroupSortChanged();
            }
        }

        /// <summary>
        /// Each notification resyncs the sort first, then the grouping; either step only writes to
        /// a button whose state disagrees with the view model.
        /// </summary>
        private void OnGroupSortChanged(object o, EventArgs e)
        {
            SortingChanged();
            GroupChanged();
        }

        private void GroupChanged()
        {
            // Together the two tests amount to IsGrouping = Groups.Contains(descriptor), but the
            // button is only written when it differs.
            if (IsGrouping && !_vm.Groups.Contains(GetGroupDescriptor()))
            {
                IsGrouping = false;
            }

            if (!IsGrouping && _vm.Groups.Contains(GetGroupDescriptor()))
            {
                IsGrouping = true;
            }
        }

        private void SortingChanged()
        {
            // Matching here uses exact, case-sensitive equality, while GroupSortChanged ignores
            // case.
            if (_vm.Sorts.Any(x => x.PropertyName == GetGroupDescriptor()))
            {
                var d = _vm.Sorts.FirstOrDefault(x => x.PropertyName == GetGroupDescriptor());
                // Ascending maps to a checked button and Descending to the indeterminate (null)
                // state; each branch skips the write if the button already shows that state.
                if (d.Direction == System.ComponentModel.ListSortDirection.Ascending && (toggleSortButton.IsChecked == false || toggleSortButton.IsChecked == null)) 
                {
                    IsSorting = true;
                }

                if (_vm.Sorts.FirstOrDefault(x => x.PropertyName == GetGroupDescriptor()).Direction == System.ComponentModel.ListSortDirection.Descending && toggleSortButton.IsChecked != null)
                {
                    IsSorting = null;
                }
            }
            else
            {
                // When this column has no entry in Sorts, the button maps to unchecked.
                if (toggleSortButton.IsChecked != false)
                {
                    IsSorting = false;
                }
            }

            // With no sort at all, the Start header shows as checked with the ascending
            // background; IsChecked is set directly, so the view model is not told.
            if (_vm.Sorts.Count == 0 && Type == DetailHeaderType.Start)
            {
                toggleSortButton.IsChecked = true;
                CanvasToggleSortButton.Background = CanvasToggleSortAscButton.Background;
            }
        }

        private void GroupSortChanged()
        {
            // Full sync used when a view model is attached: the grouping state is set
            // unconditionally from Groups.
            if (_vm.Groups.Count > 0 && _vm.Groups.Contains(GetGroupDescriptor()))
            {
                IsGrouping = true;
            }
            else
            {
                IsGrouping = false;
            }
           

            // When Sorts is empty, the sort button keeps its current state.
            if (_vm.Sorts.Count > 0)
            {
                var sortFound = false;
                // Every entry is scanned without stopping, so if two entries match the column, the
                // later one's direction wins. Example: Sorts [Start Ascending, Title Descending]
                // on a Title header sets IsSorting to null.
                foreach (var item in _vm.Sorts)
                {
                    if (string.Compare(item.PropertyName, GetGroupDescriptor(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        switch (item.Direction)
                        {
                            case System.ComponentModel.ListSortDirection.Ascending:
                                IsSorting = true;
                                break;
                            case System.ComponentModel.ListSortDirection.Descending:
                                IsSorting = null;
                                break;
                        }
                        sortFound = true;
                    }

                }

                if (!sortFound)
                {
                    IsSorting = false;
                }
            }
        }

        #endregion Constructors

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShouldGroup
        {
            get { return (bool)GetValue(ShouldGroupProperty); }
            set { SetValue(ShouldGroupProperty, value); }
        }

        public DetailHeaderType Type
        {
            get { return (DetailHeaderType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// Reads and writes the group toggle directly; an indeterminate button reads as false.
        /// </summary>
        public bool IsGrouping
        {
            get { return toogleButton.IsChecked.HasValue && toogleButton.IsChecked.Value; }
            set
            {
                toogleButton.IsChecked = value;
            }
        }

        /// <summary>
        /// The getter only returns true or false and folds the indeterminate state into false. The
        /// setter accepts null and also copies a canvas background: null uses the None canvas, true
        /// the Asc canvas and false the Desc canvas.
        /// </summary>
        public bool? IsSorting
        {
            get { return toggleSortButton.IsChecked.HasValue && toggleSortButton.IsChecked.Value; }
            set
            {
                toggleSortButton.IsChecked = value;
                if (value == null)
                {
                    CanvasToggleSortButton.Background = CanvasToggleSortNoneButton.Background;
                }
                else
                {
                    if (value.Value)
                    {
                        CanvasToggleSortButton.Background = CanvasToggleSortAscButton.Background;
                    }
                    else if (!value.Value)
                    {
                        CanvasToggleSortButton.Background = CanvasToggleSortDescButton.Background;
                    }
                }
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Do not need to dispose since no resource used")]
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked already holds the new state when Click runs, so a checked button adds this
            // column's descriptor, and an unchecked or indeterminate one removes it.
            if (_vm != null)
            {
                if (toogleButton.IsChecked != null && toogleButton.IsChecked.Value)
                {
                    _vm.AddGroupDescriptor(GetGroupDescriptor());
                }
                else
                {
                    _vm.RemoveGroupDescriptor(GetGroupDescriptor());
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Do not need to dispose since no resource used")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Useless to refactor the method")]
        private void ToggleSortButton_Click(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                // Sets the matching background, then maps the new button state to
                // SortGroupDescriptor's third argument: indeterminate passes false, checked passes
                // true and unchecked passes null.
                if (toggleSortButton.IsChecked == null)
                {
                    CanvasToggleSortButton.Background = CanvasToggleSortNoneButton.Background;
                    _vm.SortGroupDescriptor(GetGroupDescriptor(), false);
                }
                else if (toggleSortButton.IsChecked.Value)
                {
                    CanvasToggleSortButton.Background = CanvasToggleSortAscButton.Background;
                    _vm.SortGroupDescriptor(GetGroupDescriptor(), true);
                }
                else
                {
                    CanvasToggleSortButton.Background = CanvasToggleSortDescButton.Background;
                    _vm.SortGroupDescriptor(GetGroupDescriptor(), null);
                }
            }
        }

        /// <summary>
        /// Turns Type into the property name used in Groups and Sorts. Most names equal the enum
        /// member, but BytesCount maps to FormattedBytesCount and TR0/TR1 map to Tr0/Tr1; any other
        /// value yields null.
        /// </summary>
        private string GetGroupDescriptor()
        {
            switch (Type)
            {
                case DetailHeaderType.Start:
                    return "Start";
                case DetailHeaderType.Title:
                    return "Title";
                case DetailHeaderType.Sender:
                    return "Sender";
                case DetailHeaderType.Protocol:
                    return "Protocol";
                case DetailHeaderType.BytesCount:
                    return "FormattedBytesCount";
                case DetailHeaderType.End:
                    return "End";
                case DetailHeaderType.Error:
                    return "Error";
                case DetailHeaderType.Duration:
                    return "Duration";
                case DetailHeaderType.RawBytes:
                    return "RawBytes";
                case DetailHeaderType.Fdt:
                    return "Fdt";
                case DetailHeaderType.BitRate:
                    return "BitRate";
                case DetailHeaderType.Egt:
                    return "Egt";
                case DetailHeaderType.Eof:
                    return "Eof";
                case DetailHeaderType.TR0:
                    return "Tr0";
                case DetailHeaderType.TR1:
                    return "Tr1";
                case DetailHeaderType.SofHigh:
                    return "SofHigh";
                case DetailHeaderType.SofLow:
                    return "SofLow";
                case DetailHeaderType.TFSOFF:
                    return "TFSOFF";
                default:
                    return null;
            }
        }

        #endregion Methods
    }
}
