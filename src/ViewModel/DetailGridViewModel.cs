using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using LodAlg.LodObj;
using Microsoft.Office.Interop.Excel;
using MPModel.Enums;
using MPModel.Resources;
using MPModel.Tools.Wpf;
using SymeRex.Controls;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Resources;
using SymeRex.Utils;
using SymeRex.ViewerEventArgs;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.ViewModel
{
    /// <summary>
    /// Rows of the event detail grid, one per decoded high-level event, with their grouping,
    /// sorting, selection, detail trees and export.
    /// </summary>
    public class DetailGridViewModel : ViewModelBase
    {
        #region Fields
        private const string SelectionChangedFromTimeline = "TimelineSelectionChanged";

        private readonly HighLevelEventStore _highLevelEventStore;
        private readonly ViewerConfiguration _configuration;
        private readonly EventDetailsFileManager _fileManager;
        private readonly ICollectionView _detailRowsView;
        private EventDetailRowViewModel _selectedDetailRow;
        private DetailViewModel _detailData;
        private TraceContainerViewModel _traceContainer;
        #endregion

        #region .ctor
        /// <summary>
        /// Null groups or sorts start the grid ungrouped or unsorted. Every event the store adds
        /// goes to the file manager, which builds its row and hands it back through EnqueueRows.
        /// </summary>
        public DetailGridViewModel(HighLevelEventStore highLevelEventStore, ViewerConfiguration configuration, List<string> groups, List<SortDescription> sorts)
        {
            _highLevelEventStore = highLevelEventStore;
            _configuration = configuration;
            Groups = groups ?? new List<string>();
            Sorts = sorts ?? new List<SortDescription>();
            LookProtocols = new List<string>();
            DetailRows = new ObservableCollection<EventDetailRowViewModel>();

            // Rows are added from the file manager's worker thread under the lock of the
            // collection itself; the view reads them under the same lock.
            BindingOperations.EnableCollectionSynchronization(DetailRows, DetailRows);
            _detailRowsView = CollectionViewSource.GetDefaultView(DetailRows);
            ApplyGroupsAndSorts();

            _fileManager = new EventDetailsFileManager(this);
            _highLevelEventStore.EventBaseAdded += OnEventBaseAdded;
            MessengerInstance.Register<ErrorRowChangedMessage>(this, m => SelectRowAt(m.Content.ErrorEventDate, m.Notification));
        }
        #endregion

        #region Properties

        public ObservableCollection<EventDetailRowViewModel> DetailRows { get; private set; }

        public List<string> Groups { get; set; }

        public List<SortDescription> Sorts { get; set; }

        /// <summary>
        /// Protocols not unlocked by the licence; their rows are not shown.
        /// </summary>
        public List<string> LookProtocols { get; private set; }

        public Timeunit TraceUnit { get; set; }

        public EventDetailRowViewModel SelectedDetailRow
        {
            get { return _selectedDetailRow; }
            set { SetAndSelectedDetailRow(value, DetailGridRowChangedMessage.SelectionChangedFromDetailGrid); }
        }

        /// <summary>
        /// Detail trees of the selected row and its brothers, shown in the detail pane.
        /// </summary>
        public DetailViewModel DetailData
        {
            get { return _detailData; }
            set
            {
                _detailData = value;
                RaisePropertyChanged(() => DetailData);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when Groups or Sorts change, so the column headers follow.
        /// </summary>
        public event EventHandler GroupSortChanged;

        #endregion

        #region Rows

        private void OnEventBaseAdded(object sender, EventBaseArgs e)
        {
            _fileManager.StoreData(e.Data);
        }

        /// <summary>
        /// The end-of-decoding row is not shown: it tells the controller that every row has gone
        /// through. Rows of locked protocols are dropped.
        /// </summary>
        public void EnqueueRows(EventDetailRowViewModel row)
        {
            if (row.Title == ViewerStringResources.EndOfDecoding)
            {
                Messenger.Default.Send(new TreatDetailRowFinishMessage(ViewerStringResources.EndOfDecoding));
                return;
            }

            if (LookProtocols.Contains(row.ProtocolName))
                return;

            lock (DetailRows)
                DetailRows.Add(row);
        }

        /// <summary>
        /// The rows that share the row's start and end dates, the row itself included: the same
        /// exchange seen by each protocol layer.
        /// </summary>
        public List<EventDetailRowViewModel> GetBrothersForEvent(EventDetailRowViewModel row)
        {
            lock (DetailRows)
                return DetailRows.Where(r => r.Start == row.Start && r.End == row.End).ToList();
        }

        public void ForceRefresh()
        {
            CrossThreadUtility.InvokeAction(() => _detailRowsView.Refresh());
        }

        #endregion

        #region Selection

        /// <summary>
        /// Selects the row, loads the detail trees of its brothers into DetailData and tells the
        /// statistics and the timeline. The viewport moves to the row unless the selection came
        /// from a lane.
        /// </summary>
        public void SetAndSelectedDetailRow(EventDetailRowViewModel row, string from)
        {
            if (_selectedDetailRow == row)
                return;

            var previous = _selectedDetailRow;
            _selectedDetailRow = row;
            if (previous != null)
                previous.Selected = false;
            RaisePropertyChanged(() => SelectedDetailRow);

            if (row == null)
                return;

            row.Selected = true;
            _fileManager.SetDetailsForEventAndBrothers(row);

            var element = new CLodElement { Date = row.Start, EndDate = row.End, Str = row.Title };
            MessengerInstance.Send(new DetailGridRowChangedMessage(row, from));
            MessengerInstance.Send(new HighLevelDataSelectionChangedMessage(element, from != SelectionChangedFromTimeline, false));

            // The lane of the row's protocol shows the same event selected.
            if (_traceContainer != null && from != SelectionChangedFromTimeline)
            {
                var trace = _traceContainer.AllTracesCollection.FirstOrDefault(t => t.ProtocolName == row.ProtocolName);
                if (trace != null)
                    trace.SelectedEvent = element;
            }
        }

        /// <summary>
        /// A lane's event asks for its row, found by its start and end dates.
        /// </summary>
        public void SetDetailsForEvent(CLodElement element)
        {
            EventDetailRowViewModel row;
            lock (DetailRows)
                row = DetailRows.FirstOrDefault(r => r.Start == element.Date && r.End == element.EndDate);

            if (row != null)
                SetAndSelectedDetailRow(row, SelectionChangedFromTimeline);
        }

        private void SelectRowAt(double start, string from)
        {
            EventDetailRowViewModel row;
            lock (DetailRows)
                row = DetailRows.FirstOrDefault(r => r.Start == start);

            if (row != null)
                SetAndSelectedDetailRow(row, from);
        }

        /// <summary>
        /// Opens the selected row and its brothers in a floating detail window.
        /// </summary>
        public void ShowDetailView()
        {
            if (SelectedDetailRow != null)
                _fileManager.SetDetailsForEventAndBrothers(SelectedDetailRow, true);
        }

        /// <summary>
        /// The grid selection is shown on the lanes of this timeline container.
        /// </summary>
        public void SubscribeToInputKeyBindings(TraceContainerViewModel traceContainer)
        {
            _traceContainer = traceContainer;
        }

        #endregion

        #region Group and sort

        public void AddGroupDescriptor(string propertyName)
        {
            if (!Groups.Contains(propertyName))
                Groups.Add(propertyName);
            OnGroupSortChanged();
        }

        public void RemoveGroupDescriptor(string propertyName)
        {
            Groups.Remove(propertyName);
            OnGroupSortChanged();
        }

        /// <summary>
        /// One column sorts the grid at a time: true is ascending, false descending, null no sort.
        /// </summary>
        public void SortGroupDescriptor(string propertyName, bool? ascending)
        {
            Sorts.Clear();
            if (ascending != null)
                Sorts.Add(new SortDescription(propertyName, ascending.Value ? ListSortDirection.Ascending : ListSortDirection.Descending));
            OnGroupSortChanged();
        }

        /// <summary>
        /// The configuration keeps the choice, so the next grid and the saved file start from it.
        /// </summary>
        private void OnGroupSortChanged()
        {
            _configuration.DefaultConfigurations.GroupsList = Groups;
            _configuration.DefaultConfigurations.SortList = Sorts;
            ApplyGroupsAndSorts();

            if (GroupSortChanged != null)
                GroupSortChanged(this, EventArgs.Empty);
        }

        private void ApplyGroupsAndSorts()
        {
            using (_detailRowsView.DeferRefresh())
            {
                _detailRowsView.GroupDescriptions.Clear();
                foreach (var group in Groups)
                    _detailRowsView.GroupDescriptions.Add(new PropertyGroupDescription(group));

                _detailRowsView.SortDescriptions.Clear();
                foreach (var sort in Sorts)
                    _detailRowsView.SortDescriptions.Add(sort);
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// With ExportColumnsCsvViewer only the columns shown are written, else all of them, in
        /// column order.
        /// </summary>
        private List<DetailColumn> GetExportColumns()
        {
            return _configuration.DefaultConfigurations.DetailGridColumns.ColumnsInfo
                .Where(c => !CPersistentContext.ExportColumnsCsvViewer || c.Visibility)
                .OrderBy(c => c.Order)
                .ToList();
        }

        /// <summary>
        /// With ExportFilterCsvViewer only the rows of protocols shown in the timeline are
        /// written, else every row of the grid.
        /// </summary>
        internal List<EventDetailRowViewModel> GetExportRows()
        {
            lock (DetailRows)
            {
                if (!CPersistentContext.ExportFilterCsvViewer)
                    return DetailRows.ToList();

                return DetailRows.Where(r =>
                {
                    var protocol = _configuration.GetConfiguration(r.ProtocolName);
                    return protocol != null && protocol.Visibility == Visibility.Visible;
                }).ToList();
            }
        }

        internal static string GetColumnValue(EventDetailRowViewModel row, string columnName)
        {
            switch (columnName)
            {
                case DetailGridColumnsModel.StartDateName:
                    return row.StartDate;
                case DetailGridColumnsModel.TitleName:
                    return row.Title;
                case DetailGridColumnsModel.SenderName:
                    return row.Sender;
                case DetailGridColumnsModel.ProtocolName:
                    return row.Protocol;
                case DetailGridColumnsModel.BytesCountName:
                    return row.FormattedBytesCount;
                case DetailGridColumnsModel.EndDateName:
                    return row.FormattedEnd;
                case DetailGridColumnsModel.ErrorName:
                    return row.Error;
                case DetailGridColumnsModel.DurationName:
                    return row.FormattedDuration;
                case DetailGridColumnsModel.RawByteName:
                    return row.RawBytes;
                case DetailGridColumnsModel.FdtName:
                    return row.FdtFormat;
                case DetailGridColumnsModel.BitRateName:
                    return row.BitRate;
                case DetailGridColumnsModel.EgtName:
                    return row.EgtFormat;
                case DetailGridColumnsModel.SofHighName:
                    return row.SofHighFormat;
                case DetailGridColumnsModel.SofLowName:
                    return row.SofLowFormat;
                case DetailGridColumnsModel.Tr0Name:
                    return row.Tr0Format;
                case DetailGridColumnsModel.Tr1Name:
                    return row.Tr1Format;
                case DetailGridColumnsModel.TFSOFFName:
                    return row.TFSOFFFormat;
                case DetailGridColumnsModel.EofName:
                    return row.EofFormat;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A header line of column names, then one line per row, separated by
        /// ExportViewerCsvSeparator.
        /// </summary>
        internal static string GetCsvText(List<DetailColumn> columns, List<EventDetailRowViewModel> rows)
        {
            var separator = CPersistentContext.ExportViewerCsvSeparator;
            var builder = new StringBuilder();

            builder.Append(string.Join(separator, columns.Select(c => c.Name)));
            builder.Append("\r\n");
            foreach (var row in rows)
            {
                builder.Append(string.Join(separator, columns.Select(c => GetColumnValue(row, c.Name))));
                builder.Append("\r\n");
            }

            return builder.ToString();
        }

        /// <summary>
        /// One DataRow element per row under a DetailGridData root; the element names are the
        /// column names without spaces.
        /// </summary>
        internal static void WriteXml(System.IO.Stream stream, List<DetailColumn> columns, List<EventDetailRowViewModel> rows)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, Encoding = Encoding.UTF8 };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("DetailGridData");
                foreach (var row in rows)
                {
                    writer.WriteStartElement("DataRow");
                    foreach (var column in columns)
                        writer.WriteElementString(column.Name.Replace(" ", string.Empty), GetColumnValue(row, column.Name));
                    writer.WriteFullEndElement();
                }
                writer.WriteFullEndElement();
            }
        }

        public void GenerateCsvData(string path)
        {
            if (path == null)
                return;

            try
            {
                var text = GetCsvText(GetExportColumns(), GetExportRows());
                System.IO.File.WriteAllText(path.Replace('/', System.IO.Path.DirectorySeparatorChar), text, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                if (CPersistentContext.IsConnectServerMode)
                    throw;

                ShowExportError(ex, "Error Generate CSV");
            }
        }

        public void GenerateXmlData(string path)
        {
            if (path == null)
                return;

            try
            {
                using (var fileStream = System.IO.File.Open(path.Replace('/', System.IO.Path.DirectorySeparatorChar), System.IO.FileMode.Create))
                    WriteXml(fileStream, GetExportColumns(), GetExportRows());
            }
            catch (Exception ex)
            {
                if (CPersistentContext.IsConnectServerMode)
                    throw;

                ShowExportError(ex, "Error Generate XML");
            }
        }

        public void GenerateExcelData(string path)
        {
            if (path == null)
                return;

            try
            {
                var columns = GetExportColumns();
                var rows = GetExportRows();

                Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
                object misValue = Type.Missing;
                Workbook workbook = app.Workbooks.Add(misValue);
                Worksheet worksheet = (Worksheet)workbook.Worksheets.Add();

                for (int col = 0; col < columns.Count; col++)
                    worksheet.Cells[1, col + 1] = columns[col].Name;

                for (int row = 0; row < rows.Count; row++)
                    for (int col = 0; col < columns.Count; col++)
                        worksheet.Cells[row + 2, col + 1] = GetColumnValue(rows[row], columns[col].Name);

                workbook.SaveAs(path.Replace('/', System.IO.Path.DirectorySeparatorChar), XlFileFormat.xlOpenXMLWorkbook, misValue,
                                misValue, misValue, misValue, XlSaveAsAccessMode.xlExclusive, misValue,
                                misValue, misValue, misValue, misValue);
                workbook.Close();
            }
            catch (Exception ex)
            {
                if (CPersistentContext.IsConnectServerMode)
                    throw;

                ShowExportError(ex, "Error Generate Excel");
            }
        }

        /// <summary>
        /// Shown only outside server mode; in server mode the failure goes back to the caller,
        /// which answers the remote command.
        /// </summary>
        private static void ShowExportError(Exception ex, string caption)
        {
            MessageBoxTools.ShowModal("Error" + ex.Message, caption, EModalMessageBoxButton.Ok, MessageBoxImage.Error);
        }

        #endregion

        #region Overrides

        public override void Cleanup()
        {
            _highLevelEventStore.EventBaseAdded -= OnEventBaseAdded;
            lock (DetailRows)
                foreach (var row in DetailRows)
                    row.Cleanup();
            _fileManager.Dispose();
            _traceContainer = null;
            base.Cleanup();
        }

        #endregion
    }
}
