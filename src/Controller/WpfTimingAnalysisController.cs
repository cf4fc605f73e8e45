/*
 * Runs a timing analysis of an mplog through CTimingsAnalyseWrapper and turns its output into tabs
 * on a dialog view model: one error tab, then one value tab per measure family. The constructor
 * creates the view model with ISO 7816 as the starting protocol and opens the dialog bound to it.
 * Threshold settings travel as a DataSet with one "Config" table (Family, Measure as eight-digit
 * hex, Min, Max, Enabled). That table is built from the view model's configuration tabs and
 * rebuilt into them, so files saved here load back through the same path. _filePath is shared by
 * saving and loading, so a later plain save writes to the last file chosen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SymeRex.Business;
using SymeRex.Business.TimingsAnalyse;
using SymeRex.Controls;
using SymeRex.Model;
using SymeRex.ViewModel;
using MPModel.Tools.Wpf;
using Ookii.Dialogs.Wpf;
using System.Data;


namespace SymeRex.Controller
{
    public class WpfTimingAnalysisController : CTimingsAnalysisControllerBase
    {
        /// <summary>
        /// Supplies the time unit that replaces the "log" measure unit and that is stored as the
        /// model's log time unit.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        private readonly TimingAnalysisDialogViewModel _viewModel;

        /// <summary>
        /// Last custom-values file chosen in the save or open dialog; SaveCustomValuesToFile reuses
        /// it when no save-as is forced.
        /// </summary>
        private string _filePath;

        public WpfTimingAnalysisController(CTimingsAnalyseModel model, MainViewModel mvm) : base(model)
        {
            _mainViewModel = mvm;
            // The view model gets this controller and its protocol before the dialog is shown, so
            // the dialog opens already set to ISO 7816.
            _viewModel = new TimingAnalysisDialogViewModel(this);
            _viewModel.ProtocolType = CTimingsAnalyseWrapper.EProtocol.ISO_7816;
            TimingAnalysisDialog dialog = new TimingAnalysisDialog() {DataContext = _viewModel};
            ModalDialogTools.ShowModal(dialog);
        }

        public override void LaunchTimingsAnalyse()
        {
            // SelectedErrors is created once with its four columns; later runs only empty its
            // table and keep the schema.
            if(Model.SelectedErrors == null)
            {
                Model.SelectedErrors = new DataSet();
                DataTable errorResult = new DataTable("SelectedErrors");
                errorResult.Columns.Add("FamilyId");
                errorResult.Columns.Add("MeasureId");
                errorResult.Columns.Add("Title");
                errorResult.Columns.Add("Visible", typeof(bool));
                Model.SelectedErrors.Tables.Add(errorResult);
            }
            else
            {
                Model.SelectedErrors.Tables["SelectedErrors"].Clear();
            }

            DataSet res = new DataSet();
            CTimingsAnalyseWrapper.EProtocol protocol = _viewModel.ProtocolType;
            string errorFilePath;
            // The Custom protocol analyses with whatever CustomValues the model already holds and
            // stops with a message if there are none. Every other protocol first rebuilds
            // CustomValues from the current configuration tabs, overwriting what was there.
            if(protocol == CTimingsAnalyseWrapper.EProtocol.Custom)
            {
                if(Model.CustomValues == null)
                {
                    MessageBoxTools.ShowModal("Custom values not set.");
                    return;
                }
                errorFilePath = CTimingsAnalyseWrapper.Analyse(Model.MplogPath, protocol, res, Model.CustomValues);
            }
            else
            {
                // Creation of dataset with datarows from custom values and protocol checkedbox
                Model.CustomValues = CreateDataSetFromCustomValues();
                errorFilePath = CTimingsAnalyseWrapper.Analyse(Model.MplogPath, protocol, res, Model.CustomValues);
            }
            
            // An empty error file path from the analysis leaves the tabs and the model's results
            // untouched.
            if(!string.IsNullOrEmpty(errorFilePath))
            {
                // Deal with values
                Dictionary<int, TimingAnalysisTab> tabs = new Dictionary<int, TimingAnalysisTab>();
                List<TimingAnalysisTab> lst = new List<TimingAnalysisTab>();

                //tab with error result tab
                TimingAnalysisTab errorTab = new TimingAnalysisTab(TimingAnalysisTab.TabTypeEnum.ERROR, "Errors", new ListCollectionView(new List<TimingAnalysisRow>()));
                // The error tab is always the first tab; its rows are filled only after the error
                // file is read below.
                lst.Add(errorTab);

                int currentFamilyId;
                // Results rows are grouped by FamilyId. The first row of each family creates that
                // family's value tab, named after its FamilyName, and holds every row the Select
                // finds. Later rows of the same family are skipped. Tabs follow the order in which
                // families first occur, e.g. families 3, 1, 3 give Errors, 3, 1.
                foreach(DataRow row in res.Tables["results"].Rows)
                {
                    currentFamilyId = Int32.Parse(row["FamilyId"].ToString());
                    if(!tabs.ContainsKey(currentFamilyId))
                    {
                        DataTable datafamilyType = res.Tables["results"].Copy();
                        List<TimingAnalysisValueRow> frameRowTypes = new List<TimingAnalysisValueRow>();
                        foreach(DataRow forefam in datafamilyType.Select("FamilyId=" + currentFamilyId))
                        {
                            // A "log" unit means the value is in the trace's own time unit, so the
                            // main view model's Timeunit is shown instead.
                            string unit = forefam["MeasureUnit"].ToString().Equals("log") ? _mainViewModel.Timeunit.ToString() : forefam["MeasureUnit"].ToString();
                            // The display colour is prefixed with "#FF", a full alpha, before
                            // ColorConverter turns it into a Color.
                            TimingAnalysisValueRow g = new TimingAnalysisValueRow(forefam["MeasureName"].ToString(),
                                                                                  Int32.Parse(forefam["SamplesNumber"].ToString()), (Color) ColorConverter.ConvertFromString("#FF" + forefam["MeasureDisplayColor"]),
                                                                                  Double.Parse(forefam["MinValue"].ToString()), Double.Parse(forefam["MinDate"].ToString()),
                                                                                  Double.Parse(forefam["AvgValue"].ToString()),
                                                                                  Double.Parse(forefam["MaxValue"].ToString()), Double.Parse(forefam["MaxDate"].ToString()),
                                                                                  unit);
                            frameRowTypes.Add(g);
                        }
                        TimingAnalysisTab currTimingAnalysisTab = new TimingAnalysisTab(TimingAnalysisTab.TabTypeEnum.VALUE, row["FamilyName"].ToString(),
                                                                                        new ListCollectionView(frameRowTypes));
                        lst.Add(currTimingAnalysisTab);
                        tabs[currentFamilyId] = currTimingAnalysisTab;
                    }
                }

                // Deal with errors
                DataSet errors = new DataSet();
                // The analysis writes its errors to an XML file. The model keeps that DataSet and
                // also a copy as SelectedErrorResults, which is where the error rows below are
                // read from.
                errors.ReadXml(errorFilePath);
                Model.ErrorResults = errors;
                Model.Results = res;
                Model.LogTimeUnity = _mainViewModel.Timeunit.ToString();
                Model.SelectedErrorResults = Model.ErrorResults.Copy();
                HashSet<TimingAnalysisErrorType> errorType = new HashSet<TimingAnalysisErrorType>();
                List<TimingAnalysisErrorRow> rows = new List<TimingAnalysisErrorRow>();
                // Without an "ERROR" table the error tab stays empty.
                if(Model.SelectedErrorResults.Tables["ERROR"] != null)
                {
                    foreach(DataRow error in Model.SelectedErrorResults.Tables["ERROR"].Rows)
                    {
                        // MEASURE is read as a decimal integer and formatted as eight uppercase
                        // hex digits to match the format table's Value, e.g. 26 becomes
                        // "0000001A". An error whose measure has no match in its family is
                        // dropped.
                        DataRow[] er = Model.MeasuresFormat.Tables["Measure"].Select("Family=" + error["FAMILY"] + " and Value='" + Int32.Parse(error["MEASURE"].ToString()).ToString("X8") + "'");
                        if(er.Length > 0)
                        {
                            errorType.Add(new TimingAnalysisErrorType(er[0]["Name"].ToString(), true));
                            // The allowed range is shown as text, e.g. AWAITED 10 and SECAWAIT 20
                            // give "10 ≤ value ≤ 20".
                            string value = error["AWAITED"] + " ≤ value ≤ " + error["SECAWAIT"];
                            TimingAnalysisErrorRow r = new TimingAnalysisErrorRow(er[0]["Name"].ToString(), Double.Parse(error["VALUE"].ToString()), 
                                                                                  Double.Parse(error["DATE"].ToString()), value);
                            rows.Add(r);
                        }
                    }
                }

                // The error types must be set before the filtered view is built and refreshed,
                // because ErrorTypeFilter reads them for each row.
                _viewModel.TimingAnalysisErrorTypes = errorType;
                ListCollectionView viewErrors = new ListCollectionView(rows) {Filter = ErrorTypeFilter};
                viewErrors.Refresh();
                errorTab.Rows = viewErrors;
                // Assigning the list last hands the view model every tab at once, with the error
                // tab already filled.
                _viewModel.TimingAnalysisTabs = lst;
            }
        }

        /// <summary>
        /// Asks for a target file and exports the model's results; a cancelled dialog exports
        /// nothing.
        /// </summary>
        public void ExportToFile()
        {
            // Dialog de sauvegarde de fichier
            VistaSaveFileDialog dlg = new VistaSaveFileDialog { AddExtension = true, Filter = "Text files (*.txt)|*.txt|Excel files(*.xls)|*.xls" };

            bool? result = dlg.ShowDialog();
            if(result != true || !result.HasValue)
                return;

            //// Switch sur le type du fichier choisi
            switch(dlg.FilterIndex)
            {
                // FilterIndex counts from 1 in filter order: 1 is the text filter and 2 the
                // "*.xls" filter, which is written by ExportToCsv.
                case 1: Model.ExportToText(dlg.FileName);
                    break;
                case 2: Model.ExportToCsv(dlg.FileName);
                    break;
                default:
                    break;


            }

        }

        /// <summary>
        /// Writes the current configuration tabs as a Config DataSet in XML. A dialog appears only
        /// when pForceSaveAs is true or no file has been chosen yet; cancelling it writes nothing
        /// and keeps the old path. Any exception from the dialog or the write is shown in a message
        /// box instead of being thrown.
        /// </summary>
        public void SaveCustomValuesToFile(bool pForceSaveAs)
        {
            try
            {
                if(pForceSaveAs || string.IsNullOrEmpty(_filePath))
                {
                    // Dialog de sauvegarde
                    VistaSaveFileDialog dlg = new VistaSaveFileDialog { AddExtension = true, Filter = "Timings Analyse Custom Values File (*.mpAna)|*.mpAna" };
                    bool? result = dlg.ShowDialog();
                    if(result == true)
                        _filePath = dlg.FileName;
                    else
                        return;
                }

                DataSet config = CreateDataSetFromCustomValues();

                config.WriteXml(_filePath);
            }
            catch(Exception e)
            {
                MessageBoxTools.ShowModal(e.Message);
            }
        }

        /// <summary>
        /// Reads a custom-values XML file picked by the user and rebuilds the configuration tabs
        /// from it; that file also becomes the target of later plain saves. Read errors are not
        /// caught here.
        /// </summary>
        public void LoadCustomValuesFromFile()
        {
            // Dialog d'ouverture de fichier
            VistaOpenFileDialog dlg = new VistaOpenFileDialog { AddExtension = true, Filter = "Timings Analyse Custom Values File (*.mpAna)|*.mpAna" };
            bool? result = dlg.ShowDialog();
            if(result == true)
                _filePath = dlg.FileName;
            else
                return;

            // Load
            DataSet config = new DataSet();

            config.ReadXml(_filePath);

            LoadValuesFromDataSet(config);
        }

        /// <summary>
        /// Fills a DataSet with the selected protocol's values through the base class overload,
        /// passing the protocol by its enum name, then shows them as configuration tabs.
        /// </summary>
        public void LoadProtocolValues()
        {
            DataSet res = new DataSet();

            LoadProtocolValues(res, _viewModel.ProtocolType.ToString());

            LoadValuesFromDataSet(res);
        }

        #region Private Method

        /// <summary>
        /// Flattens every row of every configuration tab into one "Config" table, the shape
        /// LoadValuesFromDataSet reads. Measure ids are stored as eight-digit hex, e.g. 255 as
        /// "000000FF", and all columns are untyped. With no tabs the table is empty.
        /// </summary>
        private DataSet CreateDataSetFromCustomValues()
        {
            DataSet config = new DataSet();

            config.Tables.Add("Config");

            config.Tables["Config"].Columns.Add("Family");
            config.Tables["Config"].Columns.Add("Measure");
            config.Tables["Config"].Columns.Add("Min");
            config.Tables["Config"].Columns.Add("Max");
            config.Tables["Config"].Columns.Add("Enabled");

            foreach(TimingAnalysisConfigurationTab tabsFamily in _viewModel.TimingAnalysisConfigurationTabs)
            {
                foreach(TimingAnalysisConfigurationRowViewModel rowsMeasure in tabsFamily.TimingAnalysisConfigurationRows)
                {
                    DataRow row = config.Tables["Config"].NewRow();

                    row["Family"] = rowsMeasure.FamilyId;
                    row["Measure"] = rowsMeasure.MeasureId.ToString("X8");
                    row["Min"] = rowsMeasure.Minima;
                    row["Max"] = rowsMeasure.Maxima;
                    row["Enabled"] = rowsMeasure.Enabled;
                    config.Tables["Config"].Rows.Add(row);
                }
            }

            return config;
        }

        /// <summary>
        /// Filter for the error view: a row follows the visibility of the first error type with the
        /// same name. A row whose name matches no type stays visible.
        /// </summary>
        private bool ErrorTypeFilter(object obj)
        {
            var errorRowType = (TimingAnalysisErrorRow) obj;

            foreach(TimingAnalysisErrorType t in _viewModel.TimingAnalysisErrorTypes)
            {
                if(errorRowType.Name.Equals(t.Name))
                    return t.IsVisible;

            }

            return true;
        }


        /// <summary>
        /// Keeps only the config rows for measures marked IsEditable=1 in the format file and
        /// groups them into one Config-shaped table per family. Each group then becomes a
        /// configuration tab named from the format file's Family table. Every editable measure
        /// needs a matching config row, and every family needs a Family entry, because the first
        /// match is read directly.
        /// </summary>
        private void LoadValuesFromDataSet(DataSet config)
        {
            // Datatable contenant les données mesures de notre fichier de configuration sélectionné
            Dictionary<int, DataTable> dataTables = new Dictionary<int, DataTable>();

            // Pour toutes les mesures modifiables dans le fichier de format des mesures
            foreach(DataRow formatRow in Model.MeasuresFormat.Tables["Measure"].Select("IsEditable=1"))
            {
                DataTable dataTable;
                // On récupère la DataTable correspondant a la famille de l'objet en cours
                if(!dataTables.ContainsKey(Int32.Parse(formatRow["Family"].ToString())))
                {
                    // Clone copies the columns but no rows, so each family table starts empty with
                    // the Config schema.
                    dataTable = config.Tables["Config"].Clone();
                    dataTables[Int32.Parse(formatRow["Family"].ToString())] = dataTable;
                }
                else
                {
                    dataTable = dataTables[Int32.Parse(formatRow["Family"].ToString())];
                }
                // On récupère la ligne corespondante depuis notre fichier de config sélectionné
                DataRow[] rows = config.Tables["Config"].Select("Family='" + formatRow["Family"] + "' and Measure='" + Int32.Parse(formatRow["Value"].ToString(), NumberStyles.AllowHexSpecifier).ToString("X8") + "'");

                // On ajoute la ligne du fichier de config sélectionné a la DataTable
                dataTable.Rows.Add(rows[0].ItemArray);
            }

            List<TimingAnalysisConfigurationTab> ConfigurationTabs = dataTables.Keys.Select(l_key => new { l_key, rows = LoadProtocolData(dataTables[l_key]) }).Select(entry => new
                                                                                                                                                                           {
                                                                                                                                                                               entry,
                                                                                                                                                                               name = Model.MeasuresFormat.Tables["Family"].Select("Value=" + entry.l_key)[0]["Name"]
                                                                                                                                                                                           .ToString()
                                                                                                                                                                           }).Select(a => new TimingAnalysisConfigurationTab(a.name, a.entry.rows)).ToList();

            // Replacing the list swaps all configuration tabs at once.
            _viewModel.TimingAnalysisConfigurationTabs = ConfigurationTabs;
        }

        /// <summary>
        /// Turns one family's config rows into row view models. Family is read as decimal and
        /// Measure as hex; the name and unit come from the format file's Measure table.
        /// </summary>
        private List<TimingAnalysisConfigurationRowViewModel> LoadProtocolData(DataTable data)
        {
            List<TimingAnalysisConfigurationRowViewModel> rows = new List<TimingAnalysisConfigurationRowViewModel>();

            // Pour toute les lignes de paramètres
            foreach(DataRow row in data.Rows)
            {
                int fam = Int32.Parse(row["Family"].ToString());
                int mes = Int32.Parse(row["Measure"].ToString(), NumberStyles.AllowHexSpecifier);

                DataRow[] found = Model.MeasuresFormat.Tables["Measure"].Select("Family='" + row["Family"] + "' and Value='" + Int32.Parse(row["Measure"].ToString(), NumberStyles.AllowHexSpecifier).ToString("X8") + "'");

                string name = found[0]["Name"].ToString();

                double min, max;

                // Commas are changed to dots before parsing, so values saved with a comma decimal
                // separator can still be read. A row whose min or max cannot be parsed is left out.
                if(Double.TryParse(row["Min"].ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out min) && Double.TryParse(row["Max"].ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out max))
                {
                    string unit = Model.MeasuresFormat.Tables["Measure"].Select("Family='" + row["Family"] + "' and Value='" + Int32.Parse(row["Measure"].ToString(), NumberStyles.AllowHexSpecifier).ToString("X8") + "'")[0]["Unit"].ToString();
                    bool enabled = true;
                    // Files without an Enabled column load with every measure enabled.
                    if(data.Columns.Contains("Enabled"))
                    {
                        enabled = Boolean.Parse(row["Enabled"].ToString());
                    }
                    TimingAnalysisConfigurationRow r = new TimingAnalysisConfigurationRow(fam, mes, name, min, max, unit, enabled);
                    rows.Add(new TimingAnalysisConfigurationRowViewModel(r));
                }
            }
            return rows;
        }
        #endregion

    }
}
