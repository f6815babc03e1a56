/*
 * Holds the open project's state as properties of the window: folder and file paths, the project,
 * mzML, RDAM, library and parameter beans, the analysis files and the result tables. Each menu
 * click turns into a call on ChromatogramExtractor, ChromatogramExtractor2 or
 * ChromatogramAnalysisForm with that state. Targeted results live in each file's AnalysisResult
 * and offline results in its AnalysisFileIncludedChromatogram. The first file stands for the whole
 * project when deciding which results exist or whether the project is mzML. ClearProject gives
 * every bean a fresh non-null value before a project is built or opened, and most handlers gate on
 * HasSelection, which warns and returns false. Chromatograms are drawn on Canvas objects from
 * point lists whose column 1 is used as RT and column 3 as intensity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Zenronex.Altevio.RalsaBex;

namespace AppHost
{
    /// <summary>
    /// The main window: the project, its analysis files and results, and the menus that start each process
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Appended to the project folder's own name to name the project file, and used as the
        /// pattern of the open dialog's filter.
        /// </summary>
        private const string ProjectFileExtension = ".mrmprobs";
        /// <summary>
        /// Backing field for IsProcessing, whose setter also switches the window cursor.
        /// </summary>
        private bool isProcessing;
        /// <summary>
        /// Receives the single-file library run. Only Information is copied from the chosen file,
        /// so the run writes into a separate object, and UpdateLibraryProperty later hands that
        /// object to the library.
        /// </summary>
        private AnalysisFileBean libraryReferenceFile;
        /// <summary>
        /// Internal-standard choices for the offline normalization, one entry per listed peak. The
        /// grid is bound to this same collection, so choices made there persist between clicks
        /// until the peak count changes or the results are cleared.
        /// </summary>
        private ObservableCollection<InternalStandardEntry> internalStandardEntries = new ObservableCollection<InternalStandardEntry>();

        public MainWindow()
        {
            InitializeComponent();
            // Registers this window in ApplicationState.
            ApplicationState.MainWindow = this;
            AnalysisFileTypeColumn.ItemsSource = Enum.GetValues(typeof(AnalysisFileType));
            // Only the raw, processed and aligned kinds are offered, and index 1 makes processed
            // the default. The library kind appears only where library paths are built.
            ChromatogramKindComboBox.ItemsSource = new ChromatogramKind[] { ChromatogramKind.raw, ChromatogramKind.processed, ChromatogramKind.aligned };
            ChromatogramKindComboBox.SelectedIndex = 1;
            // The element isotope table is loaded at startup from Resources under the
            // application's base directory.
            MolecularProperty = new MolecularPropertyBean(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "ElementIsotopes.tsv"));
            // Runs after InitializeComponent because ClearProject creates every bean and then
            // clears and rebinds the grids and the combo box. Later handlers can therefore assume
            // non-null state.
            ClearProject();
        }

        public string ProjectFolderPath { get; set; }
        public string ProjectFilePath { get; set; }
        public ProjectPropertyBean CurrentProjectProperty { get; set; }
        public ProjectPropertyBean AnalyzedProjectProperty { get; set; }
        public MzmlPropertyBean CurrentMzmlProperty { get; set; }
        public RdamPropertyBean CurrentRdamProperty { get; set; }
        public ObservableCollection<AnalysisFileBean> AnalysisFileBeanCollection { get; set; }
        public LibraryPropertyBean CurrentLibraryProperty { get; set; }
        public AnalysisParametersBean CurrentAnalysisParameter { get; set; }
        public MolecularPropertyBean MolecularProperty { get; set; }
        public ChromatogramResultSet CurrentChromatogramResultSet { get; set; }
        public DataTable QuantitativeResultTable { get; set; }
        public DataTable NormalizedResultTable { get; set; }
        public PrincipalComponentAnalysisResult PrincipalComponentAnalysisResult { get; set; }
        public bool IsProjectUpdatedFlag { get; set; }
        public bool IsLibraryUpdatedFlag { get; set; }
        public bool IsProjectAnalyzed { get; set; }
        public bool IsCancellationRequested { get; set; }

        public bool IsProcessing
        {
            get { return isProcessing; }
            set
            {
                isProcessing = value;
                // A null cursor drops the window's own override so the default applies again. The
                // wait cursor shows while IsProcessing is true.
                Cursor = value ? Cursors.Wait : null;
            }
        }

        /// <summary>
        /// The analysis files the file navigator lists
        /// </summary>

        /// <summary>
        /// Removes the results of both pipelines from every analysis file
        /// </summary>
        public void ClearProjectResults()
        {
            // Both result stores are emptied on each file: AnalysisResult for the targeted
            // pipeline and AnalysisFileIncludedChromatogram for the offline one.
            for (var i = 0; i < AnalysisFileBeanCollection.Count; i++)
            {
                AnalysisFileBeanCollection[i].AnalysisResult.Clear();
                AnalysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Clear();
            }
            // With IsProjectAnalyzed false, the offline handlers refuse to run until a new
            // extraction.
            IsProjectAnalyzed = false;
            QuantitativeResultTable = null;
            NormalizedResultTable = null;
            QuantitativeResultDataGrid.ItemsSource = null;
            NormalizedResultDataGrid.ItemsSource = null;
            CurrentChromatogramResultSet = null;
            // The internal-standard choices refer to the old peaks, so they are dropped too.
            internalStandardEntries.Clear();
            // CurrentChromatogramResultSet is null by now, so this only empties the chromatogram
            // panel. Because the offline chromatograms are gone, the file view then falls back to
            // listing the library's metabolites.
            RefreshChromatogramViewer();
            RefreshAnalysisFileView();
        }

        /// <summary>
        /// Saves the project when it has a project file, and shows the files and the targeted results again
        /// </summary>
        public void UpdateProjectFiles()
        {
            // A project without a file path, as in a fresh window, is only redrawn and not saved.
            if (!string.IsNullOrEmpty(ProjectFilePath))
            {
                new ChromatogramExtractor().SaveProjectFile(ProjectFilePath);
                // Both flags clear after a save. RedetectLibraryEntry and AddPeak set them just
                // before calling here.
                IsProjectUpdatedFlag = false;
                IsLibraryUpdatedFlag = false;
            }
            RefreshAnalysisFileView();
            // The first file decides whether targeted results exist, and the quantitative table is
            // refilled only then.
            if (AnalysisFileBeanCollection.Count != 0 && AnalysisFileBeanCollection[0].AnalysisResult.Count != 0)
            {
                new ChromatogramExtractor2().FillQuantitativeResultTable(CurrentLibraryProperty, AnalysisFileBeanCollection);
            }
        }

        /// <summary>
        /// Makes the file of the last library run the reference file of the library
        /// </summary>
        public void UpdateLibraryProperty()
        {
            CurrentLibraryProperty.ReferenceAnalysisFileBean = libraryReferenceFile;
        }

        /// <summary>
        /// Shows the analysis files, and the metabolites (targeted) or transitions (offline) to choose from
        /// </summary>
        public void RefreshAnalysisFileView()
        {
            // Setting null first forces the grid to rebind even when the same collection instance
            // is set again, so changed rows show.
            AnalysisFileDataGrid.ItemsSource = null;
            AnalysisFileDataGrid.ItemsSource = AnalysisFileBeanCollection;
            var targets = new List<string>();
            // The first file's offline transitions take priority, and the library's metabolite
            // names are listed only without them. The combo index therefore means a transition
            // index in one case and a metabolite index in the other.
            if (AnalysisFileBeanCollection.Count != 0 && AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count != 0)
            {
                var transitions = AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram;
                for (var i = 0; i < transitions.Count; i++)
                {
                    targets.Add(transitions[i].TransitionName);
                }
            }
            else
            {
                var metabolites = CurrentLibraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
                for (var i = 0; i < metabolites.Count; i++)
                {
                    targets.Add(metabolites[i].MetaboliteName);
                }
            }
            // The old index is kept only while it is still in range. With index 5 selected and 3
            // targets, the selection becomes -1, which means none.
            var selectedIndex = TargetComboBox.SelectedIndex;
            TargetComboBox.ItemsSource = targets;
            TargetComboBox.SelectedIndex = selectedIndex < targets.Count ? selectedIndex : -1;
        }

        /// <summary>
        /// Draws the current chromatogram result set: one graph a targeted view model, or the offline transition
        /// </summary>
        public void RefreshChromatogramViewer()
        {
            ChromatogramPanel.Children.Clear();
            var resultSet = CurrentChromatogramResultSet;
            // Without a result set the panel stays empty.
            if (resultSet == null)
            {
                return;
            }
            if (resultSet.ViewModel != null)
            {
                var viewModel = resultSet.ViewModel;
                // The reference list is copied before the target is appended, so the view model's
                // collection is not changed. The target comes last, so it is drawn over the
                // references.
                var chromatograms = new List<ChromatogramBean>(viewModel.ReferenceChromatogramBeanCollection);
                chromatograms.Add(viewModel.TargetChromatogramBean);
                ChromatogramPanel.Children.Add(CreateChromatogramCanvas(viewModel.TransitionName + "  (" + viewModel.FileName + ")", chromatograms,
                    viewModel.SelectedPeakIndex, 900, 500));
                return;
            }
            // Without a single view model, each view model of the collection gets its own smaller
            // 330 by 220 graph.
            for (var i = 0; i < resultSet.ChromatogramViewModelCollection.Count; i++)
            {
                var viewModel = resultSet.ChromatogramViewModelCollection[i];
                ChromatogramPanel.Children.Add(CreateChromatogramCanvas(viewModel.GraphTitle, new List<ChromatogramBean>(viewModel.ChromatogramBeanCollection),
                    viewModel.SelectedPeakIndex, 330, 220));
            }
        }

        private void NewTargetedProject_Click(object sender, RoutedEventArgs e)
        {
            // Each dialog runs only when the previous one was confirmed. Cancelling any of them
            // leaves a null, and no project is made, so a targeted project requires a library.
            var folderPath = SelectProjectFolder();
            var filePaths = folderPath == null ? null : SelectAnalysisFiles();
            var libraryFilePath = filePaths == null ? null : SelectLibraryFile("Targeted library");
            if (libraryFilePath != null)
            {
                CreateProject(folderPath, filePaths, new ChromatogramExtractor().ReadLibraryFile(libraryFilePath));
            }
        }

        private void NewOfflineProject_Click(object sender, RoutedEventArgs e)
        {
            var folderPath = SelectProjectFolder();
            var filePaths = folderPath == null ? null : SelectAnalysisFiles();
            if (filePaths != null)
            {
                // Cancelling this dialog still makes the project, with an empty
                // LibraryPropertyBean.
                var libraryFilePath = SelectLibraryFile("Offline library (Cancel: no library)");
                CreateProject(folderPath, filePaths, libraryFilePath == null ? new LibraryPropertyBean() : new ChromatogramExtractor().ReadLibraryFile(libraryFilePath));
            }
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "MRMPROBS project (*" + ProjectFileExtension + ")|*" + ProjectFileExtension;
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            // The file is read before ClearProject, so a read that throws leaves the current
            // project in place.
            var project = new ChromatogramExtractor().ReadProjectFile(dialog.FileName);
            ClearProject();
            ProjectFilePath = dialog.FileName;
            ProjectFolderPath = System.IO.Path.GetDirectoryName(dialog.FileName);
            CurrentProjectProperty = project.ProjectProperty;
            CurrentMzmlProperty = project.MzmlProperty;
            CurrentRdamProperty = project.RdamProperty;
            AnalysisFileBeanCollection = project.AnalysisFiles;
            CurrentLibraryProperty = project.LibraryProperty;
            CurrentAnalysisParameter = project.AnalysisParameters;
            // Offline results count as present when the first file has extracted chromatograms.
            // Targeted results need no flag because they are checked through AnalysisResult.
            IsProjectAnalyzed = AnalysisFileBeanCollection.Count != 0 && AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count != 0;
            // Saves the project straight back to the opened file and redraws it.
            UpdateProjectFiles();
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            UpdateProjectFiles();
        }

        private void RunTargetedAnalysis_Click(object sender, RoutedEventArgs e)
        {
            if (!HasProject())
            {
                return;
            }
            var extractor = new ChromatogramExtractor2();
            var projectProperty = CurrentProjectProperty;
            // Metabolite-name keys are refused for mzML projects, and every other setting passes.
            if (!HasSelection(!IsMzmlProject() || !projectProperty.UseMetaboliteNameKeys, "Metabolite-name keys need RDAM files."))
            {
                return;
            }
            // Old results of both pipelines are cleared before the run starts.
            ClearProjectResults();
            IsProcessing = true;
            // The branches are tried in order. mzML runs by transition keys, then by chromatogram
            // indexes, otherwise by spectra. RDAM runs by spectra when UseSpectrumData is set,
            // otherwise by function. CreateProject sets at most one of these flags.
            if (IsMzmlProject() && projectProperty.UseTransitionKeys)
            {
                extractor.StartMzmlTransitionKeyAnalysis(ProjectFolderPath, projectProperty, CurrentMzmlProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
            else if (IsMzmlProject() && projectProperty.UseChromatogramIndexes)
            {
                extractor.StartMzmlChromatogramIndexAnalysis(ProjectFolderPath, projectProperty, CurrentMzmlProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
            else if (IsMzmlProject())
            {
                extractor.StartMzmlSpectrumAnalysis(ProjectFolderPath, projectProperty, CurrentMzmlProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
            else if (projectProperty.UseSpectrumData)
            {
                extractor.StartRdamSpectrumAnalysis(ProjectFolderPath, projectProperty, CurrentRdamProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
            else
            {
                extractor.StartRdamFunctionAnalysis(ProjectFolderPath, projectProperty, CurrentRdamProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
        }

        private void LibraryFromReferenceFile_Click(object sender, RoutedEventArgs e)
        {
            var selectedFile = AnalysisFileDataGrid.SelectedItem as AnalysisFileBean;
            // HasProject is checked first and the || stops there on failure, so IsMzmlProject
            // below always finds a first file.
            if (!HasProject() || !HasSelection(selectedFile != null, "Select the reference file in the analysis file list."))
            {
                return;
            }
            // A new bean is used, so the library run does not touch the listed file's own results.
            libraryReferenceFile = new AnalysisFileBean();
            libraryReferenceFile.Information = selectedFile.Information;
            IsProcessing = true;
            var extractor = new ChromatogramExtractor2();
            if (IsMzmlProject())
            {
                extractor.StartSingleFileMzml(ProjectFolderPath, libraryReferenceFile, CurrentProjectProperty, CurrentMzmlProperty, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
            else
            {
                extractor.StartSingleFileRdam(ProjectFolderPath, libraryReferenceFile, CurrentProjectProperty, CurrentRdamProperty, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
        }

        private void TargetedParameters_Click(object sender, RoutedEventArgs e)
        {
            // Parameters can be changed only once results of the matching pipeline exist.
            if (HasTargetedResults())
            {
                ShowParameterDialog(false);
            }
        }

        private void OfflineParameters_Click(object sender, RoutedEventArgs e)
        {
            if (HasOfflineResults())
            {
                ShowParameterDialog(true);
            }
        }

        private void RedetectLibraryEntry_Click(object sender, RoutedEventArgs e)
        {
            // The combo index is used as an index into the library's metabolite collection.
            var index = TargetComboBox.SelectedIndex;
            var referenceFile = CurrentLibraryProperty.ReferenceAnalysisFileBean;
            if (!HasSelection(index >= 0 && referenceFile != null, "Make the library from a reference file, then select a metabolite."))
            {
                return;
            }
            var metabolite = CurrentLibraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[index];
            // The path is the project folder, then library, then processed, then a file name built
            // from the metabolite name, its ID and the processed kind, joined by StringTable
            // strings.
            var filePath = GetProjectPath(ChromatogramKind.library.ToString(), ChromatogramKind.processed.ToString(), metabolite.MetaboliteName +
                StringTable.GetString(-421171400) + metabolite.MetaboliteID.ToString() + StringTable.GetString(-421175069) + ChromatogramKind.processed.ToString());
            new ChromatogramExtractor2().InsertQuantitativeInformation(index, filePath, CurrentLibraryProperty, referenceFile.AnalysisResult);
            // When the project has a file, UpdateProjectFiles saves it and clears this flag again.
            IsLibraryUpdatedFlag = true;
            UpdateProjectFiles();
        }

        /// <summary>
        /// Adds the peak of the RT range on the processed chromatogram of the selected file and metabolite, scored as ScorePeakAreas scores, and selects it
        /// </summary>
        private void AddPeak_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf returns -1 when nothing is selected or the item is not a file, and that
            // fails the check below.
            var fileIndex = AnalysisFileBeanCollection.IndexOf(AnalysisFileDataGrid.SelectedItem as AnalysisFileBean);
            var metaboliteIndex = TargetComboBox.SelectedIndex;
            double rtBegin;
            double rtEnd;
            // The non-short-circuit & runs both parses, so rtEnd is definitely assigned for use
            // below even when the first parse fails.
            var hasRange = double.TryParse(RtBeginTextBox.Text, out rtBegin) & double.TryParse(RtEndTextBox.Text, out rtEnd);
            // && short-circuits, so AnalysisFileBeanCollection[fileIndex] is read only when
            // fileIndex is valid.
            if (!HasSelection(hasRange && fileIndex >= 0 && metaboliteIndex >= 0 && AnalysisFileBeanCollection[fileIndex].AnalysisResult.Count != 0,
                "Select a file and a metabolite of the targeted results, and give the RT range."))
            {
                return;
            }
            // The combo's metabolite index doubles as the index into this file's AnalysisResult.
            var result = AnalysisFileBeanCollection[fileIndex].AnalysisResult[metaboliteIndex];
            var filePath = GetProjectPath(ChromatogramKind.processed.ToString(), result.MetaboliteName + StringTable.GetString(-421171400) + result.MetaboliteID.ToString(),
                result.FileName + StringTable.GetString(-421171400) + result.FileId.ToString() + StringTable.GetString(-421175069) + ChromatogramKind.processed.ToString());
            // Each chromatogram is a list of points; column 1 is compared with the RT range and
            // column 3 is read as intensity.
            var chromatograms = new ChromatogramExtractor().ReadChromatogramFile(filePath);
            var target = chromatograms[result.TargetTransitionIndex];
            var left = -1;
            var right = -1;
            // left becomes the first point and right the last point whose RT lies in the range.
            // With points at RT 1.0, 1.1 and so on up to 2.0, and a range of 1.25 to 1.65, left is
            // 3 and right is 6.
            for (var i = 0; i < target.Count; i++)
            {
                if (target[i][1] >= rtBegin && target[i][1] <= rtEnd)
                {
                    left = left < 0 ? i : left;
                    right = i;
                }
            }
            // At least three points must lie between the edges. When no point matched, both
            // indexes stay -1 and their difference of 0 fails.
            if (!HasSelection(right - left >= 2, "The RT range holds too few points of the chromatogram."))
            {
                return;
            }
            var peak = new PeakDetection().GetPeakInformation(target, left, right);
            // The array starts with 0, followed by the detected peak's edges, top, areas and shape
            // values in a fixed order, and is passed to AddPeakArea unchanged.
            var peakInformation = new double[] { 0, peak.ScanNumAtLeftPeakEdge, peak.RtAtLeftPeakEdge, peak.IntensityAtLeftPeakEdge, peak.ScanNumAtRightPeakEdge,
                peak.RtAtRightPeakEdge, peak.IntensityAtRightPeakEdge, peak.ScanNumAtPeakTop, peak.RtAtPeakTop, peak.IntensityAtPeakTop, peak.AreaAboveZero,
                peak.AreaAboveBaseline, peak.PeakPureValue, peak.ShapnessValue, peak.GaussianSimilarityValue, peak.IdealSlopeValue, peak.BasePeakValue, peak.SymmetryValue };
            // Neighbour transitions are cut 10 points wider on each side than the target.
            var margin = 10;
            var targetIntensities = new List<double>();
            var neighbourChromatograms = new List<List<double>>();
            var peakTopIntensities = new List<double>();
            var isSameLength = true;
            // Neighbour data is collected only when all chromatograms share one length, so one
            // index means the same scan in each of them.
            for (var j = 0; j < chromatograms.Count - 1; j++)
            {
                isSameLength = isSameLength && chromatograms[j].Count == chromatograms[j + 1].Count;
            }
            // With one chromatogram or unequal lengths this loop never runs, and all three lists
            // stay empty.
            for (var j = 0; j < chromatograms.Count && chromatograms.Count != 1 && isSameLength; j++)
            {
                // Records each transition's intensity at the new peak's top scan, using the scan
                // number as the point index.
                peakTopIntensities.Add(chromatograms[j][peak.ScanNumAtPeakTop][3]);
                var intensities = j == result.TargetTransitionIndex ? targetIntensities : new List<double>();
                var edge = j == result.TargetTransitionIndex ? 0 : margin;
                // The target takes exactly left to right; the others take left-10 to right+10,
                // with 0 outside the chromatogram. For left 3 and right 6, a neighbour spans -7 to
                // 16, which is 24 values, the first 7 of them 0.
                for (var k = left - edge; k <= right + edge; k++)
                {
                    intensities.Add(k < 0 || k >= chromatograms[0].Count ? 0.0 : chromatograms[j][k][3]);
                }
                if (j != result.TargetTransitionIndex)
                {
                    neighbourChromatograms.Add(intensities);
                }
            }
            // The returned collection replaces the old one.
            result.PeakAreaBeanCollection = new ChromatogramExtractor2().AddPeakArea(peakInformation, result.PeakAreaBeanCollection, metaboliteIndex, result.TargetTransitionIndex,
                margin, targetIntensities, neighbourChromatograms, peakTopIntensities, true);
            // The added peak is found again by its edge scans. If several peaks match, the last
            // one wins; if none matches, the selection and the value stay as they were.
            for (var i = 0; i < result.PeakAreaBeanCollection.Count; i++)
            {
                if (result.PeakAreaBeanCollection[i].ScanNumberAtLeftPeakEdge == left && result.PeakAreaBeanCollection[i].ScanNumberAtRightPeakEdge == right)
                {
                    result.SelectedPeakIndex = i;
                    // The peak-top intensity becomes the quantification value.
                    result.QuantificationValue = result.PeakAreaBeanCollection[i].IntensityAtPeakTop;
                }
            }
            IsProjectUpdatedFlag = true;
            UpdateProjectFiles();
            // Redraws every file's processed chromatogram of this metabolite so the new peak
            // shows.
            ShowChromatograms(new ChromatogramExtractor2().BuildChromatogramViewModels(ProjectFolderPath, AnalysisMode.MetaboliteView, metaboliteIndex,
                ChromatogramKind.processed, AnalysisFileBeanCollection, CurrentLibraryProperty));
        }

        private void FinalValues_Click(object sender, RoutedEventArgs e)
        {
            if (!HasTargetedResults())
            {
                return;
            }
            new ChromatogramExtractor2().UpdateFinalRawValues();
            MessageBox.Show(this, "The final values are set; choose a normalization.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void FinalValuesWithGapFilling_Click(object sender, RoutedEventArgs e)
        {
            if (!HasTargetedResults())
            {
                return;
            }
            new ChromatogramExtractor2().ApplyFinalValuesWithGapFilling();
            MessageBox.Show(this, "The final values are set, missing peaks filled at the average peak top; choose a normalization.", "Information",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void NoNormalization_Click(object sender, RoutedEventArgs e)
        {
            // The final values are copied unchanged into the normalized ones.
            var extractor = new ChromatogramExtractor2();
            extractor.CopyFinalToNormalized();
            ShowNormalizedResults(extractor);
        }

        private void InternalStandardNormalization_Click(object sender, RoutedEventArgs e)
        {
            var extractor = new ChromatogramExtractor2();
            // The results show only when the normalization reports success.
            if (extractor.NormalizeByInternalStandards())
            {
                ShowNormalizedResults(extractor);
            }
        }

        private void QcLowessNormalization_Click(object sender, RoutedEventArgs e)
        {
            var extractor = new ChromatogramExtractor2();
            if (extractor.RunQcLowessNormalization())
            {
                ShowNormalizedResults(extractor);
            }
        }

        private void TargetedPca_Click(object sender, RoutedEventArgs e)
        {
            // The PCA needs normalized values. Its three settings come from text boxes, and any
            // text that does not parse counts as 0.
            if (HasSelection(NormalizedResultTable != null, "Normalize the values first."))
            {
                new ChromatogramExtractor2().RunPrincipalComponentAnalysis(ReadInteger(ComponentCountTextBox), ReadInteger(NormalizingMethodTextBox), ReadInteger(ScalingMethodTextBox));
                // Draws whatever PrincipalComponentAnalysisResult holds after the run.
                ShowPrincipalComponentAnalysis();
            }
        }

        private void RunOfflineExtraction_Click(object sender, RoutedEventArgs e)
        {
            if (!HasProject())
            {
                return;
            }
            // Old results of both pipelines are cleared, as the targeted run does.
            ClearProjectResults();
            IsProcessing = true;
            if (IsMzmlProject())
            {
                new ChromatogramAnalysisForm().StartMzmlExtraction(ProjectFolderPath, CurrentProjectProperty, CurrentMzmlProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
            else
            {
                new ChromatogramAnalysisForm().StartRdamExtraction(ProjectFolderPath, CurrentProjectProperty, CurrentRdamProperty, AnalysisFileBeanCollection, CurrentLibraryProperty, CurrentAnalysisParameter);
            }
        }

        private void IsotopeCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (!HasOfflineResults())
            {
                return;
            }
            new ChromatogramAnalysisForm().CalculateCorrectedIntensities(AnalysisFileBeanCollection, CurrentLibraryProperty);
            // Corrected values go to the quantitative grid, not the normalized one.
            ShowOfflineValues(QuantitativeResultDataGrid, false);
            QuantitativeResultTab.IsSelected = true;
        }

        private void ResetIsotopeCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (!HasOfflineResults())
            {
                return;
            }
            new ChromatogramAnalysisForm().ResetCorrectedIntensities(AnalysisFileBeanCollection);
            ShowOfflineValues(QuantitativeResultDataGrid, false);
            QuantitativeResultTab.IsSelected = true;
        }

        /// <summary>
        /// Lists the peaks for the internal standard choice, then normalizes once every peak has its internal standard
        /// </summary>
        private void OfflineInternalStandardNormalization_Click(object sender, RoutedEventArgs e)
        {
            if (!HasOfflineResults())
            {
                return;
            }
            var form = new ChromatogramAnalysisForm();
            // Peak names come from the first file only, in transition then peak order. They are
            // the same names ShowOfflineValues uses as column headers.
            var transitions = AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram;
            var peakNames = new List<string>();
            for (var i = 0; i < transitions.Count; i++)
            {
                for (var j = 0; j < transitions[i].PeakAreaBeanCollection.Count; j++)
                {
                    peakNames.Add(GetOfflinePeakName(transitions[i], i, j));
                }
            }
            // Entries are rebuilt only when the peak count changed, so earlier choices survive
            // repeated clicks.
            if (internalStandardEntries.Count != peakNames.Count)
            {
                internalStandardEntries.Clear();
                for (var i = 0; i < peakNames.Count; i++)
                {
                    var entry = new InternalStandardEntry();
                    entry.PeakName = peakNames[i];
                    internalStandardEntries.Add(entry);
                }
            }
            InternalStandardDataGrid.ItemsSource = internalStandardEntries;
            // Without an internal standard, the tab is brought forward for the choice, and a
            // second click then normalizes.
            if (!form.InternalStandardExists(internalStandardEntries))
            {
                InternalStandardTab.IsSelected = true;
                return;
            }
            form.ApplyInternalStandardNormalization(internalStandardEntries, AnalysisFileBeanCollection);
            ShowOfflineValues(NormalizedResultDataGrid, true);
        }

        private void OfflineNoNormalization_Click(object sender, RoutedEventArgs e)
        {
            if (!HasOfflineResults())
            {
                return;
            }
            new ChromatogramAnalysisForm().CopyCorrectedToNormalized(AnalysisFileBeanCollection);
            ShowOfflineValues(NormalizedResultDataGrid, true);
        }

        private void OfflineLowessNormalization_Click(object sender, RoutedEventArgs e)
        {
            if (!HasOfflineResults())
            {
                return;
            }
            var form = new ChromatogramAnalysisForm();
            // Normalization runs only when the files pass ValidateAnalysisFiles.
            if (form.ValidateAnalysisFiles(AnalysisFileBeanCollection))
            {
                form.ApplyLowessNormalization(AnalysisFileBeanCollection);
                ShowOfflineValues(NormalizedResultDataGrid, true);
            }
        }

        private void OfflinePca_Click(object sender, RoutedEventArgs e)
        {
            if (!HasOfflineResults())
            {
                return;
            }
            new ChromatogramAnalysisForm().RunPrincipalComponentAnalysis(ReadInteger(ComponentCountTextBox), ReadInteger(NormalizingMethodTextBox), ReadInteger(ScalingMethodTextBox));
            ShowPrincipalComponentAnalysis();
        }

        private void ViewMetaboliteChromatograms_Click(object sender, RoutedEventArgs e)
        {
            // && short-circuits, so at most one warning shows.
            if (HasTargetedResults() && HasTargetedKind() && HasSelection(TargetComboBox.SelectedIndex >= 0, "Select a metabolite."))
            {
                // The combo index picks the metabolite, and the kind comes from the kind combo.
                ShowChromatograms(new ChromatogramExtractor2().BuildChromatogramViewModels(ProjectFolderPath, AnalysisMode.MetaboliteView, TargetComboBox.SelectedIndex,
                    (ChromatogramKind)ChromatogramKindComboBox.SelectedItem, AnalysisFileBeanCollection, CurrentLibraryProperty));
            }
        }

        private void ViewFileChromatograms_Click(object sender, RoutedEventArgs e)
        {
            var fileIndex = AnalysisFileBeanCollection.IndexOf(AnalysisFileDataGrid.SelectedItem as AnalysisFileBean);
            // The aligned kind is refused for the targeted views.
            if (HasTargetedResults() && HasTargetedKind() && HasSelection(fileIndex >= 0, "Select a file in the analysis file list."))
            {
                ShowChromatograms(new ChromatogramExtractor2().BuildChromatogramViewModels(ProjectFolderPath, AnalysisMode.FileView, fileIndex,
                    (ChromatogramKind)ChromatogramKindComboBox.SelectedItem, AnalysisFileBeanCollection, CurrentLibraryProperty));
            }
        }

        private void ViewLibraryChromatograms_Click(object sender, RoutedEventArgs e)
        {
            var referenceFile = CurrentLibraryProperty.ReferenceAnalysisFileBean;
            if (HasSelection(referenceFile != null, "Make the library from a reference file first."))
            {
                // Library graphs are read from the project's library/processed folder for the
                // reference file.
                ShowChromatograms(new ChromatogramExtractor2().BuildLibraryChromatogramViewModels(GetProjectPath(ChromatogramKind.library.ToString(),
                    ChromatogramKind.processed.ToString()), referenceFile, CurrentLibraryProperty));
            }
        }

        private void ViewTransitionChromatograms_Click(object sender, RoutedEventArgs e)
        {
            // Here the combo index is a transition index. This view accepts every offered kind,
            // aligned included.
            if (HasSelection(IsProjectAnalyzed && TargetComboBox.SelectedIndex >= 0, "Run the offline extraction, then select a transition."))
            {
                ShowChromatograms(new ChromatogramAnalysisForm().CreateChromatogramViewModels(ProjectFolderPath, (ChromatogramKind)ChromatogramKindComboBox.SelectedItem,
                    AnalysisFileBeanCollection, TargetComboBox.SelectedIndex));
            }
        }

        private void ShowChromatograms(ChromatogramResultSet resultSet)
        {
            // The set is stored so that RefreshChromatogramViewer, which ClearProjectResults also
            // calls, can redraw it.
            CurrentChromatogramResultSet = resultSet;
            RefreshChromatogramViewer();
            ChromatogramTab.IsSelected = true;
        }

        private void ShowParameterDialog(bool offline)
        {
            var parameterDialogProcess = ApplicationState.GetInstance().GetParameterDialogProcess();
            // Exactly one of the two flags is true, marking the targeted or the offline use for
            // the shared dialog process.
            parameterDialogProcess.IsUsedMRMPROBSReanalysis = !offline;
            parameterDialogProcess.IsUsedOfflineMRMPROBSProcess = offline;
            // The dialog is modal, so this call returns only when it closes.
            new AnalysisParameterSettingWindow(this).ShowDialog();
        }

        private void ShowNormalizedResults(ChromatogramExtractor2 extractor)
        {
            // Fills the table from the library and the files before switching to its tab.
            extractor.FillNormalizedResultTable(CurrentLibraryProperty, AnalysisFileBeanCollection);
            NormalizedResultTab.IsSelected = true;
        }

        /// <summary>
        /// Shows the isotope-corrected or the normalized intensity of every offline peak, one row a file
        /// </summary>
        private void ShowOfflineValues(DataGrid dataGrid, bool normalized)
        {
            var table = new DataTable();
            // The first column holds the file name, and its header text comes from StringTable.
            table.Columns.Add(StringTable.GetString(-421170977), typeof(string));
            // The columns follow the first file's transitions and peaks.
            var transitions = AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram;
            for (var i = 0; i < transitions.Count; i++)
            {
                for (var j = 0; j < transitions[i].PeakAreaBeanCollection.Count; j++)
                {
                    table.Columns.Add(GetOfflinePeakName(transitions[i], i, j), typeof(double));
                }
            }
            for (var i = 0; i < AnalysisFileBeanCollection.Count; i++)
            {
                var row = table.NewRow();
                row[0] = AnalysisFileBeanCollection[i].Information.AnalysisFileName;
                var columnIndex = 1;
                var fileTransitions = AnalysisFileBeanCollection[i].AnalysisFileIncludedChromatogram;
                for (var j = 0; j < fileTransitions.Count; j++)
                {
                    // The columnIndex bound stops a file with more peaks than the first file from
                    // writing past the last column. A file with fewer peaks leaves its last cells
                    // empty.
                    for (var k = 0; k < fileTransitions[j].PeakAreaBeanCollection.Count && columnIndex < table.Columns.Count; k++)
                    {
                        var peak = fileTransitions[j].PeakAreaBeanCollection[k];
                        row[columnIndex] = normalized ? peak.NormalizedIntensity : peak.IsotopeCorrectedValue;
                        columnIndex++;
                    }
                }
                table.Rows.Add(row);
            }
            // DefaultView binds the table's rows to the grid.
            dataGrid.ItemsSource = table.DefaultView;
            (normalized ? NormalizedResultTab : QuantitativeResultTab).IsSelected = true;
        }

        private string GetOfflinePeakName(DifferencialAnalysisQuantitativeInformationBean transition, int transitionIndex, int peakIndex)
        {
            var peak = transition.PeakAreaBeanCollection[peakIndex];
            // For transition 2, peak 0, annotated name A, transition B and top RT 5.126, the
            // result is "T2 P0 A B RT 5,13". Every '.' in the whole string, names included,
            // becomes ','. The T and P indexes keep the names unique, as DataTable column names
            // must be.
            return ("T" + transitionIndex.ToString() + " P" + peakIndex.ToString() + " " + peak.AnnotatedName + " " + transition.TransitionName + " RT " +
                Math.Round((double)peak.RtAtPeakTop, 2).ToString(CultureInfo.InvariantCulture)).Replace('.', ',');
        }

        /// <summary>
        /// Score plot of the first two components, coloured by class, with the explained variance
        /// </summary>
        private void ShowPrincipalComponentAnalysis()
        {
            PcaCanvas.Children.Clear();
            var result = PrincipalComponentAnalysisResult;
            if (result == null)
            {
                return;
            }
            var scores = result.ScoreMatrix;
            // With a single component, the plot shows PC1 against itself.
            var yComponent = scores.GetLength(1) > 1 ? 1 : 0;
            var contribution = "Explained variance:";
            for (var i = 0; i < result.ContributionCollection.Length; i++)
            {
                // Each component's contribution is printed rounded to one decimal.
                contribution += "  PC" + (i + 1).ToString() + " " + Math.Round(result.ContributionCollection[i], 1).ToString() + "%";
            }
            PcaContributionTextBlock.Text = contribution + "   (score plot: PC1 against PC" + (yComponent + 1).ToString() + ")";
            // The score ranges along both plotted axes set the scaling.
            var minimumX = double.MaxValue;
            var maximumX = double.MinValue;
            var minimumY = double.MaxValue;
            var maximumY = double.MinValue;
            for (var i = 0; i < scores.GetLength(0); i++)
            {
                minimumX = Math.Min(minimumX, scores[i, 0]);
                maximumX = Math.Max(maximumX, scores[i, 0]);
                minimumY = Math.Min(minimumY, scores[i, yComponent]);
                maximumY = Math.Max(maximumY, scores[i, yComponent]);
            }
            for (var i = 0; i < scores.GetLength(0); i++)
            {
                // X runs from 20 to Width-120, leaving room for labels on the right; for Width
                // 600, the smallest score lands at 20 and the largest at 480. The 1e-12 floor
                // avoids division by zero when all scores are equal and puts every point at the
                // left.
                var x = 20 + (PcaCanvas.Width - 140) * (scores[i, 0] - minimumX) / Math.Max(maximumX - minimumX, 1e-12);
                // Y is flipped so larger scores sit higher, with a margin of 20 at the top and
                // bottom.
                var y = PcaCanvas.Height - 20 - (PcaCanvas.Height - 40) * (scores[i, yComponent] - minimumY) / Math.Max(maximumY - minimumY, 1e-12);
                var point = new Ellipse();
                point.Width = 8;
                point.Height = 8;
                // The colour and name lists are read with the same index as the score rows, so
                // each needs one entry per row.
                point.Fill = result.SampleBrushCollection[i];
                // Subtracting half the dot's size centres the 8 by 8 dot on the point.
                Canvas.SetLeft(point, x - 4);
                Canvas.SetTop(point, y - 4);
                PcaCanvas.Children.Add(point);
                var label = new TextBlock();
                label.Text = result.SampleNameCollection[i];
                label.FontSize = 10;
                Canvas.SetLeft(label, x + 6);
                Canvas.SetTop(label, y - 7);
                PcaCanvas.Children.Add(label);
            }
            PcaTab.IsSelected = true;
        }

        /// <summary>
        /// One graph of chromatogram lines, the peaks of a line outlined and the selected peak filled
        /// </summary>
        private Canvas CreateChromatogramCanvas(string title, List<ChromatogramBean> chromatograms, int selectedPeakIndex, double width, double height)
        {
            var canvas = new Canvas();
            canvas.Width = width;
            canvas.Height = height;
            canvas.Background = Brushes.White;
            canvas.Margin = new Thickness(4);
            canvas.ClipToBounds = true;
            var minimumRt = double.MaxValue;
            var maximumRt = double.MinValue;
            // Starting at 1.0 keeps the intensity divisor at 1 or more, so an all-zero
            // chromatogram draws flat along the bottom.
            var maximumIntensity = 1.0;
            for (var i = 0; i < chromatograms.Count; i++)
            {
                var points = chromatograms[i].ChromatogramDataPointCollection;
                for (var j = 0; j < points.Count; j++)
                {
                    minimumRt = Math.Min(minimumRt, points[j][1]);
                    maximumRt = Math.Max(maximumRt, points[j][1]);
                    maximumIntensity = Math.Max(maximumIntensity, points[j][3]);
                }
            }
            // The 1e-6 floor stops a chromatogram with a single RT from dividing by zero.
            var rtRange = Math.Max(maximumRt - minimumRt, 1e-6);
            for (var i = 0; i < chromatograms.Count; i++)
            {
                var points = chromatograms[i].ChromatogramDataPointCollection;
                var line = new Polyline();
                line.Stroke = chromatograms[i].DisplayBrush;
                line.StrokeThickness = chromatograms[i].LineThickness;
                for (var j = 0; j < points.Count; j++)
                {
                    // RT maps linearly across the width. Intensity uses height-20, so the top 20
                    // units stay free for the title; for height 220 and an intensity half the
                    // maximum, y is 220 - 200 × 0.5 = 120.
                    line.Points.Add(new Point(width * (points[j][1] - minimumRt) / rtRange, height - (height - 20) * points[j][3] / maximumIntensity));
                }
                canvas.Children.Add(line);
                var peaks = chromatograms[i].PeakAreaBeanCollection;
                // A null peak collection draws no areas.
                for (var j = 0; peaks != null && j < peaks.Count; j++)
                {
                    var area = new Polygon();
                    area.Stroke = chromatograms[i].DisplayBrush;
                    area.StrokeThickness = 0.5;
                    // The index is compared on every line, so the j-th peak of each chromatogram
                    // in the graph is filled.
                    if (j == selectedPeakIndex)
                    {
                        area.Fill = new SolidColorBrush(Color.FromArgb(90, 255, 140, 0));
                    }
                    // The outline follows the points from the left edge scan to the right edge
                    // scan, clamped to the point count. It then closes along the bottom at the
                    // edge RTs.
                    for (var k = peaks[j].ScanNumberAtLeftPeakEdge; k <= peaks[j].ScanNumberAtRightPeakEdge && k < points.Count; k++)
                    {
                        area.Points.Add(new Point(width * (points[k][1] - minimumRt) / rtRange, height - (height - 20) * points[k][3] / maximumIntensity));
                    }
                    area.Points.Add(new Point(width * (peaks[j].RtAtRightPeakEdge - minimumRt) / rtRange, height));
                    area.Points.Add(new Point(width * (peaks[j].RtAtLeftPeakEdge - minimumRt) / rtRange, height));
                    canvas.Children.Add(area);
                }
            }
            var titleBlock = new TextBlock();
            // The title shows the RT range and the intensity maximum used for the scaling.
            titleBlock.Text = title + "   RT " + Math.Round(minimumRt, 2).ToString() + " - " + Math.Round(maximumRt, 2).ToString() + " min, max " + Math.Round(maximumIntensity).ToString();
            titleBlock.FontSize = 11;
            canvas.Children.Add(titleBlock);
            return canvas;
        }

        private void CreateProject(string folderPath, string[] filePaths, LibraryPropertyBean libraryProperty)
        {
            // Starts from fresh beans so nothing of the previous project remains.
            ClearProject();
            ProjectFolderPath = folderPath;
            // The project file sits in the folder and is named after it, so a folder named Run1
            // gives Run1.mrmprobs.
            ProjectFilePath = System.IO.Path.Combine(folderPath, System.IO.Path.GetFileName(folderPath) + ProjectFileExtension);
            // Combo indexes 0 to 3 each set one flag, and any other index leaves all four false.
            CurrentProjectProperty.UseTransitionKeys = ExtractionComboBox.SelectedIndex == 0;
            CurrentProjectProperty.UseChromatogramIndexes = ExtractionComboBox.SelectedIndex == 1;
            CurrentProjectProperty.UseSpectrumData = ExtractionComboBox.SelectedIndex == 2;
            CurrentProjectProperty.UseMetaboliteNameKeys = ExtractionComboBox.SelectedIndex == 3;
            CurrentLibraryProperty = libraryProperty;
            var extractor = new ChromatogramExtractor();
            // Only the first file decides mzML or RDAM handling for the whole set.
            if (IsMzmlFile(filePaths[0]))
            {
                AnalysisFileBeanCollection = extractor.CreateMzmlProject(filePaths, CurrentProjectProperty, CurrentMzmlProperty, CurrentLibraryProperty);
            }
            else
            {
                AnalysisFileBeanCollection = extractor.CreateRdamProject(filePaths, CurrentProjectProperty, CurrentRdamProperty);
            }
            // Saves the new project file and shows it.
            UpdateProjectFiles();
        }

        private void ClearProject()
        {
            // ClearProjectResults, called last, reads the file collection and the library bean
            // created above.
            ProjectFolderPath = null;
            ProjectFilePath = null;
            CurrentProjectProperty = new ProjectPropertyBean();
            CurrentMzmlProperty = new MzmlPropertyBean();
            CurrentRdamProperty = new RdamPropertyBean();
            AnalysisFileBeanCollection = new ObservableCollection<AnalysisFileBean>();
            CurrentLibraryProperty = new LibraryPropertyBean();
            CurrentAnalysisParameter = new AnalysisParametersBean();
            PrincipalComponentAnalysisResult = null;
            ClearProjectResults();
        }

        private string SelectProjectFolder()
        {
            var dialog = new OpenFolderDialog();
            dialog.Title = "Project folder";
            // null means the dialog was cancelled, and callers use it to stop.
            return dialog.ShowDialog(this) == true ? dialog.FolderName : null;
        }

        private string[] SelectAnalysisFiles()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "Analysis files";
            dialog.Multiselect = true;
            dialog.Filter = "mzML or RDAM files (*.mzML;*.rdam)|*.mzML;*.rdam|All files|*.*";
            return dialog.ShowDialog(this) == true ? dialog.FileNames : null;
        }

        private string SelectLibraryFile(string title)
        {
            var dialog = new OpenFileDialog();
            dialog.Title = title;
            dialog.Filter = "Library (*.txt;*.tsv)|*.txt;*.tsv|All files|*.*";
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The path of the given folders and file under the project folder
        /// </summary>
        private string GetProjectPath(params string[] names)
        {
            var path = ProjectFolderPath;
            for (var i = 0; i < names.Length; i++)
            {
                // Each name is appended after a StringTable string, so with no names the project
                // folder itself is returned.
                path += StringTable.GetString(-421173489) + names[i];
            }
            return path;
        }

        private bool IsMzmlProject()
        {
            // Only the first file's path is checked, so the collection must not be empty.
            return IsMzmlFile(AnalysisFileBeanCollection[0].Information.AnalysisFilePath);
        }

        private bool IsMzmlFile(string filePath)
        {
            // The extension is compared case-insensitively, so .mzML and .MZML both match.
            return System.IO.Path.GetExtension(filePath).ToLowerInvariant() == ".mzml";
        }

        private bool HasProject()
        {
            return HasSelection(AnalysisFileBeanCollection.Count != 0, "Make or open a project first.");
        }

        private bool HasTargetedResults()
        {
            return HasSelection(AnalysisFileBeanCollection.Count != 0 && AnalysisFileBeanCollection[0].AnalysisResult.Count != 0, "Run the targeted analysis first.");
        }

        private bool HasTargetedKind()
        {
            // Refuses the aligned kind for the targeted views.
            return HasSelection((ChromatogramKind)ChromatogramKindComboBox.SelectedItem != ChromatogramKind.aligned, "The aligned chromatograms belong to the offline extraction.");
        }

        private bool HasOfflineResults()
        {
            // Offline results are signalled by IsProjectAnalyzed alone.
            return HasSelection(IsProjectAnalyzed, "Run the offline extraction first.");
        }

        private bool HasSelection(bool condition, string message)
        {
            // A false condition shows the message in a warning box. The condition is returned so
            // callers can chain checks with &&.
            if (!condition)
            {
                MessageBox.Show(this, message, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return condition;
        }

        private int ReadInteger(TextBox textBox)
        {
            int value;
            // Text that is not an integer reads as 0.
            return int.TryParse(textBox.Text, out value) ? value : 0;
        }
    }
}
