/*
 * Keeps statistics per decoder and shows those of the selected decoder as a grid of rows.
 * AddEventBlock receives event blocks and, for each decoder with statistics enabled, creates or
 * feeds one DecoderViewModel on the dispatcher. It then keeps a visible decoder selected through
 * SelectedIndexDecoder and SelectedDecoder. Switching SelectRealized to the between-cursors mode
 * builds a cursor pair; each mouse release on that pair filters every decoder's rows to the date
 * range between the two cursors, and switching back clears the filters. Messenger messages keep
 * decoder visibility, colours and the selected detail-grid event in step with the statistics. The
 * current rows can be exported to CSV, Excel or XML, with the format chosen by CPersistentContext
 * flags.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using DecodeUtils;
using DecodeUtils.Events;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;
using SymeRex.Model;
using Microsoft.Office.Interop.Excel;
using MPModel.Enums;
using MPModel.Resources;
using MPModel.Tools.Wpf;
using SymeRex.Resources;
using SymeRex.ViewModel.Cursor;
using Ookii.Dialogs.Wpf;
using WPFControls.Collection;

#endregion

namespace SymeRex.ViewModel.Statistiques
{
    /// <summary>
    /// Built on MVVM Light's ViewModelBase, whose RaisePropertyChanged drives every binding below;
    /// the constructor registers message handlers and Cleanup writes the static information back
    /// before it releases the decoders.
    /// </summary>
    public class StatisticViewModel : ViewModelBase
    {
        #region Const

        /// <summary>
        /// This text is one entry of StatisticsRealized, and SelectRealized compares against it to
        /// decide that a cursor pair must be created, so the displayed text and the behaviour are
        /// the same string.
        /// </summary>
        private const string StatisticsRealizedBetweenCursors = "Between cursors";

        /// <summary>
        /// The default mode, set at construction; selecting it removes the cursor pair and every
        /// date filter.
        /// </summary>
        private const string StatisticsRealizedOnWholeTrace = "On whole trace";

        #endregion

        #region Fields

        /// <summary>
        /// Source of the viewport, trace list, time unit, carrier frequency, cursor list and
        /// configuration used by the cursor, zoom and static-information handlers.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        ///     Decoders data.
        /// </summary>
        private readonly ObservableCollectionExtended<DecoderViewModel> _decoders =
            new ObservableCollectionExtended<DecoderViewModel>();

        /// <summary>
        ///     Index of the selected decoder.
        /// </summary>
        private int _selectedIndexDecoder = -1;

        /// <summary>
        ///     Selected decoder.
        /// </summary>
        private DecoderViewModel _selectedDecoder;

        /// <summary>
        /// Holds the mode string last assigned through SelectRealized; it starts as the whole-trace
        /// entry without running the setter.
        /// </summary>
        private string _selectRealized;

        /// <summary>
        /// True while the static-information popup is open; SelectInfoAction and LostFocusAction
        /// decide when the static information is written back.
        /// </summary>
        private bool _popUpStaticInfoVisible;

        /// <summary>
        /// Wraps the static-information model that is written to the main configuration when the
        /// popup closes and on Cleanup.
        /// </summary>
        private StaticInformationViewModel _staticInfo;

        /// <summary>
        /// Non-null only between AddCursor and RemoveCursor; the mouse-release handler reads both
        /// of its cursors' dates.
        /// </summary>
        private CursorCoupleViewModel _cursorsData;

        /// <summary>
        /// Collapsed in whole-trace mode and Visible once AddCursor has created the cursor pair.
        /// </summary>
        private Visibility _cursorVisibility;

        #endregion

        #region ctor

        /// <summary>
        ///     Initializes a new instance of the <see cref="StatisticViewModel" /> class.
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="conf"></param>
        public StatisticViewModel(MainViewModel mainViewModel, ViewerConfiguration conf)
        {
            // Each command forwards to a private handler; ZoomCursorsCommand and GoToCursorCommand
            // receive the cursor view model as their command parameter.
            ExportToDataCommand = new RelayCommand(ExportToData);
            ZoomCursorsCommand = new RelayCommand<CursorCoupleViewModel>(OnCursorsZoomed);
            SelectInformationCommand = new RelayCommand(SelectInfoAction);
            GoToCursorCommand = new RelayCommand<CursorViewModel>(OnGoToCursor);
            LostFocusCommand = new RelayCommand(LostFocusAction);

            // The static-information defaults come from the main view model's configuration, not
            // from the conf argument.
            StaticInfo = new StaticInformationViewModel(mainViewModel.Configuration.DefaultConfigurations.StatInfo);

            // The backing field is set directly, so no notification is raised while the object is
            // still being built.
            _popUpStaticInfoVisible = false;

            _mainViewModel = mainViewModel;

            // Index 1 is the whole-trace mode; writing the backing field rather than
            // SelectRealized skips the RemoveCursor call the setter would make.
            StatisticsRealized = new List<string> { StatisticsRealizedBetweenCursors, StatisticsRealizedOnWholeTrace };
            _selectRealized = StatisticsRealized[1];

            // Matches the whole-trace default, where no cursor pair exists yet.
            _cursorVisibility = Visibility.Collapsed;

            // ProtocolColorChanged re-raises this property so bindings on it are re-evaluated.
            Configuration = conf;

            // Messenger.Default holds these handlers for this instance; the three messages drive
            // decoder visibility, colour refresh and row highlighting.
            Messenger.Default.Register<ProtocolVisibilityChangedMessage>(this, ProtocolVisibilityChanged);
            Messenger.Default.Register<ProtocolColorChangedMessage>(this, ProtocolColorChanged);
            Messenger.Default.Register<DetailGridRowChangedMessage>(this, SelectedEventChanged);
		}

        #endregion

        /// <summary>
        /// Bound from the view; ExportToData picks the file format and opens the save dialog.
        /// </summary>
        public RelayCommand ExportToDataCommand { get; set; }

        public RelayCommand SelectInformationCommand { get; set; }

        /// <summary>
        /// The setter is protected, unlike ExportToDataCommand and SelectInformationCommand, so
        /// only this class or a subclass can replace the command.
        /// </summary>
        public RelayCommand<CursorCoupleViewModel> ZoomCursorsCommand { get; protected set; }

        public RelayCommand<CursorViewModel> GoToCursorCommand { get; protected set; }

        public RelayCommand LostFocusCommand { get; set; }

        #region Properties

        /// <summary>
        /// The same collection instance for the whole lifetime; changes to it notify through the
        /// collection, not through this property.
        /// </summary>
        public ObservableCollectionExtended<DecoderViewModel> Decoders => _decoders;

        /// <summary>
        /// Raises a notification only when a different instance is assigned.
        /// </summary>
        public StaticInformationViewModel StaticInfo
        {
            get => _staticInfo;
            set
            {
                if (_staticInfo != value)
                {
                    _staticInfo = value;
                    RaisePropertyChanged(nameof(StaticInfo));
                }
            }
        }

        /// <summary>
        /// The equality check means assigning the current value raises no notification.
        /// </summary>
        public bool PopUpStaticInfoVisible
        {
            get => _popUpStaticInfoVisible;
            set
            {
                if (_popUpStaticInfoVisible != value)
                {
                    _popUpStaticInfoVisible = value;
                    RaisePropertyChanged(nameof(PopUpStaticInfoVisible));
                }
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, including null from RemoveCursor and a repeat
        /// of the same instance.
        /// </summary>
        public CursorCoupleViewModel CursorsData
        {
            get => _cursorsData;
            set
            {
                _cursorsData = value;
                RaisePropertyChanged(nameof(CursorsData));
            }
        }

        /// <summary>
        /// Like CursorsData, notifies on every set; AddCursor and RemoveCursor are the only writers
        /// in this class.
        /// </summary>
        public Visibility CursorVisibility
        {
            get => _cursorVisibility;
            set
            {
                _cursorVisibility = value;
                RaisePropertyChanged(nameof(CursorVisibility));
            }
        }

        /// <summary>
        /// A change is accepted only while at least one decoder exists, and only to -1 or to the
        /// index of a visible decoder. Any other value is silently ignored and raises no
        /// notification. An index past the end throws. SelectedDecoder follows the accepted index.
        /// </summary>
        public int SelectedIndexDecoder
        {
            get => _selectedIndexDecoder;
            set
            {
                // With an empty decoder list even -1 is refused, so the stored index keeps its
                // previous value.
                if (_selectedIndexDecoder != value && _decoders.Count > 0)
                {
                    // Example with three decoders where index 1 is hidden: assigning 1 is ignored,
                    // assigning 2 is accepted if that decoder is visible.
                    if (value == -1
                        || value != -1 && _decoders[value].DecoderVisibility)
                    {
                        _selectedIndexDecoder = value;
                        // Going through the SelectedDecoder setter also refreshes
                        // SelectedStatisticRow bindings.
                        SelectedDecoder = value == -1 ? null : _decoders[value];
                        RaisePropertyChanged(nameof(SelectedIndexDecoder));
                    }
                }
            }
        }

        /// <summary>
        /// AddEventBlock also assigns this directly, without changing SelectedIndexDecoder, when
        /// the first decoder view model is added.
        /// </summary>
        public DecoderViewModel SelectedDecoder
        {
            get => _selectedDecoder;
            set
            {
                _selectedDecoder = value;
                RaisePropertyChanged(nameof(SelectedDecoder));
                // The statistic rows depend on the selected decoder, so their binding is refreshed
                // with it.
                RaisePropertyChanged(nameof(SelectedStatisticRow));
            }
        }

        /// <summary>
        /// Holds the two mode strings in the order set by the constructor; index 1 is the initial
        /// mode.
        /// </summary>
        public List<string> StatisticsRealized { get; set; }

        /// <summary>
        /// The setter raises no property-changed notification and runs AddCursor or RemoveCursor on
        /// every assignment, even of the current value; a string matching neither constant is only
        /// stored.
        /// </summary>
        public string SelectRealized
        {
            get => _selectRealized;
            set
            {
                _selectRealized = value;

                // Comparing to the constants keeps the check in step with the list entries offered
                // to the view.
                if (StatisticsRealizedBetweenCursors == _selectRealized)
                {
                    AddCursor();
                }
                else if (StatisticsRealizedOnWholeTrace == _selectRealized)
                {
                    RemoveCursor();
                }
            }
        }

        /// <summary>
        /// Returns null when no decoder is selected; the exporters and SelectedEventChanged depend
        /// on that. Otherwise it looks the selected decoder up by name in _decoders, and First
        /// throws if no decoder of that name is in the list.
        /// </summary>
        public ObservableCollectionExtended<StatisticRowViewModel> SelectedStatisticRow
        {
            get
            {
                if (_selectedDecoder != null)
                {
                    return _decoders.First(p => p.DecoderName == _selectedDecoder.DecoderName)
                        .StatisticRowViewModels;
                }
                return null;
            }
        }

        /// <summary>
        /// Highlighted statistic row; SelectedEventChanged sets it to the row matching the
        /// detail-grid selection, or to null if none matches.
        /// </summary>
        public StatisticRowViewModel SelectRow
        {
            get
            {
                return _selectRow;
            }

            set
            {
                // Skips the notification when the same row, or null again, is assigned.
                if (_selectRow == value)
                {
                    return;
                }
                _selectRow = value;
                RaisePropertyChanged(nameof(SelectRow));
            }
        }

        /// <summary>
        /// Exposed for binding; only ProtocolColorChanged signals that it should be re-read.
        /// </summary>
        public ViewerConfiguration Configuration { get; set; }

        #endregion

        /// <summary>
        /// Generate Export Data (Csv Or Excel Or Xml).
        /// </summary>
        private void ExportToData()
        {
            // CSV is the default; if both the Excel and XML flags are set, Excel wins here and in
            // the writer choice below.
            string extension = "csv";
            string filter = "CSV|*.csv";
            if (CPersistentContext.ExportViewerExcelActivate)
            {
                extension = "xlsx";
                filter = "Excel|*.xlsx";
            }
            else if (CPersistentContext.ExportViewerXmlActivate)
            {
                extension = "xml";
                filter = "XML|*.xml";
            }

            // AddExtension with DefaultExt appends the chosen extension when the user types a name
            // without one.
            VistaSaveFileDialog dialog = new VistaSaveFileDialog
            {
                AddExtension = true,
                DefaultExt = extension,
                Filter = filter
            };
            // ShowDialog returns a nullable bool; anything other than true means the dialog was
            // dismissed and nothing is written.
            bool? result = dialog.ShowDialog();

            if (result == false || result == null)
            {
                return;
            }

            // The writer is chosen in the same order as the extension above.
            if (CPersistentContext.ExportViewerExcelActivate)
            {
                GenerateExcelData(dialog.FileName);
            }
            else if (CPersistentContext.ExportViewerXmlActivate)
            {
                GenerateXmlData(dialog.FileName);
            }
            else
            {
                GenerateCsvData(dialog.FileName);
            }
        }

        /// <summary>
        /// Writes one DataRow element per non-null statistic row under a single StatisticData root.
        /// </summary>
        private void GenerateXmlData(string path)
        {
            // A null path returns before any file is opened.
            if (path == null)
                return;

            // Everything, including reading SelectedStatisticRow, is inside the try, so any
            // failure ends in the catch below.
            try
            {
                // Leaving out the declaration makes the file start directly with the root element;
                // Indent puts each element on its own line.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = true,
                    Encoding = System.Text.Encoding.UTF8
                };

                // FileMode.Create truncates an existing file of the same name, so a failed export
                // can leave an incomplete file behind.
                using (var fileStream = Alphaleonis.Win32.Filesystem.File.Open(path, System.IO.FileMode.Create))
                {
                    var writer = XmlWriter.Create(fileStream, settings);

                    // The root is opened once here and closed by the WriteFullEndElement after the
                    // loop; the element nesting depends on that order.
                    writer.WriteStartElement("StatisticData");

                    // When no decoder is selected, SelectedStatisticRow is null, so this loop
                    // throws and the catch reports the error.
                    foreach (StatisticRowViewModel elem in SelectedStatisticRow)
                    {
                        if (elem == null)
                        {
                            continue;
                        }

                        // Each row becomes one element with 58 child elements, in the same order
                        // as the CSV and Excel columns.
                        writer.WriteStartElement("DataRow");

                        writer.WriteElementString("Event", elem.Event);
                        writer.WriteElementString("Sender", elem.Sender);
                        // Numeric values are written as the text returned by ToString.
                        writer.WriteElementString("Count", elem.Count.ToString());
                        writer.WriteElementString("ErrorCount", elem.ErrorCount.ToString());
                        writer.WriteElementString("PerformanceMin", elem.PerformanceMin.ToString());
                        writer.WriteElementString("PerformanceMax", elem.PerformanceMax.ToString());
                        // This element holds the average even though its name has no Average
                        // suffix.
                        writer.WriteElementString("Performance", elem.PerformanceAverage.ToString());
                        writer.WriteElementString("PerformanceMedian", elem.PerformanceMedian.ToString());
                        writer.WriteElementString("PerformanceVariance", elem.PerformanceVariance.ToString());
                        // Every EcartType value is written under a StandardDeviation element name,
                        // here and in each block below.
                        writer.WriteElementString("PerformanceStandardDeviation", elem.PerformanceEcartType.ToString());

                        writer.WriteElementString("FDTMin", elem.FDTMin.ToString());
                        writer.WriteElementString("FDTMax", elem.FDTMax.ToString());
                        writer.WriteElementString("FDTAverage", elem.FDTAverage.ToString());
                        writer.WriteElementString("FDTMedian", elem.FDTMedian.ToString());
                        writer.WriteElementString("FDTVariance", elem.FDTVariance.ToString());
                        writer.WriteElementString("FDTStandardDeviation", elem.FDTEcartType.ToString());

                        writer.WriteElementString("EGTMin", elem.EGTMin.ToString());
                        writer.WriteElementString("EGTMax", elem.EGTMax.ToString());
                        writer.WriteElementString("EGTAverage", elem.EGTAverage.ToString());
                        writer.WriteElementString("EGTMedian", elem.EGTMedian.ToString());
                        writer.WriteElementString("EGTVariance", elem.EGTVariance.ToString());
                        writer.WriteElementString("EGTStandardDeviation", elem.EGTEcartType.ToString());

                        writer.WriteElementString("SofLOWMin", elem.SoFLOWMin.ToString());
                        writer.WriteElementString("SofLOWMax", elem.SoFLOWMax.ToString());
                        writer.WriteElementString("SofLOWAverage", elem.SoFLOWAverage.ToString());
                        writer.WriteElementString("SofLOWMedian", elem.SoFLOWMedian.ToString());
                        writer.WriteElementString("SofLOWVariance", elem.SoFLOWVariance.ToString());
                        writer.WriteElementString("SofLOWStandardDeviation", elem.SoFLOWEcartType.ToString());

                        writer.WriteElementString("SofHIGHMin", elem.SoFHIGHMin.ToString());
                        writer.WriteElementString("SofHIGHMax", elem.SoFHIGHMax.ToString());
                        writer.WriteElementString("SofHIGHAverage", elem.SoFHIGHAverage.ToString());
                        writer.WriteElementString("SofHIGHMedian", elem.SoFHIGHMedian.ToString());
                        writer.WriteElementString("SofHIGHVariance", elem.SoFHIGHVariance.ToString());
                        writer.WriteElementString("SofHIGHStandardDeviation", elem.SoFHIGHEcartType.ToString());

                        writer.WriteElementString("EofMin", elem.EofMin.ToString());
                        writer.WriteElementString("EofMax", elem.EofMax.ToString());
                        writer.WriteElementString("EofAverage", elem.EofAverage.ToString());
                        writer.WriteElementString("EofMedian", elem.EofMedian.ToString());
                        writer.WriteElementString("EofVariance", elem.EofVariance.ToString());
                        writer.WriteElementString("EofStandardDeviation", elem.EofEcartType.ToString());

                        writer.WriteElementString("TR0Min", elem.TR0Min.ToString());
                        writer.WriteElementString("TR0Max", elem.TR0Max.ToString());
                        writer.WriteElementString("TR0Average", elem.TR0Average.ToString());
                        writer.WriteElementString("TR0Median", elem.TR0Median.ToString());
                        writer.WriteElementString("TR0Variance", elem.TR0Variance.ToString());
                        writer.WriteElementString("TR0StandardDeviation", elem.TR0EcartType.ToString());

                        writer.WriteElementString("TR1Min", elem.TR1Min.ToString());
                        writer.WriteElementString("TR1Max", elem.TR1Max.ToString());
                        writer.WriteElementString("TR1Average", elem.TR1Average.ToString());
                        writer.WriteElementString("TR1Median", elem.TR1Median.ToString());
                        writer.WriteElementString("TR1Variance", elem.TR1Variance.ToString());
                        writer.WriteElementString("TR1StandardDeviation", elem.TR1EcartType.ToString());

                        writer.WriteElementString("tFSOFFMin", elem.tFSOFFMin.ToString());
                        writer.WriteElementString("tFSOFFMax", elem.tFSOFFMax.ToString());
                        writer.WriteElementString("tFSOFFAverage", elem.tFSOFFAverage.ToString());
                        writer.WriteElementString("tFSOFFMedian", elem.tFSOFFMedian.ToString());
                        writer.WriteElementString("tFSOFFVariance", elem.tFSOFFVariance.ToString());
                        writer.WriteElementString("tFSOFFStandardDeviation", elem.tFSOFFEcartType.ToString());

                        // Closes this row's DataRow element; WriteFullEndElement always writes an
                        // explicit end tag.
                        writer.WriteFullEndElement();
                    }

                    //close the XML file
                    writer.WriteFullEndElement();
                    // Close finishes the document and flushes it into the file stream before the
                    // using block disposes that stream.
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // In connect-server mode the exception goes to the caller instead of a modal
                // dialog.
                if (CPersistentContext.IsConnectServerMode)
                {
                    throw;
                }

                // The message is the literal word Error followed directly by the exception text.
                string str = "Error" + ex.Message;
                MessageBoxTools.ShowModal(
                    str,
                    "Error Generate XML",
                    EModalMessageBoxButton.Ok,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Generate an Excel Data for Statistic .
        /// </summary>
        /// <param name="path">Path where the file must be saved</param>
        private void GenerateExcelData(string path)
        {
            // A null path returns before Excel is started.
            if (path == null)
                return;

            try
            {
                // Starts Excel through COM interop, so the export needs Excel available on the
                // machine.
                Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
                // Type.Missing stands in for each optional COM argument left at Excel's default.
                object misValue = Type.Missing;
                Workbooks workbooks = app.Workbooks;

                Workbook workbook = workbooks.Add(misValue);
                // The new sheet is added to the new workbook, and all cells below are written to
                // it.
                Worksheet worksheet = (Worksheet)workbook.Worksheets.Add();
                // Excel cells are 1-based; col advances by one after each header, giving 58 header
                // columns in row 1.
                int col = 1;
                worksheet.Cells[1, col++] = "Event";
                worksheet.Cells[1, col++] = "Sender";
                worksheet.Cells[1, col++] = "Count";
                worksheet.Cells[1, col++] = "Error Count";
                worksheet.Cells[1, col++] = "Performance Min";
                worksheet.Cells[1, col++] = "Performance Max";
                // This column holds PerformanceAverage, as the matching data cell below shows.
                worksheet.Cells[1, col++] = "Performance ";
                worksheet.Cells[1, col++] = "Performance Median";
                worksheet.Cells[1, col++] = "Performance Variance";
                worksheet.Cells[1, col++] = "Performance Standard Deviation";
                worksheet.Cells[1, col++] = "FDT Min";
                worksheet.Cells[1, col++] = "FDT Max";
                worksheet.Cells[1, col++] = "FDT Average";
                worksheet.Cells[1, col++] = "FDT Median";
                worksheet.Cells[1, col++] = "FDT Variance";
                worksheet.Cells[1, col++] = "FDT Standard Deviation";
                worksheet.Cells[1, col++] = "EGT Min";
                worksheet.Cells[1, col++] = "EGT Max";
                worksheet.Cells[1, col++] = "EGT Average";
                worksheet.Cells[1, col++] = "EGT Median";
                worksheet.Cells[1, col++] = "EGT Variance";
                worksheet.Cells[1, col++] = "EGT Standard Deviation";
                worksheet.Cells[1, col++] = "Sof LOW Min";
                worksheet.Cells[1, col++] = "Sof LOW Max";
                worksheet.Cells[1, col++] = "Sof LOW Average";
                worksheet.Cells[1, col++] = "Sof LOW Median"; 
                worksheet.Cells[1, col++] = "Sof LOW Variance";
                worksheet.Cells[1, col++] = "Sof LOW Standard Deviation";
                worksheet.Cells[1, col++] = "Sof HIGH Min";
                worksheet.Cells[1, col++] = "Sof HIGH Max";
                worksheet.Cells[1, col++] = "Sof HIGH Average";
                worksheet.Cells[1, col++] = "Sof HIGH Median";
                worksheet.Cells[1, col++] = "Sof HIGH Variance";
                worksheet.Cells[1, col++] = "Sof HIGH Standard Deviation";
                worksheet.Cells[1, col++] = "Eof Min";   
                worksheet.Cells[1, col++] = "Eof Max";
                worksheet.Cells[1, col++] = "Eof Average";
                worksheet.Cells[1, col++] = "Eof Median";
                worksheet.Cells[1, col++] = "Eof Variance";
                worksheet.Cells[1, col++] = "Eof Standard Deviation";
                worksheet.Cells[1, col++] = "TR0 Min";
                worksheet.Cells[1, col++] = "TR0 Max";
                worksheet.Cells[1, col++] = "TR0 Average";
                worksheet.Cells[1, col++] = "TR0 Median";
                worksheet.Cells[1, col++] = "TR0 Variance";
                worksheet.Cells[1, col++] = "TR0 Standard Deviation";
                worksheet.Cells[1, col++] = "TR1 Min";
                worksheet.Cells[1, col++] = "TR1 Max";
                worksheet.Cells[1, col++] = "TR1 Average";
                worksheet.Cells[1, col++] = "TR1 Median";
                worksheet.Cells[1, col++] = "TR1 Variance";
                worksheet.Cells[1, col++] = "TR1 Standard Deviation";
                worksheet.Cells[1, col++] = "tFSOFF Min";
                worksheet.Cells[1, col++] = "tFSOFF Max";
                worksheet.Cells[1, col++] = "tFSOFF Average";
                worksheet.Cells[1, col++] = "tFSOFF Median";
                worksheet.Cells[1, col++] = "tFSOFF Variance";
                worksheet.Cells[1, col++] = "tFSOFF Standard Deviation";


                // Data starts under the header row and moves down one row for each non-null
                // statistic row.
                int row = 2;

                // A null SelectedStatisticRow throws here and is reported by the catch below.
                foreach (StatisticRowViewModel elem in SelectedStatisticRow)
                {
                    if (elem == null)
                    {
                        continue;
                    }

                    // Reset per row so each row's values line up with the headers written above.
                    col = 1;
                    worksheet.Cells[row, col++] = elem.Event;
                    worksheet.Cells[row, col++] = elem.Sender;
                    // Values are written as strings, so the cells hold text rather than numbers.
                    worksheet.Cells[row, col++] = elem.Count.ToString();
                    worksheet.Cells[row, col++] = elem.ErrorCount.ToString();
                    worksheet.Cells[row, col++] = elem.PerformanceMin.ToString();
                    worksheet.Cells[row, col++] = elem.PerformanceMax.ToString();
                    worksheet.Cells[row, col++] = elem.PerformanceAverage.ToString();
                    worksheet.Cells[row, col++] = elem.PerformanceMedian.ToString();
                    worksheet.Cells[row, col++] = elem.PerformanceVariance.ToString();
                    worksheet.Cells[row, col++] = elem.PerformanceEcartType.ToString();

                    worksheet.Cells[row, col++] = elem.FDTMin.ToString();
                    worksheet.Cells[row, col++] = elem.FDTMax.ToString();
                    worksheet.Cells[row, col++] = elem.FDTAverage.ToString();
                    worksheet.Cells[row, col++] = elem.FDTMedian.ToString();
                    worksheet.Cells[row, col++] = elem.FDTVariance.ToString();
                    worksheet.Cells[row, col++] = elem.FDTEcartType.ToString();

                    worksheet.Cells[row, col++] = elem.EGTMin.ToString();
                    worksheet.Cells[row, col++] = elem.EGTMax.ToString();
                    worksheet.Cells[row, col++] = elem.EGTAverage.ToString();
                    worksheet.Cells[row, col++] = elem.EGTMedian.ToString();
                    worksheet.Cells[row, col++] = elem.EGTVariance.ToString();
                    worksheet.Cells[row, col++] = elem.EGTEcartType.ToString();

                    worksheet.Cells[row, col++] = elem.SoFLOWMin.ToString();
                    worksheet.Cells[row, col++] = elem.SoFLOWMax.ToString();
                    worksheet.Cells[row, col++] = elem.SoFLOWAverage.ToString();
                    worksheet.Cells[row, col++] = elem.SoFLOWMedian.ToString();
                    worksheet.Cells[row, col++] = elem.SoFLOWVariance.ToString();
                    worksheet.Cells[row, col++] = elem.SoFLOWEcartType.ToString();

                    worksheet.Cells[row, col++] = elem.SoFHIGHMin.ToString();
                    worksheet.Cells[row, col++] = elem.SoFHIGHMax.ToString();
                    worksheet.Cells[row, col++] = elem.SoFHIGHAverage.ToString();
                    worksheet.Cells[row, col++] = elem.SoFHIGHMedian.ToString();
                    worksheet.Cells[row, col++] = elem.SoFHIGHVariance.ToString();
                    worksheet.Cells[row, col++] = elem.SoFHIGHEcartType.ToString();

                    worksheet.Cells[row, col++] = elem.EofMin.ToString();
                    worksheet.Cells[row, col++] = elem.EofMax.ToString();
                    worksheet.Cells[row, col++] = elem.EofAverage.ToString();
                    worksheet.Cells[row, col++] = elem.EofMedian.ToString();
                    worksheet.Cells[row, col++] = elem.EofVariance.ToString();
                    worksheet.Cells[row, col++] = elem.EofEcartType.ToString();

                    worksheet.Cells[row, col++] = elem.TR0Min.ToString();
                    worksheet.Cells[row, col++] = elem.TR0Max.ToString();
                    worksheet.Cells[row, col++] = elem.TR0Average.ToString();
                    worksheet.Cells[row, col++] = elem.TR0Median.ToString();
                    worksheet.Cells[row, col++] = elem.TR0Variance.ToString();
                    worksheet.Cells[row, col++] = elem.TR0EcartType.ToString();

                    worksheet.Cells[row, col++] = elem.TR1Min.ToString();
                    worksheet.Cells[row, col++] = elem.TR1Max.ToString();
                    worksheet.Cells[row, col++] = elem.TR1Average.ToString();
                    worksheet.Cells[row, col++] = elem.TR1Median.ToString();
                    worksheet.Cells[row, col++] = elem.TR1Variance.ToString();
                    worksheet.Cells[row, col++] = elem.TR1EcartType.ToString();

                    worksheet.Cells[row, col++] = elem.tFSOFFMin.ToString();
                    worksheet.Cells[row, col++] = elem.tFSOFFMax.ToString();
                    worksheet.Cells[row, col++] = elem.tFSOFFAverage.ToString();
                    worksheet.Cells[row, col++] = elem.tFSOFFMedian.ToString();
                    worksheet.Cells[row, col++] = elem.tFSOFFVariance.ToString();
                    worksheet.Cells[row, col++] = elem.tFSOFFEcartType.ToString();

                    row++;
                }

                // Forward slashes become the platform separator; xlOpenXMLWorkbook saves in the
                // xlsx format and xlExclusive sets the access mode for the saved file.
                workbook.SaveAs(path.Replace('/', System.IO.Path.DirectorySeparatorChar), XlFileFormat.xlOpenXMLWorkbook, misValue,
                                    misValue, misValue, misValue, XlSaveAsAccessMode.xlExclusive, misValue,
                                    misValue, misValue, misValue, misValue);
                // Closes the workbook after saving; this is the last step of a successful export.
                workbook.Close();
            }
            catch (Exception ex)
            {
                // Mirrors the XML export: rethrow in connect-server mode, otherwise show a modal
                // error.
                if (CPersistentContext.IsConnectServerMode)
                {
                    throw;
                }

                string str = "Error" + ex.Message;
                MessageBoxTools.ShowModal(
                        str,
                        "Error Generate Excel",
                        EModalMessageBoxButton.Ok,
                        MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Generate an Csv Data for Data Grid.
        /// </summary>
        public void GenerateCsvData(string path)
        {
            // A null path returns before the text is built.
            if (path == null)
                return;

            // The whole file is built in memory and written in one call after all rows are read.
            StringBuilder builder = new StringBuilder();

            // The configured separator goes between every header and every value, with no quoting.
            string separator = CPersistentContext.ExportViewerCsvSeparator;

            // 58 header names in the same order as the values appended per row below; the standard
            // deviation columns are labelled Ecart Type here.
            builder.Append("Event" + separator +
                           "Sender" + separator +
                           "Count" + separator +
                           "Error" + separator +
                           "Performance Min" + separator +
                           "Performance Max" + separator +
                           "Performance Average" + separator +
                           "Performance Median" + separator +
                           "Performance Variance" + separator +
                           "Performance Ecart Type" + separator +
                           "FDT Min" + separator +
                           "FDT Max" + separator +
                           "FDT Average" + separator +
                           "FDT Median" + separator +
                           "FDT Variance" + separator +
                           "FDT Ecart Type" + separator +
                           "EGT Min" + separator +
                           "EGT Max" + separator +
                           "EGT Average" + separator +
                           "EGT Median" + separator +
                           "EGT Variance" + separator +
                           "EGT Ecart Type" + separator +
                           "SoFLOW Min" + separator +
                           "SoFLOW Max" + separator +
                           "SoFLOW Average" + separator +
                           "SoFLOW Median" + separator +
                           "SoFLOW Variance" + separator +
                           "SoFLOW Ecart Type" + separator +
                           "SoFHIGH Min" + separator +
                           "SoFHIGH Max" + separator +
                           "SoFHIGH Average" + separator +
                           "SoFHIGH Median" + separator +
                           "SoFHIGH Variance" + separator +
                           "SoFHIGH Ecart Type" + separator +
                           "Eof Min" + separator +
                           "Eof Max" + separator +
                           "Eof Average" + separator +
                           "Eof Median" + separator +
                           "Eof Variance" + separator +
                           "Eof Ecart Type" + separator +
                           "TR0 Min" + separator +
                           "TR0 Max" + separator +
                           "TR0 Average" + separator +
                           "TR0 Median" + separator +
                           "TR0 Variance" + separator +
                           "TR0 Ecart Type" + separator +
                           "TR1 Min" + separator +
                           "TR1 Max" + separator +
                           "TR1 Average" + separator +
                           "TR1 Median" + separator +
                           "TR1 Variance" + separator +
                           "TR1 Ecart Type" + separator +
                           "tFSOFF Min" + separator +
                           "tFSOFF Max" + separator +
                           "tFSOFF Average" + separator +
                           "tFSOFF Median" + separator +
                           "tFSOFF Variance" + separator +
                           "tFSOFF Ecart Type");
                // Lines end in CRLF, and the header line is ended here.
                builder.Append("\r\n");
            // The rows are read inside the guarded block: SelectedStatisticRow is null when no
            // decoder is selected, and the catch below reports it as the XML export does.
            try
                {
                foreach (StatisticRowViewModel elem in SelectedStatisticRow)
                {
                    // A null row adds no values, but the line break below is still appended, so it
                    // leaves an empty line.
                    if (elem != null)
                    {
                    // String concatenation turns each value into text, and a null string value
                    // becomes empty.
                    builder.Append(elem.Event + separator + elem.Sender + separator + elem.Count + separator + elem.ErrorCount + separator +
                                 elem.PerformanceMin + separator + elem.PerformanceMax + separator + elem.PerformanceAverage + separator + elem.PerformanceMedian + separator + elem.PerformanceVariance + separator + elem.PerformanceEcartType + separator +
                                 elem.FDTMin + separator + elem.FDTMax + separator + elem.FDTAverage + separator + elem.FDTMedian + separator + elem.FDTVariance + separator + elem.FDTEcartType + separator +
                                 elem.EGTMin + separator + elem.EGTMax + separator + elem.EGTAverage + separator + elem.EGTMedian + separator + elem.EGTVariance + separator + elem.EGTEcartType + separator +
                                 elem.SoFLOWMin + separator + elem.SoFLOWMax + separator + elem.SoFLOWAverage + separator + elem.SoFLOWMedian + separator + elem.SoFLOWVariance + separator + elem.SoFLOWEcartType + separator +
                                 elem.SoFHIGHMin + separator + elem.SoFHIGHMax + separator + elem.SoFHIGHAverage + separator + elem.SoFHIGHMedian + separator + elem.SoFHIGHVariance + separator + elem.SoFHIGHEcartType + separator +
                                 elem.EofMin + separator + elem.EofMax + separator + elem.EofAverage + separator + elem.EofMedian + separator + elem.EofVariance + separator + elem.EofEcartType + separator +
                                 elem.TR0Min + separator + elem.TR0Max + separator + elem.TR0Average + separator + elem.TR0Median + separator + elem.TR0Variance + separator + elem.TR0EcartType + separator +
                                 elem.TR1Min + separator + elem.TR1Max + separator + elem.TR1Average + separator + elem.TR1Median + separator + elem.TR1Variance + separator + elem.TR1EcartType + separator +
                                 elem.tFSOFFMin + separator + elem.tFSOFFMax + separator + elem.tFSOFFAverage + separator + elem.tFSOFFMedian + separator + elem.tFSOFFVariance + separator + elem.tFSOFFEcartType);
                    }
                    builder.Append("\r\n");
                }

                     // Forward slashes become the platform separator, and FileMode.Create
                     // overwrites an existing file.
                     using (var fileStream = System.IO.File.Open(path.Replace('/', System.IO.Path.DirectorySeparatorChar), System.IO.FileMode.Create))
                     using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileStream, System.Text.Encoding.GetEncoding(1252)))
                    {
                        writer.Write(builder.ToString());
                        // Flushes the writer before the using blocks dispose it and the stream.
                        writer.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Same error policy as the other writers: rethrow in connect-server mode,
                    // otherwise show a modal error.
                    if (CPersistentContext.IsConnectServerMode)
                    {
                        throw;
                    }

                    string str = "Error" + ex.Message;
                    MessageBoxTools.ShowModal(
                                str,
                                "Error Generate CSV",
                                EModalMessageBoxButton.Ok,
                                MessageBoxImage.Error);
                }
        }

        /// <summary>
        /// Centres the shared viewport on the date of the cursor passed as the command parameter.
        /// </summary>
        private void OnGoToCursor(CursorViewModel cursor)
        {
            _mainViewModel.ViewportData.CenterViewportTo(cursor.ViewportCursorViewModel.Date);
        }

        /// <summary>
        /// Three cases: both cursors visible at different dates scale the viewport to span them;
        /// otherwise it centres on the first visible cursor. Example: dates 2.0 and 5.0, both
        /// visible, give ScaleViewportTo(2.0, 5.0); both visible at 4.0 centre on 4.0.
        /// </summary>
        private void OnCursorsZoomed(CursorCoupleViewModel cursorCoupleViewModel)
        {
            double firstDate = cursorCoupleViewModel.FirstCursor.ViewportCursorViewModel.Date;
            double secondDate = cursorCoupleViewModel.SecondCursor.ViewportCursorViewModel.Date;

            // Equal dates would give an empty span, so that case falls through to centring.
            if (cursorCoupleViewModel.FirstCursor.Visibility == Visibility.Visible
                && cursorCoupleViewModel.SecondCursor.Visibility == Visibility.Visible
                && !firstDate.Equals(secondDate))
            {
                _mainViewModel.ViewportData.ScaleViewportTo(firstDate, secondDate);
                return;
            }

            if (cursorCoupleViewModel.FirstCursor.Visibility == Visibility.Visible)
            {
                _mainViewModel.ViewportData.CenterViewportTo(firstDate);
                return;
            }

            // Reached only when the first cursor is hidden; with both hidden, nothing happens.
            if (cursorCoupleViewModel.SecondCursor.Visibility == Visibility.Visible)
            {
                _mainViewModel.ViewportData.CenterViewportTo(secondDate);
            }
        }

        /// <summary>
        /// Acts as a toggle; the static information is saved only when the popup is closing, that
        /// is when it is currently open.
        /// </summary>
        private void SelectInfoAction()
        {
            if (PopUpStaticInfoVisible)
            {
                _mainViewModel.Configuration.WriteStaticInfo(_staticInfo.Model);
            }
            PopUpStaticInfoVisible = !PopUpStaticInfoVisible;
        }

        /// <summary>
        /// Selects the first visible decoder when none is selected.
        /// </summary>
        private void SelectDecoder()
        {
            bool found = false;

            if (SelectedIndexDecoder == -1)
            {
                //Select the first decoder visible.
                if (_decoders.Count > 0)
                {
                    // Example: decoders hidden, visible, visible select index 1.
                    for (int i = 0; i < _decoders.Count; i++)
                    {
                        if (_decoders[i].DecoderVisibility)
                        {
                            found = true;
                            SelectedIndexDecoder = i;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    SelectedIndexDecoder = -1;
                }
            }
        }

        /// <summary>
        /// Returns without change when no trace or file is loaded, so CursorVisibility stays
        /// Collapsed and CursorsData stays as it was.
        /// </summary>
        private void AddCursor()
        {
            if (_mainViewModel.TraceContainterVM == null || _mainViewModel.Filename == null)
            {
                return;
            }
            CursorVisibility = Visibility.Visible;
            // Two different colours so that the two cursors of the pair can be told apart.
            Color firstCursorColor = (Color)ColorConverter.ConvertFromString("#FF0db2c2");
            Color secondCursorColor = (Color)ColorConverter.ConvertFromString("#FF009797");

            // Each cursor gets its own new Cursor model but shares the trace list, viewport, time
            // unit and carrier frequency of the main view model; the pair also takes the unit
            // activation flags.
            CursorsData = new CursorCoupleViewModel(
                new CursorViewModel(
                    new Model.Cursor(),
                    _mainViewModel.TraceContainterVM.TraceList,
                    firstCursorColor,
                    _mainViewModel.ViewportData,
                    _mainViewModel.TimeUnitTraceBase,
                    _mainViewModel.FrequencyCarrier),
                new CursorViewModel(
                    new Model.Cursor(),
                    _mainViewModel.TraceContainterVM.TraceList,
                    secondCursorColor,
                    _mainViewModel.ViewportData,
                    _mainViewModel.TimeUnitTraceBase,
                    _mainViewModel.FrequencyCarrier),
                _mainViewModel.IsEtuActivated,
                _mainViewModel.TimeUnitTraceBase,
                _mainViewModel.IsPerFcActivated,
                _mainViewModel.FrequencyCarrier);


            // Each mouse release on the pair reapplies the date filter; RemoveCursor detaches this
            // handler.
            CursorsData.MouseLeftButtonUpChanged += CursorsData_MouseLeftButtonUpChanged;

            // Registered in the main view model's CursorsDataStat list; RemoveCursor removes this
            // same instance.
            _mainViewModel.CursorsDataStat.Add(CursorsData);
        }

        /// <summary>
        /// Clears the date filter on every decoder and refreshes the rows even when no cursor pair
        /// exists.
        /// </summary>
        private void RemoveCursor()
        {
            CursorVisibility = Visibility.Collapsed;

            foreach (DecoderViewModel item in _decoders)
            {
                item.RemoveFilterEventStatDate();
            }
            RaisePropertyChanged(nameof(SelectedStatisticRow));

            // With no cursor pair there is nothing to detach or remove.
            if (CursorsData == null)
            {
                return;
            }

            // Detached before removal so a released pair can no longer trigger filtering.
            CursorsData.MouseLeftButtonUpChanged -= CursorsData_MouseLeftButtonUpChanged;

            _mainViewModel.CursorsDataStat.Remove(CursorsData);
            CursorsData = null;
        }

        /// <summary>
        /// Event is raised when the left mouse button is up on cursors.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CursorsData_MouseLeftButtonUpChanged(object sender, EventArgs e)
        {
            // Orders the two cursor dates so the filter always gets a low bound and a high bound.
            // Example: first at 8.0 and second at 3.0 give min 3.0, max 8.0; equal dates give min
            // equal to max.
            double min, max;

            if (CursorsData.FirstCursor.ViewportCursorViewModel.Date < CursorsData.SecondCursor.ViewportCursorViewModel.Date)
            {
                min = CursorsData.FirstCursor.ViewportCursorViewModel.Date;
                max = CursorsData.SecondCursor.ViewportCursorViewModel.Date;
            }
            else
            {
                min = CursorsData.SecondCursor.ViewportCursorViewModel.Date;
                max = CursorsData.FirstCursor.ViewportCursorViewModel.Date;
            }
            // Every decoder is filtered, hidden ones included, so a decoder shown later already
            // has the range applied.
            foreach (DecoderViewModel item in _decoders)
            {
                item.FilterEventStatDate(min, max);
            }
            // The filtered rows are read through SelectedStatisticRow, so its binding is
            // refreshed.
            RaisePropertyChanged(nameof(SelectedStatisticRow));
        }

        /// <summary>
        /// Changes the visibility of the specified protocol decoder to the specified new one.
        /// </summary>
        /// <param name="msg"></param>
        public void ProtocolVisibilityChanged(ProtocolVisibilityChangedMessage msg)
        {
            // The message sender is cast to ProtocolConfiguration; a null sender ends the handler.
            var protocolToRefresh = (ProtocolConfiguration)msg.Sender;

            if (protocolToRefresh == null)
            {
                return;
            }

            // Decoders are matched by comparing the protocol type's Name with DecoderName.
            string name = protocolToRefresh.Type.Name;
            bool show = (protocolToRefresh.Visibility == Visibility.Visible);

            // Only the first decoder with that name is updated; every branch below ends the loop.
            for (int i = 0; i < this._decoders.Count; i++)
            {
                if (this._decoders[i].DecoderName == name)
                {
                    // A visibility the decoder already has needs no change.
                    if (this._decoders[i].DecoderVisibility == show)
                    {
                        break;
                    }

                    if (!show)
                    {
                        // Hiding the currently selected decoder moves the selection; hiding any
                        // other decoder leaves it alone.
                        this._decoders[i].DecoderVisibility = false;

                        //We hide the selected decoder. We have to select another one
                        if (this.SelectedIndexDecoder == i)
                        {
                            // Clearing the index first is needed because SelectDecoder only acts
                            // when the index is -1; if no visible decoder remains, the index stays
                            // -1 and SelectedDecoder becomes null.
                            this.SelectedIndexDecoder = -1;
                            this.SelectDecoder();
                            break;
                        }
                        break;
                    }

                    // A decoder is shown only if its CanShow allows it; otherwise it stays hidden
                    // and the loop ends.
                    if (this._decoders[i].CanShow)
                    {
                        this._decoders[i].DecoderVisibility = true;
                        //No decoders visible
                        if (this.SelectedIndexDecoder == -1)
                        {
                            this.SelectDecoder();
                            break;
                        }
                        break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Highlights the statistic row matching the event selected in the detail grid.
        /// </summary>
        private void SelectedEventChanged(DetailGridRowChangedMessage message)
        {
            // Null message or null content leaves SelectRow unchanged.
            if (message == null || message.Content == null)
            {
                return;
            }

            var selectedEvent = message.Content;

            if (selectedEvent != null && SelectedStatisticRow != null)
            {
                // No match sets SelectRow to null, which clears the highlight.
                SelectRow = SelectedStatisticRow.FirstOrDefault(p => CompareEventToTitle(p.Event, selectedEvent.Title, p.Sender, selectedEvent.Sender));
            }
        }

        /// <summary>
        /// Three rules: same event name and sender; a title starting with UID CL matches the UID
        /// CLn row whatever the senders; and the four titles I(0)0, I(0)1, I(1)0, I(1)1 match the
        /// I-BLOCK row when the senders are equal. Example: title UID CL2 matches row UID CLn.
        /// </summary>
        private bool CompareEventToTitle(string eventName, string title, string statSender, string detailGridSender)
        {
            if (eventName == title && statSender == detailGridSender)
            {
                return true;
            }

            if (title.StartsWith("UID CL") && eventName == "UID CLn")
            {
                return true;
            }

            // These four exact titles all map to the single I-BLOCK statistic row.
            if (title.Equals("I(0)0")
                || title.Equals("I(0)1")
                || title.Equals("I(1)0")
                || title.Equals("I(1)1"))
            {
                if (eventName == "I-BLOCK" && statSender == detailGridSender)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Re-raises Configuration so that bindings reading it are evaluated again.
        /// </summary>
        private void ProtocolColorChanged(ProtocolColorChangedMessage obj)
        {
            RaisePropertyChanged(nameof(Configuration));
        }

        /// <summary>
        /// Calls by the parent when it needs to remove the view model
        /// </summary>
        public override void Cleanup()
        {
            // Saves the static information only if its model is present.
            if (_staticInfo.Model != null)
            {
                _mainViewModel.Configuration.WriteStaticInfo(_staticInfo.Model);
            }
            base.Cleanup();

            Messenger.Default.Unregister<ProtocolVisibilityChangedMessage>(this, ProtocolVisibilityChanged);
            // Each decoder view model is cleaned up before the collection is emptied.
            foreach (DecoderViewModel decoder in this.Decoders)
            {
                decoder.Cleanup();
            }
            this.Decoders.Clear();
        }

        public void AddEventBlock(CEventBlock cEventBlock, bool isContinuousFlow)
        {
            // The end-of-decoding marker carries no real decoder name. It is redirected to the
            // first known decoder so that GetDecoder below receives a name it can resolve. If no
            // decoder has been added yet, there is none to redirect it to, and nothing to end.
            if (cEventBlock.DecoderName.Equals(ViewerStringResources.EndOfDecoding))
            {
                if (this._decoders.Count == 0)
                    return;
                cEventBlock = new CEventBlock
                {
                    DecoderName = this._decoders.FirstOrDefault().DecoderName,
                    LineName = ViewerStringResources.EndOfDecoding
                };
            }

            // Resolves the decoder by name through the global decoders manager; the
            // end-of-decoding block resolves to the first known decoder.
            CDecoder tmpDecoder = DecodersHandler.CDecodersManager.DecodersManager.GetDecoder(cEventBlock.DecoderName);

            // Decoders with statistics disabled never get a view model, but the selection is still
            // checked.
            if (!tmpDecoder.StatsEnabled)
            {
                SelectDecoder();
                return;
            }

            bool found = false;
           
            // A matching view model already exists: its ProcessData is queued on the dispatcher at
            // Loaded priority and the search stops.
            foreach (DecoderViewModel decoder in _decoders)
            {
                if (decoder == null || decoder.DecoderName != tmpDecoder.DecoderName)
                {
                    continue;
                }

                CrossThreadUtility.InvokeAction(DispatcherPriority.Loaded, () => decoder.ProcessData(cEventBlock));

                found = true;
                break;
            }

            if (found)
            {
                SelectDecoder();
                return;
            }

            // Built here from the resolved decoder but only added to _decoders inside the
            // dispatched action below.
            DecoderViewModel de = new DecoderViewModel(tmpDecoder);

            // The new decoder view model is added to _decoders only inside the dispatched action.
            // A later block for the same decoder that arrives before this action runs will not
            // find it, so its action feeds the view model added in the meantime, if any.
            CrossThreadUtility.InvokeAction(DispatcherPriority.Loaded, () =>
            {
                DecoderViewModel added = _decoders.FirstOrDefault(p => p != null && p.DecoderName == de.DecoderName);
                if (added != null)
                {
                    added.ProcessData(cEventBlock);
                    return;
                }

                // A block with no event other than Reset does not create a view model. Example: a
                // first block holding only Reset events returns here, and de is dropped.
                if (cEventBlock.EventList.FirstOrDefault(p => p != null && p.EventType.EventType != "Reset") == null)
                    return;

                de.ProcessData(cEventBlock);

                // Added only after processing its first block, so the grid never shows a new
                // decoder without rows.
                _decoders.Add(de);

                // The first decoder added becomes selected through SelectedDecoder, while
                // SelectedIndexDecoder stays unchanged.
                if (_selectedDecoder == null)
                {
                    SelectedDecoder = _decoders[0];
                }
            });

            // Runs right away, possibly before the queued action has added the new decoder.
            SelectDecoder();
        }

        /// <summary>
        /// Closes the popup and writes the static information unconditionally, unlike
        /// SelectInfoAction which writes only when closing.
        /// </summary>
        private void LostFocusAction()
        {
            PopUpStaticInfoVisible = false;
            _mainViewModel.Configuration.WriteStaticInfo(_staticInfo.Model);
        }
        #region Filtre

        /// <summary>
        /// Backing fields for the column filter texts; each property below stores its value and
        /// notifies on every set.
        /// </summary>
        private string _filterEvent;
        private string _filterSender;
        private string _filterCount;
        private string _filterError;
        private string _filterPerformance;
        private string _filterFDT;
        private string _filterEGT;
        private string _filterSoFLow;
        private string _filterSOFhigh;
        private string _filterEof;
        private string _filterTR0;
        private string _filterTR1;
        private string _filtertFSOFF;
        private string _filterProtocol;
        /// <summary>
        /// Backing field of SelectRow, assigned through that property by SelectedEventChanged.
        /// </summary>
        private StatisticRowViewModel _selectRow;

        public string FilterEvent
        {
            get
            {
                return _filterEvent;
            }
            set
            {
                _filterEvent = value;
                RaisePropertyChanged(nameof(FilterEvent));
            }
        }

        public string FilterSender
        {
            get
            {
                return _filterSender;
            }
            set
            {
                _filterSender = value;
                RaisePropertyChanged(nameof(FilterSender));
            }
        }

        public string FilterCount
        {
            get
            {
                return _filterCount;
            }
            set
            {
                _filterCount = value;
                RaisePropertyChanged(nameof(FilterCount));
            }
        }

        public string FilterError
        {
            get
            {
                return _filterError;
            }
            set
            {
                _filterError = value;
                RaisePropertyChanged(nameof(FilterError));
            }
        }

        public string FilterPerformance
        {
            get
            {
                return _filterPerformance;
            }
            set
            {
                _filterPerformance = value;
                RaisePropertyChanged(nameof(FilterPerformance));
            }
        }

        public string FilterFDT
        {
            get
            {
                return _filterFDT;
            }
            set
            {
                _filterFDT = value;
                RaisePropertyChanged(nameof(FilterFDT));
            }
        }

        public string FilterEGT
        {
            get
            {
                return _filterEGT;
            }
            set
            {
                _filterEGT = value;
                RaisePropertyChanged(nameof(FilterEGT));
            }
        } 
        public string FilterSoFLow
        {
            get
            {
                return _filterSoFLow;
            }
            set
            {
                _filterSoFLow = value;
                RaisePropertyChanged(nameof(FilterSoFLow));
            }
        }

        /// <summary>
        /// Backed by _filterSOFhigh, whose casing differs from the property name.
        /// </summary>
        public string FilterSoFHIGH
        {
            get
            {
                return _filterSOFhigh;
            }
            set
            {
                _filterSOFhigh = value;
                RaisePropertyChanged(nameof(FilterSoFHIGH));
            }
        }

        public string FilterEof
        {
            get
            {
                return _filterEof;
            }
            set
            {
                _filterEof = value;
                RaisePropertyChanged(nameof(FilterEof));
            }
        }

        public string FilterTR0
        {
            get
            {
                return _filterTR0;
            }
            set
            {
                _filterTR0 = value;
                RaisePropertyChanged(nameof(FilterTR0));
            }
        }

        public string FilterTR1
        {
            get
            {
                return _filterTR1;
            }
            set
            {
                _filterTR1 = value;
                RaisePropertyChanged(nameof(FilterTR1));
            }
        }

        public string FiltertFSOFF
        {
            get
            {
                return _filtertFSOFF;
            }
            set
            {
                _filtertFSOFF = value;
                RaisePropertyChanged(nameof(FiltertFSOFF));
            }
        }

        /// <summary>
        /// Follows the same pattern as the column filters: every assignment notifies, even of an
        /// unchanged value.
        /// </summary>
        public string FilterProtocol
        {
            get
            {
                return _filterProtocol;
            }
            set
            {
                _filterProtocol = value;
                RaisePropertyChanged(nameof(FilterProtocol));
            }
        }
        #endregion
    }
}
