using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.ViewModel;

namespace SymeRex.Controls
{
    /// <summary>
    /// Shows the rows of MainViewModel.GridData. Each column's header names the DetailColumn
    /// whose visibility, width and order it takes and keeps.
    /// </summary>
    public partial class DetailGrid : UserControl
    {
        public DetailGrid()
        {
            InitializeComponent();
            DetailGridColumns = new DetailGridColumnsViewModel();
            ColumnsView.DataContext = DetailGridColumns;
            Messenger.Default.Register<GridResetMessage>(this, OnGridReset);
        }

        public DetailGridColumnsViewModel DetailGridColumns { get; private set; }

        /// <summary>
        /// The column chooser shows these columns, and a column shown or hidden there is applied
        /// at once.
        /// </summary>
        public void UpdateDetailGridColumns(DetailGridColumnsViewModel columns)
        {
            DetailGridColumns.Model.VisibilityChanged -= Columns_VisibilityChanged;
            DetailGridColumns = columns;
            ColumnsView.DataContext = columns;
            columns.Model.VisibilityChanged += Columns_VisibilityChanged;
            ApplyColumns();
        }

        private void Columns_VisibilityChanged(object sender, System.EventArgs e)
        {
            ApplyColumns();
        }

        /// <summary>
        /// A new grid starts with the current column settings, which the configuration may have
        /// reset meanwhile.
        /// </summary>
        private void OnGridReset(GridResetMessage message)
        {
            ApplyColumns();
        }

        /// <summary>
        /// Columns take their DetailColumn's visibility, width and order; a width the user changes
        /// goes back into the DetailColumn, so the saved configuration keeps it.
        /// </summary>
        private void ApplyColumns()
        {
            var widthDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
            var index = 0;
            foreach (var column in DetailDataGrid.Columns.OrderBy(c => GetDetailColumn(c).Order).ToList())
            {
                var info = GetDetailColumn(column);
                column.Visibility = info.Visibility ? Visibility.Visible : Visibility.Collapsed;
                column.Width = new DataGridLength(info.Size);
                column.DisplayIndex = index++;
                widthDescriptor.RemoveValueChanged(column, Column_WidthChanged);
                widthDescriptor.AddValueChanged(column, Column_WidthChanged);
            }
        }

        private Model.DetailColumn GetDetailColumn(DataGridColumn column)
        {
            return DetailGridColumns.GetDetailColumn(((DetailHeader)column.Header).Title);
        }

        private void Column_WidthChanged(object sender, System.EventArgs e)
        {
            var column = (DataGridColumn)sender;
            if (column.Width.IsAbsolute)
                GetDetailColumn(column).Size = column.Width.Value;
        }

        private void DetailDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            foreach (var column in DetailDataGrid.Columns)
                GetDetailColumn(column).Order = column.DisplayIndex;
        }

        /// <summary>
        /// A double click opens the selected row's details in a floating window.
        /// </summary>
        private void DetailDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var grid = DetailDataGrid.DataContext as DetailGridViewModel;
            if (grid != null)
                grid.ShowDetailView();
        }
    }
}
