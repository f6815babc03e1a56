/*
 * Runs MRM chromatogram extraction and peak picking for a project on background workers, then
 * turns the stored results into tables, normalized values and a PCA input. Each Start method shows
 * a progress window, disables the main window and hands a six-slot object array to a DoWork
 * handler. The handler extracts one chromatogram set per file and metabolite from RDAM or mzML
 * data, writes raw and smoothed copies to disk, then reopens the processed files per metabolite to
 * detect, score and select peaks, optionally after warping every file onto a reference file. The
 * RunWorkerCompleted handlers re-enable the main window and publish results through the shared
 * application state. Separate public calls fill gaps, normalize by internal standards or QC
 * trends, and build view models and PCA matrices from the stored records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Reifycs.RDAM;
using Zenronex.Altevio.RalsaBex;

/// <summary>
/// Holds one BackgroundWorker and one progress window at a time in fields; each Start method
/// replaces them, and every handler reads them back from those fields, so a run's handlers always
/// act on whichever worker and window were created last.
/// </summary>
public sealed class ChromatogramExtractor2
{
    /// <summary>
    /// Worker for the current run; the DoWork handlers call ReportProgress through this field
    /// rather than through their sender argument.
    /// </summary>
    private BackgroundWorker backgroundWorker;
    /// <summary>
    /// Progress window for the re-extraction and single-file runs, which show only one bar,
    /// ExtractionProgressBar.
    /// </summary>
    private AppHost.ChromatogramProgressWindow chromatogramProgressWindow;
    /// <summary>
    /// Progress window for the batch runs: MainProgressBar tracks the current phase from 0 to 100
    /// and AnalysisProgressBar the whole run.
    /// </summary>
    private AppHost.ProcessProgressWindow processProgressWindow;
    /// <summary>
    /// Overall increment per file for the spectrum runs, set to 100 divided by the file count, so 4
    /// files give 25 per file; the spectrum ProgressChanged handlers set it to 0 once the overall
    /// bar reaches 100.
    /// </summary>
    private double progressStep;

    /// <summary>
    /// Palette indexed by position: ReadChromatogramBeans gives entry 0 to the target transition
    /// and the following entries to the other transitions in order, and
    /// RunPrincipalComponentAnalysis advances one entry per sample class.
    /// </summary>
    private SolidColorBrush[] brushes = new SolidColorBrush[]
    {
        Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Purple, Brushes.Black, Brushes.Goldenrod, Brushes.DarkBlue,
        Brushes.DarkRed, Brushes.GreenYellow, Brushes.DarkGreen, Brushes.LightBlue, Brushes.LightPink, Brushes.LightGreen,
        Brushes.AliceBlue, Brushes.AntiqueWhite, Brushes.Aquamarine, Brushes.Azure, Brushes.Beige, Brushes.Bisque,
        Brushes.Black, Brushes.BlanchedAlmond, Brushes.BlueViolet, Brushes.Brown, Brushes.BurlyWood, Brushes.CadetBlue,
        Brushes.Chartreuse, Brushes.Chocolate, Brushes.Coral, Brushes.CornflowerBlue, Brushes.Cornsilk, Brushes.Crimson,
        Brushes.Cyan, Brushes.DarkCyan, Brushes.DarkKhaki, Brushes.DarkMagenta, Brushes.DarkOliveGreen, Brushes.DarkOrange,
        Brushes.DarkOrchid, Brushes.DarkSalmon, Brushes.DarkSeaGreen, Brushes.DarkSlateBlue, Brushes.DarkSlateGray,
        Brushes.DarkTurquoise, Brushes.DeepSkyBlue, Brushes.DodgerBlue, Brushes.Firebrick, Brushes.FloralWhite,
        Brushes.ForestGreen, Brushes.Fuchsia, Brushes.Gainsboro, Brushes.GhostWhite, Brushes.Gold, Brushes.Goldenrod,
        Brushes.Gray
    };
    /// <summary>
    /// Intercept and two weights for the score used when only amplitude score and RT similarity are
    /// available; CalculateTotalScore multiplies entries 1 and 2 by those values, adds entry 0 and
    /// passes the sum through Sigmoid.
    /// </summary>
    private double[] twoParameterScoreCoefficients = new double[] { 17.07173, -18.47755, -4.939809 };
    /// <summary>
    /// Intercept and five weights applied in order to amplitude score, RT similarity, amplitude
    /// ratio similarity, shape similarity and a Gaussian of the RT-scaled peak-top shift.
    /// </summary>
    private double[] fiveParameterScoreCoefficients = new double[] { 14.69022, -6.607988, -5.385056, -1.017949, -2.338567, -5.036344 };
    /// <summary>
    /// Intercept and four weights for the same terms as the five-weight set minus amplitude ratio
    /// similarity, used when the library ratios are undefined.
    /// </summary>
    private double[] fourParameterScoreCoefficients = new double[] { 15.75401, -8.07008, -5.451413, -2.908282, -4.979312 };

    /// <summary>
    /// Starts the batch analysis that reads one RDAM function per transition; the Stop button is
    /// enabled, and the worker polls the main window's cancellation flag after each file and each
    /// metabolite.
    /// </summary>
    public void StartRdamFunctionAnalysis(string projectFolderPath, ProjectPropertyBean projectProperty, RdamPropertyBean rdamProperty,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        processProgressWindow = new AppHost.ProcessProgressWindow();
        processProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        processProgressWindow.MainProgressBar.Maximum = 100.0;
        processProgressWindow.MainProgressBar.Minimum = 0.0;
        processProgressWindow.MainProgressBar.Value = 0.0;
        processProgressWindow.AnalysisProgressBar.Maximum = 100.0;
        processProgressWindow.AnalysisProgressBar.Minimum = 0.0;
        processProgressWindow.AnalysisProgressBar.Value = 0.0;
        processProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        processProgressWindow.StopButton.IsEnabled = true;
        processProgressWindow.Show();
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        // DoWork runs on a thread-pool thread, while ProgressChanged and RunWorkerCompleted are
        // raised on the thread that called RunWorkerAsync, which is where the progress and main
        // windows are touched.
        backgroundWorker.DoWork += RdamFunctionWorker_DoWork;
        backgroundWorker.ProgressChanged += RdamFunctionWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += RdamFunctionWorker_RunWorkerCompleted;
        // The main window stays disabled until the matching RunWorkerCompleted handler re-enables
        // it, which happens on success, error and cancellation alike.
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // Slot order is a contract with RdamFunctionWorker_DoWork, which unpacks the array by
        // index: 0 folder path, 1 project property, 2 RDAM property, 3 files, 4 library, 5
        // parameters.
        var arguments = new object[] { projectFolderPath, projectProperty, rdamProperty, analysisFiles, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Starts the batch analysis that builds chromatograms from the raw RDAM spectra of each file's
    /// first function; unlike the function run it sets progressStep so the overall bar can advance
    /// once per file.
    /// </summary>
    public void StartRdamSpectrumAnalysis(string projectFolderPath, ProjectPropertyBean projectProperty, RdamPropertyBean rdamProperty,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        processProgressWindow = new AppHost.ProcessProgressWindow();
        processProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        processProgressWindow.MainProgressBar.Maximum = 100.0;
        processProgressWindow.MainProgressBar.Minimum = 0.0;
        processProgressWindow.MainProgressBar.Value = 0.0;
        processProgressWindow.AnalysisProgressBar.Maximum = 100.0;
        processProgressWindow.AnalysisProgressBar.Minimum = 0.0;
        processProgressWindow.AnalysisProgressBar.Value = 0.0;
        processProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The Stop button is disabled here, though the worker still reads the main window's
        // cancellation flag after each metabolite.
        processProgressWindow.StopButton.IsEnabled = false;
        processProgressWindow.Show();
        // Each file's metabolite loop ends with a report of 100, which the spectrum
        // ProgressChanged handler turns into one step of this size on the overall bar; with 5
        // files the step is 20.
        progressStep = 100.0 / analysisFiles.Count;
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += RdamSpectrumWorker_DoWork;
        backgroundWorker.ProgressChanged += RdamSpectrumWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += RdamSpectrumWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // Same slot layout as the function run, with the RDAM property in slot 2.
        var arguments = new object[] { projectFolderPath, projectProperty, rdamProperty, analysisFiles, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Starts the mzML counterpart of the spectrum run: chromatograms are summed from each file's
    /// mzML spectra, and progress uses the same per-file progressStep scheme.
    /// </summary>
    public void StartMzmlSpectrumAnalysis(string projectFolderPath, ProjectPropertyBean projectProperty, MzmlPropertyBean mzmlProperty,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        processProgressWindow = new AppHost.ProcessProgressWindow();
        processProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        processProgressWindow.MainProgressBar.Maximum = 100.0;
        processProgressWindow.MainProgressBar.Minimum = 0.0;
        processProgressWindow.MainProgressBar.Value = 0.0;
        processProgressWindow.AnalysisProgressBar.Maximum = 100.0;
        processProgressWindow.AnalysisProgressBar.Minimum = 0.0;
        processProgressWindow.AnalysisProgressBar.Value = 0.0;
        processProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        processProgressWindow.StopButton.IsEnabled = false;
        processProgressWindow.Show();
        progressStep = 100.0 / analysisFiles.Count;
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += MzmlSpectrumWorker_DoWork;
        backgroundWorker.ProgressChanged += MzmlSpectrumWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += MzmlSpectrumWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // Slot 2 carries the mzML property here; MzmlSpectrumWorker_DoWork casts it back to
        // MzmlPropertyBean, so the types must match.
        var arguments = new object[] { projectFolderPath, projectProperty, mzmlProperty, analysisFiles, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Starts the mzML run that takes each transition's chromatogram from the file's stored
    /// chromatogram list at the position recorded in the library metabolite's
    /// ChromatogramIndexCollection.
    /// </summary>
    public void StartMzmlChromatogramIndexAnalysis(string projectFolderPath, ProjectPropertyBean projectProperty, MzmlPropertyBean mzmlProperty,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        processProgressWindow = new AppHost.ProcessProgressWindow();
        processProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        processProgressWindow.MainProgressBar.Maximum = 100.0;
        processProgressWindow.MainProgressBar.Minimum = 0.0;
        processProgressWindow.MainProgressBar.Value = 0.0;
        processProgressWindow.AnalysisProgressBar.Maximum = 100.0;
        processProgressWindow.AnalysisProgressBar.Minimum = 0.0;
        processProgressWindow.AnalysisProgressBar.Value = 0.0;
        processProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        processProgressWindow.StopButton.IsEnabled = true;
        processProgressWindow.Show();
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += MzmlIndexWorker_DoWork;
        backgroundWorker.ProgressChanged += MzmlIndexWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += MzmlIndexWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        var arguments = new object[] { projectFolderPath, projectProperty, mzmlProperty, analysisFiles, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Starts the mzML run that finds each transition's stored chromatogram through a lookup keyed
    /// by the rounded precursor and product m/z.
    /// </summary>
    public void StartMzmlTransitionKeyAnalysis(string projectFolderPath, ProjectPropertyBean projectProperty, MzmlPropertyBean mzmlProperty,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        processProgressWindow = new AppHost.ProcessProgressWindow();
        processProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        processProgressWindow.MainProgressBar.Maximum = 100.0;
        processProgressWindow.MainProgressBar.Minimum = 0.0;
        processProgressWindow.MainProgressBar.Value = 0.0;
        processProgressWindow.AnalysisProgressBar.Maximum = 100.0;
        processProgressWindow.AnalysisProgressBar.Minimum = 0.0;
        processProgressWindow.AnalysisProgressBar.Value = 0.0;
        processProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        processProgressWindow.StopButton.IsEnabled = true;
        processProgressWindow.Show();
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += MzmlTransitionWorker_DoWork;
        backgroundWorker.ProgressChanged += MzmlTransitionWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += MzmlTransitionWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        var arguments = new object[] { projectFolderPath, projectProperty, mzmlProperty, analysisFiles, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Starts re-smoothing and peak picking over chromatograms already on disk; fileIndex and
    /// metaboliteIndex of -1 mean all files or all metabolites, giving the four scopes handled in
    /// ChromatogramExtractionWorker_DoWork.
    /// </summary>
    public void StartChromatogramExtraction(string projectFolderPath, int fileIndex, int metaboliteIndex, AnalysisParametersBean analysisParameters,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty)
    {
        chromatogramProgressWindow = new AppHost.ChromatogramProgressWindow();
        chromatogramProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        chromatogramProgressWindow.ExtractionProgressBar.Maximum = 100.0;
        chromatogramProgressWindow.ExtractionProgressBar.Minimum = 0.0;
        chromatogramProgressWindow.ExtractionProgressBar.Value = 0.0;
        chromatogramProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        chromatogramProgressWindow.Show();
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += ChromatogramExtractionWorker_DoWork;
        backgroundWorker.ProgressChanged += ChromatogramExtractionWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += ChromatogramExtractionWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // Slots 1 and 2 are boxed ints that the worker unboxes with (int) casts, so they must stay
        // int values.
        var arguments = new object[] { projectFolderPath, fileIndex, metaboliteIndex, analysisFiles, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Starts building library chromatograms from a single RDAM file; records are added to that
    /// file's AnalysisResult and the library metabolites' retention times and amplitude ratios are
    /// rewritten from its peaks.
    /// </summary>
    public void StartSingleFileRdam(string projectFolderPath, AnalysisFileBean analysisFile, ProjectPropertyBean projectProperty,
        RdamPropertyBean rdamProperty, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        chromatogramProgressWindow = new AppHost.ChromatogramProgressWindow();
        chromatogramProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        chromatogramProgressWindow.ExtractionProgressBar.Maximum = 100.0;
        chromatogramProgressWindow.ExtractionProgressBar.Minimum = 0.0;
        chromatogramProgressWindow.ExtractionProgressBar.Value = 0.0;
        chromatogramProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        chromatogramProgressWindow.Show();
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += SingleRdamFileWorker_DoWork;
        backgroundWorker.ProgressChanged += SingleRdamFileWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += SingleRdamFileWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // Slot 3 holds one AnalysisFileBean rather than a collection, unlike the batch runs.
        var arguments = new object[] { projectFolderPath, projectProperty, rdamProperty, analysisFile, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// mzML counterpart of StartSingleFileRdam; the worker chooses each transition's source by the
    /// project's key and data flags.
    /// </summary>
    public void StartSingleFileMzml(string projectFolderPath, AnalysisFileBean analysisFile, ProjectPropertyBean projectProperty,
        MzmlPropertyBean mzmlProperty, LibraryPropertyBean libraryProperty, AnalysisParametersBean analysisParameters)
    {
        chromatogramProgressWindow = new AppHost.ChromatogramProgressWindow();
        chromatogramProgressWindow.Owner = AppHost.ApplicationState.MainWindow;
        chromatogramProgressWindow.ExtractionProgressBar.Maximum = 100.0;
        chromatogramProgressWindow.ExtractionProgressBar.Minimum = 0.0;
        chromatogramProgressWindow.ExtractionProgressBar.Value = 0.0;
        chromatogramProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        chromatogramProgressWindow.Show();
        backgroundWorker = new BackgroundWorker();
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += SingleMzmlFileWorker_DoWork;
        backgroundWorker.ProgressChanged += SingleMzmlFileWorker_ProgressChanged;
        backgroundWorker.RunWorkerCompleted += SingleMzmlFileWorker_RunWorkerCompleted;
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        var arguments = new object[] { projectFolderPath, projectProperty, mzmlProperty, analysisFile, libraryProperty, analysisParameters };
        backgroundWorker.RunWorkerAsync(arguments);
    }

    /// <summary>
    /// Builds display view models from chromatogram files on disk. In FileView, index is a position
    /// in analysisFiles and one view model is made per library metabolite; in MetaboliteView, index
    /// is a position in the metabolite list and one view model is made per file.
    /// </summary>
    public ChromatogramResultSet BuildChromatogramViewModels(string projectFolderPath, AnalysisMode analysisMode, int index, ChromatogramKind chromatogramKind,
        ObservableCollection<AnalysisFileBean> analysisFiles, LibraryPropertyBean libraryProperty)
    {
        // Returns null rather than an empty set when there are no files or metabolites, so callers
        // must check the result before use.
        if (analysisFiles == null || analysisFiles.Count == 0 || libraryProperty == null || libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection.Count == 0)
        {
            return null;
        }
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var resultSet = new ChromatogramResultSet();
        resultSet.AnalysisMode = analysisMode;
        resultSet.ChromatogramKind = chromatogramKind;
        // Root for the chosen kind: the project folder, a StringTable text and the enum name are
        // concatenated, matching the folders made by CreateDirectoryForEachLibraryMetabolite.
        var folderPath = projectFolderPath + StringTable.GetString(-421173489) + chromatogramKind;
        if (resultSet.AnalysisMode == AnalysisMode.FileView)
        {
            for (var i = 0; i < metabolites.Count; i++)
            {
                // AnalysisResult is indexed by MetaboliteID, so each file's records must sit in
                // metabolite ID order with IDs equal to positions; the workers add records in
                // library order to keep this.
                var quantitativeInformation = analysisFiles[index].AnalysisResult[metabolites[i].MetaboliteID];
                // File name and ID come from the stored record here but from the file's
                // Information in MetaboliteView; both must agree for the path to match the one the
                // workers wrote.
                var filePath = GetChromatogramFilePath(folderPath, metabolites[i].MetaboliteName, metabolites[i].MetaboliteID,
                    quantitativeInformation.FileName, quantitativeInformation.FileId, chromatogramKind);
                var viewModel = CreateChromatogramViewModel(filePath, metabolites[i].MetaboliteName, analysisFiles[index], metabolites[i]);
                resultSet.ChromatogramViewModelCollection.Add(viewModel);
            }
        }
        else if (resultSet.AnalysisMode == AnalysisMode.MetaboliteView)
        {
            for (var i = 0; i < analysisFiles.Count; i++)
            {
                var filePath = GetChromatogramFilePath(folderPath, metabolites[index].MetaboliteName, metabolites[index].MetaboliteID,
                    analysisFiles[i].Information.AnalysisFileName, analysisFiles[i].Information.AnalysisFileID, chromatogramKind);
                // In this mode each view model is titled with the file name instead of the
                // metabolite name.
                var viewModel = CreateChromatogramViewModel(filePath, analysisFiles[i].Information.AnalysisFileName, analysisFiles[i], metabolites[index]);
                resultSet.ChromatogramViewModelCollection.Add(viewModel);
            }
        }
        return resultSet;
    }

    /// <summary>
    /// Builds one view model per library metabolite from the processed library chromatograms
    /// written by the single-file workers, all tied to the given file's records.
    /// </summary>
    public ChromatogramResultSet BuildLibraryChromatogramViewModels(string libraryFolderPath, AnalysisFileBean analysisFile, LibraryPropertyBean libraryProperty)
    {
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var resultSet = new ChromatogramResultSet();
        for (var i = 0; i < metabolites.Count; i++)
        {
            // Library files are keyed by metabolite only, so there is one per metabolite
            // regardless of which file produced it.
            var filePath = GetLibraryChromatogramFilePath(libraryFolderPath, metabolites[i].MetaboliteName, metabolites[i].MetaboliteID, ChromatogramKind.processed);
            var viewModel = CreateChromatogramViewModel(filePath, metabolites[i].MetaboliteName, analysisFile, metabolites[i]);
            resultSet.ChromatogramViewModelCollection.Add(viewModel);
        }
        return resultSet;
    }

    /// <summary>
    /// Replaces the record at index with a fresh one computed from the chromatogram file at
    /// filePath, using the main window's current parameters and its library reference file name,
    /// with file ID 0.
    /// </summary>
    public void InsertQuantitativeInformation(int index, string filePath, LibraryPropertyBean libraryProperty,
        ObservableCollection<ChromatogramQuantitativeInformationBean> quantitativeInformationCollection)
    {
        var extractor = new ChromatogramExtractor();
        var chromatograms = extractor.ReadChromatogramFile(filePath);
        var mainWindow = AppHost.ApplicationState.MainWindow;
        // CreateLibraryQuantitativeInformation also rewrites the metabolite's retention time and,
        // when the transitions have equal length, its amplitude ratios, so this call changes the
        // library as a side effect.
        quantitativeInformationCollection.Insert(index, CreateLibraryQuantitativeInformation(mainWindow.CurrentAnalysisParameter,
            mainWindow.CurrentLibraryProperty.ReferenceAnalysisFileBean.Information.AnalysisFileName, 0,
            libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[index], chromatograms));
        // Inserting first and then removing the element that moved to index + 1 replaces the item
        // in place while the collection raises its change notifications.
        quantitativeInformationCollection.RemoveAt(index + 1);
    }

    /// <summary>
    /// Gathers file, metabolite and stored record fields plus the chromatograms at filePath into a
    /// display-only view model with absolute intensities.
    /// </summary>
    private ChromatogramMrmViewModel CreateChromatogramViewModel(string filePath, string title, AnalysisFileBean analysisFile,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite)
    {
        var fileName = analysisFile.Information.AnalysisFileName;
        var metaboliteName = metabolite.MetaboliteName;
        var fileId = analysisFile.Information.AnalysisFileID;
        var metaboliteId = metabolite.MetaboliteID;
        var amplitudeRatios = metabolite.AmplitudeRatioCollection;
        var retentionTime = metabolite.RetentionTime;
        // Looked up by MetaboliteID, so the file must already hold a record for this metabolite
        // from a completed analysis.
        var quantitativeInformation = analysisFile.AnalysisResult[metaboliteId];
        // Tolerances come from the parameters stored with this record rather than the current
        // settings, so the view shows what the run used.
        var rtTolerance = (float)quantitativeInformation.AnalysisParametersBean.RtTolerance;
        var amplitudeTolerance = (float)quantitativeInformation.AnalysisParametersBean.AmplitudeTolerance;
        var targetTransitionIndex = quantitativeInformation.TargetTransitionIndex;
        var selectedPeakIndex = quantitativeInformation.SelectedPeakIndex;
        var fileType = analysisFile.Information.AnalysisFileType.ToString();
        var fileClass = analysisFile.Information.AnalysisFileClass.ToString();
        var quantitativeMode = quantitativeInformation.ChromatogramQuantificationMode;
        var chromatogramBeans = ReadChromatogramBeans(filePath, quantitativeInformation);
        return new ChromatogramMrmViewModel(chromatogramBeans, ChromatogramEditMode.Display, ChromatogramDisplayLabel.None, quantitativeMode,
            ChromatogramIntensityMode.Absolute, targetTransitionIndex, selectedPeakIndex, title, fileId, fileType, fileClass, fileName,
            metaboliteName, fileId, metaboliteId, retentionTime, amplitudeRatios, rtTolerance, amplitudeTolerance);
    }

    /// <summary>
    /// Reads the binary chromatogram format: a 4-byte transition count, then 12 bytes per
    /// transition (float precursor m/z, float product m/z, int point count), then per transition 12
    /// bytes per point (int scan, float RT, int intensity). Points come back as {scan, RT, 0,
    /// intensity}, the column layout used throughout this class.
    /// </summary>
    private ObservableCollection<ChromatogramBean> ReadChromatogramBeans(string filePath, ChromatogramQuantitativeInformationBean quantitativeInformation)
    {
        var chromatogramBeans = new ObservableCollection<ChromatogramBean>();
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            var buffer = new byte[4];
            stream.Read(buffer, 0, buffer.Length);
            var transitionCount = BitConverter.ToInt32(buffer, 0);
            // Point counts come from the header so the later blocks can be read one after another
            // without seeking.
            var pointCounts = new int[transitionCount];
            var transitions = new ObservableCollection<MrmTransitionBean>();
            buffer = new byte[12 * transitionCount];
            stream.Read(buffer, 0, buffer.Length);
            for (var i = 0; i < transitionCount; i++)
            {
                var transition = new MrmTransitionBean();
                transition.PrecursorMz = BitConverter.ToSingle(buffer, 12 * i);
                transition.ProductMz = BitConverter.ToSingle(buffer, 12 * i + 4);
                transitions.Add(transition);
                pointCounts[i] = BitConverter.ToInt32(buffer, 12 * i + 8);
            }
            // Counts non-target transitions so each gets the next palette entry after the target's
            // entry 0; with 3 transitions and target index 1, transitions 0, 1 and 2 get entries
            // 1, 0 and 2.
            var colorIndex = 0;
            for (var i = 0; i < transitionCount; i++)
            {
                var points = new ObservableCollection<double[]>();
                buffer = new byte[12 * pointCounts[i]];
                stream.Read(buffer, 0, buffer.Length);
                for (var j = 0; j < pointCounts[i]; j++)
                {
                    // Column 2 is filled with 0 because the file stores nothing for it.
                    points.Add(new double[] { BitConverter.ToInt32(buffer, 12 * j), BitConverter.ToSingle(buffer, 12 * j + 4), 0, BitConverter.ToInt32(buffer, 12 * j + 8) });
                }
                ChromatogramBean chromatogramBean;
                // Only the target transition carries the record's detected peak areas; the others
                // are drawn without peaks.
                if (i == quantitativeInformation.TargetTransitionIndex)
                {
                    chromatogramBean = new ChromatogramBean(true, brushes[0], 1.0, transitions[i].PrecursorMz, transitions[i].ProductMz, points,
                        quantitativeInformation.PeakAreaBeanCollection);
                }
                else
                {
                    colorIndex++;
                    chromatogramBean = new ChromatogramBean(true, brushes[colorIndex], 1.0, transitions[i].PrecursorMz, transitions[i].ProductMz, points, null);
                }
                chromatogramBeans.Add(chromatogramBean);
            }
        }
        return chromatogramBeans;
    }

    /// <summary>
    /// Batch mzML run keyed by rounded transition m/z. Phase one extracts, cuts, smooths and writes
    /// every file and metabolite chromatogram set and adds a fresh record per metabolite; phase two
    /// reopens the processed files metabolite by metabolite for peak detection, with or without
    /// alignment.
    /// </summary>
    private void MzmlTransitionWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var mzmlProperty = (MzmlPropertyBean)arguments[2];
        var analysisFiles = (ObservableCollection<AnalysisFileBean>)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        // Raw and processed roots are siblings under the project folder;
        // CreateDirectoryForEachLibraryMetabolite makes one subfolder per metabolite under each.
        var rawFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        CreateDirectoryForEachLibraryMetabolite(rawFolderPath, processedFolderPath, libraryProperty);
        var extractor = new ChromatogramExtractor();
        for (var fileIndex = 0; fileIndex < analysisFiles.Count; fileIndex++)
        {
            // The data access object is disposed after each file, so only one file's chromatograms
            // are held at a time.
            using (var dataAccess = new MZML_DataAccess(analysisFiles[fileIndex].Information.AnalysisFilePath))
            {
                // All stored chromatograms are loaded once per file and shared by every
                // metabolite's lookups.
                var chromatograms = dataAccess.GetAllMZML_Chromatogram();
                _ = mzmlProperty.MzmlFilePathDictionary[analysisFiles[fileIndex].Information.AnalysisFilePath];
                for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
                {
                    var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
                    var fileId = analysisFiles[fileIndex].Information.AnalysisFileID;
                    var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                    var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                    var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                    var rawChromatograms = new List<List<double[]>>();
                    var smoothedChromatograms = new List<List<double[]>>();
                    var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                    var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                    for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                    {
                        // Key is the precursor and product m/z each rounded to an integer and
                        // joined by a StringTable text; Math.Round uses banker's rounding by
                        // default, so 150.5 gives 150 while 151.5 gives 152.
                        var chromatogramIndex = mzmlProperty.TransitionChromatogramIndexDictionary[
                            ((int)Math.Round(transitions[transitionIndex].PrecursorMz, 0)).ToString() + StringTable.GetString(-421171400) +
                            ((int)Math.Round(transitions[transitionIndex].ProductMz, 0)).ToString()];
                        var chromatogram = GetMrmChromatogram(chromatograms, chromatogramIndex);
                        var filter = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection[transitionIndex];
                        // The cut is applied only when both borders were set; a border left at its
                        // float extreme keeps the whole chromatogram.
                        if (filter.BorderMinimum > float.MinValue && filter.BorderMaximum < float.MaxValue)
                        {
                            chromatogram = CutChromatogram(chromatogram, filter.BorderMinimum, filter.BorderMaximum);
                        }
                        // The raw list keeps the cut but unsmoothed points and the processed list
                        // the smoothed ones; both are written so the re-extraction worker can
                        // re-smooth from the raw copy later.
                        var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                        rawChromatograms.Add(chromatogram);
                        smoothedChromatograms.Add(smoothedChromatogram);
                    }
                    extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                    extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                    // One record is added per metabolite in library order, which is what lets
                    // AnalysisResult be indexed by MetaboliteID afterwards.
                    analysisFiles[fileIndex].AnalysisResult.Add(CreateQuantitativeInformation(analysisParameters,
                        analysisFiles[fileIndex].Information.AnalysisFileName, analysisFiles[fileIndex].Information.AnalysisFileID, metabolites[metaboliteIndex]));
                }
            }
            // Cancellation is checked once per file, after that file's chromatograms are written,
            // so a stop request takes effect only at file boundaries.
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            // Per-file progress spans 0 to 100: with 5 files the reports are 0, 25, 50, 75 and
            // 100; a single file reports 100 directly because the formula would divide by zero.
            if (analysisFiles.Count != 1)
            {
                backgroundWorker.ReportProgress(fileIndex * 100 / (analysisFiles.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        // Stays empty unless advanced mode is on, and is read only in advanced mode.
        var referenceFileIds = new List<int>();
        if (analysisParameters.AdvancedMode)
        {
            // One reference file ID per metabolite, in the order of the first file's records.
            referenceFileIds = FindReferenceFiles(projectFolderPath, analysisFiles);
        }
        for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
        {
            if (analysisParameters.AdvancedMode)
            {
                // referenceFileIds[metaboliteIndex] is used as a position in analysisFiles, so the
                // returned file IDs must equal file positions.
                AlignAndDetectPeaks(projectFolderPath, referenceFileIds[metaboliteIndex], analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            else
            {
                DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            // The second phase reports 0 to 100 again; its final 100 adds the second half to the
            // overall bar.
            if (metabolites.Count != 1)
            {
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        // Returned so RunWorkerCompleted can fill the result table from the same objects that were
        // updated.
        e.Result = new object[] { analysisFiles, libraryProperty };
    }

    /// <summary>
    /// Mirrors the run's two phases: each phase's report of 100 adds 50 to the overall bar and
    /// resets the phase bar, so both phases together bring the overall bar to 100.
    /// </summary>
    private void MzmlTransitionWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        processProgressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            processProgressWindow.AnalysisProgressBar.Value += 50.0;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
    }

    /// <summary>
    /// Runs for success, error and cancellation alike; the main window is re-enabled and the
    /// progress window closed before any message is shown.
    /// </summary>
    private void MzmlTransitionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        processProgressWindow.Close();
        // On error the partial results are cleared; Result is not read on this path because
        // RunWorkerCompletedEventArgs.Result throws when Error is set.
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            mainWindow.ClearProjectResults();
            return;
        }
        // Only the success path reads Result, since Result also throws for a cancelled run.
        if (!e.Cancelled)
        {
            var result = (object[])e.Result;
            var analysisFiles = (ObservableCollection<AnalysisFileBean>)result[0];
            var libraryProperty = (LibraryPropertyBean)result[1];
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                // Marks the current project settings as the ones the stored results were produced
                // with.
                mainWindow.AnalyzedProjectProperty = mainWindow.CurrentProjectProperty;
                FillQuantitativeResultTable(libraryProperty, analysisFiles);
                mainWindow.IsProjectUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            // A cancelled run leaves partly filled records, which are cleared.
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            mainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// Same two-phase flow as the transition-key run, except that each transition's chromatogram is
    /// taken at the position stored in the metabolite's ChromatogramIndexCollection.
    /// </summary>
    private void MzmlIndexWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var mzmlProperty = (MzmlPropertyBean)arguments[2];
        var analysisFiles = (ObservableCollection<AnalysisFileBean>)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var rawFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        CreateDirectoryForEachLibraryMetabolite(rawFolderPath, processedFolderPath, libraryProperty);
        var extractor = new ChromatogramExtractor();
        for (var fileIndex = 0; fileIndex < analysisFiles.Count; fileIndex++)
        {
            using (var dataAccess = new MZML_DataAccess(analysisFiles[fileIndex].Information.AnalysisFilePath))
            {
                var chromatograms = dataAccess.GetAllMZML_Chromatogram();
                _ = mzmlProperty.MzmlFilePathDictionary[analysisFiles[fileIndex].Information.AnalysisFilePath];
                for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
                {
                    var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
                    var fileId = analysisFiles[fileIndex].Information.AnalysisFileID;
                    var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                    var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                    var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                    var rawChromatograms = new List<List<double[]>>();
                    var smoothedChromatograms = new List<List<double[]>>();
                    var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                    var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                    for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                    {
                        // ChromatogramIndexCollection is read in step with the transition list, so
                        // it must have one entry per transition in the same order.
                        var chromatogramIndex = metabolites[metaboliteIndex].ChromatogramIndexCollection[transitionIndex];
                        var chromatogram = GetMrmChromatogram(chromatograms, chromatogramIndex);
                        var filter = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection[transitionIndex];
                        if (filter.BorderMinimum > float.MinValue && filter.BorderMaximum < float.MaxValue)
                        {
                            chromatogram = CutChromatogram(chromatogram, filter.BorderMinimum, filter.BorderMaximum);
                        }
                        var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                        rawChromatograms.Add(chromatogram);
                        smoothedChromatograms.Add(smoothedChromatogram);
                    }
                    extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                    extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                    analysisFiles[fileIndex].AnalysisResult.Add(CreateQuantitativeInformation(analysisParameters,
                        analysisFiles[fileIndex].Information.AnalysisFileName, analysisFiles[fileIndex].Information.AnalysisFileID, metabolites[metaboliteIndex]));
                }
            }
            // Cancellation and progress follow the same per-file pattern as the transition-key
            // run.
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (analysisFiles.Count != 1)
            {
                backgroundWorker.ReportProgress(fileIndex * 100 / (analysisFiles.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        var referenceFileIds = new List<int>();
        if (analysisParameters.AdvancedMode)
        {
            referenceFileIds = FindReferenceFiles(projectFolderPath, analysisFiles);
        }
        for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
        {
            if (analysisParameters.AdvancedMode)
            {
                AlignAndDetectPeaks(projectFolderPath, referenceFileIds[metaboliteIndex], analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            else
            {
                DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (metabolites.Count != 1)
            {
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        e.Result = new object[] { analysisFiles, libraryProperty };
    }

    /// <summary>
    /// Same two-phase progress scheme: each report of 100 adds 50 to the overall bar.
    /// </summary>
    private void MzmlIndexWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        processProgressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            processProgressWindow.AnalysisProgressBar.Value += 50.0;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
    }

    /// <summary>
    /// Completion handling matches the transition-key run, including clearing results on error or
    /// cancellation.
    /// </summary>
    private void MzmlIndexWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        processProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            mainWindow.ClearProjectResults();
            return;
        }
        if (!e.Cancelled)
        {
            var result = (object[])e.Result;
            var analysisFiles = (ObservableCollection<AnalysisFileBean>)result[0];
            var libraryProperty = (LibraryPropertyBean)result[1];
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                mainWindow.AnalyzedProjectProperty = mainWindow.CurrentProjectProperty;
                FillQuantitativeResultTable(libraryProperty, analysisFiles);
                mainWindow.IsProjectUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            mainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// Spectrum-based RDAM run: for each file the raw scans of the first function are loaded once,
    /// and every transition's chromatogram is summed from them by m/z window, experiment and RT
    /// range. Cancellation and progress are checked per metabolite rather than per file.
    /// </summary>
    private void RdamSpectrumWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var projectProperty = (ProjectPropertyBean)arguments[1];
        var rdamProperty = (RdamPropertyBean)arguments[2];
        var analysisFiles = (ObservableCollection<AnalysisFileBean>)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var rawFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        CreateDirectoryForEachLibraryMetabolite(rawFolderPath, processedFolderPath, libraryProperty);
        var extractor = new ChromatogramExtractor();
        for (var fileIndex = 0; fileIndex < analysisFiles.Count; fileIndex++)
        {
            using (var dataAccess = new RDAMfileDataAccess(analysisFiles[fileIndex].Information.AnalysisFilePath))
            {
                // The file path selects a group in the RDAM property, and that group maps the file
                // ID to the measurement holding this file's data.
                var groupIndex = rdamProperty.RdamFilePathDictionary[analysisFiles[fileIndex].Information.AnalysisFilePath];
                var measurementId = rdamProperty.RdamFileContentBeanCollection[groupIndex].FileIdMeasurementIdDictionary[analysisFiles[fileIndex].Information.AnalysisFileID];
                var measurement = dataAccess.Measurements[measurementId];
                // Only the first function's scans are used; GetSpectrumChromatogram picks one
                // experiment's scans out of them by position.
                var function = measurement.Functions[0];
                var spectra = new ObservableCollection<RDAM_Spectrum>(function.RetrieveAllScans_Raw());
                for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
                {
                    var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
                    var fileId = analysisFiles[fileIndex].Information.AnalysisFileID;
                    var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                    var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                    var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                    var filters = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection;
                    var rawChromatograms = new List<List<double[]>>();
                    var smoothedChromatograms = new List<List<double[]>>();
                    var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                    var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                    for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                    {
                        // No separate cut is applied here because GetSpectrumChromatogram already
                        // limits points to the filter's RT borders.
                        var chromatogram = GetSpectrumChromatogram(spectra, transitions[transitionIndex], filters[transitionIndex], projectProperty.SwathExperimentDictionary);
                        var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                        rawChromatograms.Add(chromatogram);
                        smoothedChromatograms.Add(smoothedChromatogram);
                    }
                    extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                    extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                    analysisFiles[fileIndex].AnalysisResult.Add(CreateQuantitativeInformation(analysisParameters, fileName, fileId, metabolites[metaboliteIndex]));
                    // Checked after each metabolite, so cancellation can stop mid-file; records
                    // already added stay in AnalysisResult until the completion handler clears
                    // them.
                    if (mainWindow.IsCancellationRequested)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Progress restarts at 0 for each file and reaches 100 at its last metabolite,
                    // which the spectrum ProgressChanged handler turns into one progressStep on
                    // the overall bar.
                    if (metabolites.Count != 1)
                    {
                        backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
                    }
                    else
                    {
                        backgroundWorker.ReportProgress(100);
                    }
                }
            }
        }
        var referenceFileIds = new List<int>();
        if (analysisParameters.AdvancedMode)
        {
            referenceFileIds = FindReferenceFiles(projectFolderPath, analysisFiles);
        }
        for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
        {
            if (analysisParameters.AdvancedMode)
            {
                AlignAndDetectPeaks(projectFolderPath, referenceFileIds[metaboliteIndex], analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            else
            {
                DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (metabolites.Count != 1)
            {
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        e.Result = new object[] { analysisFiles, libraryProperty };
    }

    /// <summary>
    /// With 4 files progressStep is 25, so after the last file the overall bar reaches 100; the
    /// check below then sets progressStep to 0 so the peak-detection phase's final 100 adds nothing
    /// more.
    /// </summary>
    private void RdamSpectrumWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        processProgressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            processProgressWindow.AnalysisProgressBar.Value += progressStep;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
        if (processProgressWindow.AnalysisProgressBar.Value >= 100.0)
        {
            progressStep = 0.0;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
    }

    /// <summary>
    /// Same completion handling as the other batch runs.
    /// </summary>
    private void RdamSpectrumWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        processProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            mainWindow.ClearProjectResults();
            return;
        }
        if (!e.Cancelled)
        {
            var result = (object[])e.Result;
            var analysisFiles = (ObservableCollection<AnalysisFileBean>)result[0];
            var libraryProperty = (LibraryPropertyBean)result[1];
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                mainWindow.AnalyzedProjectProperty = mainWindow.CurrentProjectProperty;
                FillQuantitativeResultTable(libraryProperty, analysisFiles);
                mainWindow.IsProjectUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            mainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// mzML version of the spectrum run: all spectra of a file are read once and shared by every
    /// metabolite of that file.
    /// </summary>
    private void MzmlSpectrumWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var projectProperty = (ProjectPropertyBean)arguments[1];
        var mzmlProperty = (MzmlPropertyBean)arguments[2];
        var analysisFiles = (ObservableCollection<AnalysisFileBean>)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var rawFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        CreateDirectoryForEachLibraryMetabolite(rawFolderPath, processedFolderPath, libraryProperty);
        var extractor = new ChromatogramExtractor();
        for (var fileIndex = 0; fileIndex < analysisFiles.Count; fileIndex++)
        {
            using (var dataAccess = new MZML_DataAccess(analysisFiles[fileIndex].Information.AnalysisFilePath))
            {
                _ = mzmlProperty.MzmlFilePathDictionary[analysisFiles[fileIndex].Information.AnalysisFilePath];
                // Spectra are read after the data access object opens and before any metabolite is
                // processed, so each file is parsed once.
                var spectra = dataAccess.GetAllMZML_Spectrum();
                for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
                {
                    var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
                    var fileId = analysisFiles[fileIndex].Information.AnalysisFileID;
                    var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                    var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                    var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                    var filters = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection;
                    var rawChromatograms = new List<List<double[]>>();
                    var smoothedChromatograms = new List<List<double[]>>();
                    var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                    var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                    for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                    {
                        var chromatogram = GetSpectrumChromatogram(spectra, transitions[transitionIndex], filters[transitionIndex], projectProperty.SwathExperimentDictionary);
                        var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                        rawChromatograms.Add(chromatogram);
                        smoothedChromatograms.Add(smoothedChromatogram);
                    }
                    extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                    extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                    analysisFiles[fileIndex].AnalysisResult.Add(CreateQuantitativeInformation(analysisParameters, fileName, fileId, metabolites[metaboliteIndex]));
                    if (mainWindow.IsCancellationRequested)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (metabolites.Count != 1)
                    {
                        backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
                    }
                    else
                    {
                        backgroundWorker.ReportProgress(100);
                    }
                }
            }
        }
        var referenceFileIds = new List<int>();
        if (analysisParameters.AdvancedMode)
        {
            referenceFileIds = FindReferenceFiles(projectFolderPath, analysisFiles);
        }
        for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
        {
            if (analysisParameters.AdvancedMode)
            {
                AlignAndDetectPeaks(projectFolderPath, referenceFileIds[metaboliteIndex], analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            else
            {
                DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (metabolites.Count != 1)
            {
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        e.Result = new object[] { analysisFiles, libraryProperty };
    }

    private void MzmlSpectrumWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        processProgressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            processProgressWindow.AnalysisProgressBar.Value += progressStep;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
        if (processProgressWindow.AnalysisProgressBar.Value >= 100.0)
        {
            progressStep = 0.0;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
    }

    /// <summary>
    /// Same completion handling as the other batch runs.
    /// </summary>
    private void MzmlSpectrumWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        processProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            mainWindow.ClearProjectResults();
            return;
        }
        if (!e.Cancelled)
        {
            var result = (object[])e.Result;
            var analysisFiles = (ObservableCollection<AnalysisFileBean>)result[0];
            var libraryProperty = (LibraryPropertyBean)result[1];
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                mainWindow.AnalyzedProjectProperty = mainWindow.CurrentProjectProperty;
                FillQuantitativeResultTable(libraryProperty, analysisFiles);
                mainWindow.IsProjectUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            mainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// RDAM run that resolves one function per transition and takes Get_BPC of it. Cancellation and
    /// progress are per file, as in the mzML chromatogram runs.
    /// </summary>
    private void RdamFunctionWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var projectProperty = (ProjectPropertyBean)arguments[1];
        var rdamProperty = (RdamPropertyBean)arguments[2];
        var analysisFiles = (ObservableCollection<AnalysisFileBean>)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var rawFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        CreateDirectoryForEachLibraryMetabolite(rawFolderPath, processedFolderPath, libraryProperty);
        var extractor = new ChromatogramExtractor();
        for (var fileIndex = 0; fileIndex < analysisFiles.Count; fileIndex++)
        {
            using (var dataAccess = new RDAMfileDataAccess(analysisFiles[fileIndex].Information.AnalysisFilePath))
            {
                var groupIndex = rdamProperty.RdamFilePathDictionary[analysisFiles[fileIndex].Information.AnalysisFilePath];
                var measurementId = rdamProperty.RdamFileContentBeanCollection[groupIndex].FileIdMeasurementIdDictionary[analysisFiles[fileIndex].Information.AnalysisFileID];
                var measurement = dataAccess.Measurements[measurementId];
                for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
                {
                    var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
                    var fileId = analysisFiles[fileIndex].Information.AnalysisFileID;
                    var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                    var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                    var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                    var rawChromatograms = new List<List<double[]>>();
                    var smoothedChromatograms = new List<List<double[]>>();
                    var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                    var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                    for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                    {
                        RDAM_FunctionElem function;
                        // With metabolite-name keys the metabolite name is placed before the
                        // rounded m/z pair, so one transition can resolve to different functions
                        // for different metabolites.
                        if (projectProperty.UseMetaboliteNameKeys)
                        {
                            var key = string.Concat(metaboliteName, StringTable.GetString(-421171400),
                                Math.Round(transitions[transitionIndex].PrecursorMz, 0).ToString(), StringTable.GetString(-421171400),
                                Math.Round(transitions[transitionIndex].ProductMz, 0).ToString());
                            // The lookup yields a function identifier that GetFunction resolves
                            // inside this file's measurement.
                            function = (RDAM_FunctionElem)measurement.GetFunction(rdamProperty.MetaboliteTransitionFunctionDictionary[key]);
                        }
                        else
                        {
                            // Here the m/z values are rounded but not cast to int, so the key text
                            // is the string form of the rounded double.
                            function = (RDAM_FunctionElem)measurement.GetFunction(rdamProperty.TransitionFunctionDictionary[
                                Math.Round(transitions[transitionIndex].PrecursorMz, 0).ToString() + StringTable.GetString(-421171400) +
                                Math.Round(transitions[transitionIndex].ProductMz, 0).ToString()]);
                        }
                        // The Get_BPC points are then cut and smoothed exactly like the other
                        // sources.
                        var chromatogram = function.Get_BPC();
                        var filter = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection[transitionIndex];
                        if (filter.BorderMinimum > float.MinValue && filter.BorderMaximum < float.MaxValue)
                        {
                            chromatogram = CutChromatogram(chromatogram, filter.BorderMinimum, filter.BorderMaximum);
                        }
                        var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                        rawChromatograms.Add(chromatogram);
                        smoothedChromatograms.Add(smoothedChromatogram);
                    }
                    extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                    extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                    analysisFiles[fileIndex].AnalysisResult.Add(CreateQuantitativeInformation(analysisParameters,
                        analysisFiles[fileIndex].Information.AnalysisFileName, analysisFiles[fileIndex].Information.AnalysisFileID, metabolites[metaboliteIndex]));
                }
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (analysisFiles.Count != 1)
            {
                backgroundWorker.ReportProgress(fileIndex * 100 / (analysisFiles.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        var referenceFileIds = new List<int>();
        if (analysisParameters.AdvancedMode)
        {
            referenceFileIds = FindReferenceFiles(projectFolderPath, analysisFiles);
        }
        for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
        {
            if (analysisParameters.AdvancedMode)
            {
                AlignAndDetectPeaks(projectFolderPath, referenceFileIds[metaboliteIndex], analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            else
            {
                DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[metaboliteIndex], analysisParameters);
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (metabolites.Count != 1)
            {
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / (metabolites.Count - 1));
            }
            else
            {
                backgroundWorker.ReportProgress(100);
            }
        }
        e.Result = new object[] { analysisFiles, libraryProperty };
    }

    /// <summary>
    /// Same 50-per-phase scheme as the mzML chromatogram runs.
    /// </summary>
    private void RdamFunctionWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        processProgressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            processProgressWindow.AnalysisProgressBar.Value += 50.0;
            processProgressWindow.MainProgressBar.Value = 0.0;
        }
    }

    /// <summary>
    /// Same completion handling as the other batch runs.
    /// </summary>
    private void RdamFunctionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        processProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            mainWindow.ClearProjectResults();
            return;
        }
        if (!e.Cancelled)
        {
            var result = (object[])e.Result;
            var analysisFiles = (ObservableCollection<AnalysisFileBean>)result[0];
            var libraryProperty = (LibraryPropertyBean)result[1];
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                mainWindow.AnalyzedProjectProperty = mainWindow.CurrentProjectProperty;
                FillQuantitativeResultTable(libraryProperty, analysisFiles);
                mainWindow.IsProjectUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            mainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// Re-smooths stored raw chromatograms with the given parameters and re-runs peak picking. Both
    /// indexes -1 means every file and metabolite, only fileIndex -1 means one metabolite across
    /// files, only metaboliteIndex -1 means every metabolite in one file, and neither means one
    /// pair. The project file is saved at the end when a path is set.
    /// </summary>
    private void ChromatogramExtractionWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var fileIndex = (int)arguments[1];
        var metaboliteIndex = (int)arguments[2];
        var analysisFiles = (ObservableCollection<AnalysisFileBean>)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var rawFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        List<List<double[]>> chromatograms;
        var extractor = new ChromatogramExtractor();
        // Whole-project scope: every stored record takes the new parameters and the metabolite's
        // current target transition before its processed file is rewritten from the raw copy.
        if (fileIndex == -1 && metaboliteIndex == -1)
        {
            for (var i = 0; i < metabolites.Count; i++)
            {
                var metaboliteName = metabolites[i].MetaboliteName;
                var metaboliteId = metabolites[i].MetaboliteID;
                for (var j = 0; j < analysisFiles.Count; j++)
                {
                    var fileName = analysisFiles[j].Information.AnalysisFileName;
                    var fileId = analysisFiles[j].Information.AnalysisFileID;
                    var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                    var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                    // Records share the passed parameters object rather than a copy, so later
                    // edits to it show in every record.
                    analysisFiles[j].AnalysisResult[metaboliteId].AnalysisParametersBean = analysisParameters;
                    analysisFiles[j].AnalysisResult[metaboliteId].TargetTransitionIndex = metabolites[i].TargetTransitionIndex;
                    // ReadSmoothedChromatograms reads the raw file and returns the chromatograms
                    // that replace the processed file; peak detection later reads that processed
                    // file back.
                    chromatograms = extractor.ReadSmoothedChromatograms(rawFilePath, analysisParameters);
                    extractor.WriteChromatogramFile(metabolites[i].MrmTransitionCollection, processedFilePath, chromatograms);
                }
            }
            var referenceFileIds = new List<int>();
            if (analysisParameters.AdvancedMode)
            {
                // A ReferenceFileID of -1 asks for an automatic choice per metabolite; any other
                // value is used as the reference for every metabolite.
                referenceFileIds = analysisParameters.ReferenceFileID == -1 ? FindReferenceFiles(projectFolderPath, analysisFiles)
                    : Enumerable.Repeat(analysisParameters.ReferenceFileID, metabolites.Count).ToList();
            }
            for (var i = 0; i < metabolites.Count; i++)
            {
                if (analysisParameters.AdvancedMode)
                {
                    AlignAndDetectPeaks(projectFolderPath, referenceFileIds[i], analysisFiles, metabolites[i], analysisParameters);
                }
                else
                {
                    DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[i], analysisParameters);
                }
                if (mainWindow.IsCancellationRequested)
                {
                    e.Cancel = true;
                    return;
                }
                if (metabolites.Count != 1)
                {
                    // Progress here covers only the peak-picking loop, from 0 to 100 over
                    // metabolites.
                    backgroundWorker.ReportProgress(i * 100 / (metabolites.Count - 1));
                }
                else
                {
                    backgroundWorker.ReportProgress(100);
                }
            }
        }
        else if (fileIndex == -1 && metaboliteIndex != -1)
        {
            // One-metabolite scope: every file is rewritten for this metabolite and then picked
            // with a single reference file.
            var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
            var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
            for (var i = 0; i < analysisFiles.Count; i++)
            {
                var fileName = analysisFiles[i].Information.AnalysisFileName;
                var fileId = analysisFiles[i].Information.AnalysisFileID;
                var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
                var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
                analysisFiles[i].AnalysisResult[metaboliteId].AnalysisParametersBean = analysisParameters;
                analysisFiles[i].AnalysisResult[metaboliteId].TargetTransitionIndex = metabolites[metaboliteId].TargetTransitionIndex;
                chromatograms = extractor.ReadSmoothedChromatograms(rawFilePath, analysisParameters);
                extractor.WriteChromatogramFile(metabolites[metaboliteId].MrmTransitionCollection, processedFilePath, chromatograms);
            }
            var referenceFileId = 0;
            if (analysisParameters.AdvancedMode)
            {
                // The automatic choice uses the same QC-based selection as FindReferenceFiles,
                // applied to this metabolite's processed folder.
                if (analysisParameters.ReferenceFileID == -1)
                {
                    // This concatenation reproduces the metabolite-folder part of
                    // GetChromatogramFilePath and must stay in step with it.
                    var metaboliteFolderPath = string.Concat(projectFolderPath, StringTable.GetString(-421173489), ChromatogramKind.processed.ToString(),
                        StringTable.GetString(-421173489), metaboliteName, StringTable.GetString(-421171400), metaboliteId.ToString());
                    referenceFileId = FindReferenceFile(metaboliteFolderPath, ChromatogramKind.processed, analysisFiles, metabolites[metaboliteId].TargetTransitionIndex);
                }
                else
                {
                    referenceFileId = analysisParameters.ReferenceFileID;
                }
            }
            if (analysisParameters.AdvancedMode)
            {
                AlignAndDetectPeaks(projectFolderPath, referenceFileId, analysisFiles, metabolites[metaboliteId], analysisParameters);
            }
            else
            {
                DetectPeaksWithoutAlignment(projectFolderPath, analysisFiles, metabolites[metaboliteId], analysisParameters);
            }
            if (mainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            // A single report of 100 marks the one metabolite as done.
            backgroundWorker.ReportProgress(100);
        }
        else if (fileIndex != -1 && metaboliteIndex == -1)
        {
            // One-file scope: every metabolite's processed file is rewritten and peaks are
            // detected directly on the new chromatograms, without alignment.
            var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
            for (var i = 0; i < metabolites.Count; i++)
            {
                var metaboliteName = metabolites[i].MetaboliteName;
                var metaboliteId = metabolites[i].MetaboliteID;
                var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileIndex, ChromatogramKind.raw);
                var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileIndex, ChromatogramKind.processed);
                analysisFiles[fileIndex].AnalysisResult[metaboliteId].AnalysisParametersBean = analysisParameters;
                analysisFiles[fileIndex].AnalysisResult[metaboliteId].TargetTransitionIndex = metabolites[metaboliteId].TargetTransitionIndex;
                chromatograms = extractor.ReadSmoothedChromatograms(rawFilePath, analysisParameters);
                extractor.WriteChromatogramFile(metabolites[i].MrmTransitionCollection, processedFilePath, chromatograms);
                // Peaks are found on the chromatograms just written, so this scope never rereads
                // the processed file.
                analysisFiles[fileIndex].AnalysisResult[i].PeakAreaBeanCollection = DetectPeakAreas(analysisFiles[fileIndex].AnalysisResult[i], metabolites[metaboliteId], chromatograms);
                SelectBestPeak(analysisFiles[fileIndex].AnalysisResult[i]);
                // Reports i * 100 / count, so 4 metabolites give 0, 25, 50 and 75 and the bar
                // never shows 100 in this scope.
                backgroundWorker.ReportProgress(i * 100 / metabolites.Count);
            }
        }
        else
        {
            // Single-pair scope: one file and one metabolite are re-smoothed and re-picked, again
            // without alignment.
            var fileName = analysisFiles[fileIndex].Information.AnalysisFileName;
            var fileId = analysisFiles[fileIndex].Information.AnalysisFileID;
            var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
            var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
            var rawFilePath = GetChromatogramFilePath(rawFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.raw);
            var processedFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
            analysisFiles[fileId].AnalysisResult[metaboliteId].AnalysisParametersBean = analysisParameters;
            analysisFiles[fileId].AnalysisResult[metaboliteId].TargetTransitionIndex = metabolites[metaboliteId].TargetTransitionIndex;
            chromatograms = extractor.ReadSmoothedChromatograms(rawFilePath, analysisParameters);
            extractor.WriteChromatogramFile(metabolites[metaboliteId].MrmTransitionCollection, processedFilePath, chromatograms);
            analysisFiles[fileId].AnalysisResult[metaboliteId].PeakAreaBeanCollection = DetectPeakAreas(analysisFiles[fileId].AnalysisResult[metaboliteId], metabolites[metaboliteId], chromatograms);
            SelectBestPeak(analysisFiles[fileId].AnalysisResult[metaboliteId]);
        }
        // Without a saved project path the results stay in memory only.
        if (string.IsNullOrEmpty(mainWindow.ProjectFilePath))
        {
            return;
        }
        extractor.SaveProjectFile(mainWindow.ProjectFilePath);
    }

    /// <summary>
    /// The single bar shows the reported percentage directly.
    /// </summary>
    private void ChromatogramExtractionWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        chromatogramProgressWindow.ExtractionProgressBar.Value = e.ProgressPercentage;
    }

    /// <summary>
    /// Unlike the batch runs, errors and cancellation leave the project results in place and only
    /// report.
    /// </summary>
    private void ChromatogramExtractionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        chromatogramProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (e.Cancelled)
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
        }
        var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        if (messageBoxResult == MessageBoxResult.OK)
        {
            mainWindow.UpdateProjectFiles();
            // When chromatograms are on display they are rebuilt from the rewritten files; the
            // first view model's IDs recover which file or metabolite the view was showing.
            if (mainWindow.CurrentChromatogramResultSet != null)
            {
                var chromatogramKind = mainWindow.CurrentChromatogramResultSet.ChromatogramKind;
                var analysisMode = mainWindow.CurrentChromatogramResultSet.AnalysisMode;
                var fileId = mainWindow.CurrentChromatogramResultSet.ChromatogramViewModelCollection[0].FileId;
                var metaboliteId = mainWindow.CurrentChromatogramResultSet.ChromatogramViewModelCollection[0].MetaboliteId;
                if (analysisMode == AnalysisMode.MetaboliteView)
                {
                    // MetaboliteId is passed as the metabolite position, relying on metabolite IDs
                    // matching positions in the library list.
                    mainWindow.CurrentChromatogramResultSet = BuildChromatogramViewModels(mainWindow.ProjectFolderPath, analysisMode, metaboliteId, chromatogramKind,
                        mainWindow.AnalysisFileBeanCollection, mainWindow.CurrentLibraryProperty);
                }
                else if (analysisMode == AnalysisMode.FileView)
                {
                    mainWindow.CurrentChromatogramResultSet = BuildChromatogramViewModels(mainWindow.ProjectFolderPath, analysisMode, fileId, chromatogramKind,
                        mainWindow.AnalysisFileBeanCollection, mainWindow.CurrentLibraryProperty);
                }
                mainWindow.RefreshChromatogramViewer();
            }
        }
    }

    /// <summary>
    /// Builds library chromatograms from one RDAM file. Each transition's chromatogram comes from
    /// the first source whose flag is set: metabolite-name keys, transition keys, then spectrum
    /// data; with none set an empty chromatogram is used. Each metabolite's record comes from
    /// CreateLibraryQuantitativeInformation, which also updates the metabolite's retention time and
    /// amplitude ratios.
    /// </summary>
    private void SingleRdamFileWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var projectProperty = (ProjectPropertyBean)arguments[1];
        var rdamProperty = (RdamPropertyBean)arguments[2];
        var analysisFile = (AnalysisFileBean)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        // Library chromatograms live under their own folder with raw and processed subfolders, one
        // file per metabolite rather than per file and metabolite.
        var libraryFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.library;
        CreateLibraryDirectories(libraryFolderPath);
        var extractor = new ChromatogramExtractor();
        using (var dataAccess = new RDAMfileDataAccess(analysisFile.Information.AnalysisFilePath))
        {
            var groupIndex = rdamProperty.RdamFilePathDictionary[analysisFile.Information.AnalysisFilePath];
            var measurementId = rdamProperty.RdamFileContentBeanCollection[groupIndex].FileIdMeasurementIdDictionary[analysisFile.Information.AnalysisFileID];
            var measurement = dataAccess.Measurements[measurementId];
            ObservableCollection<RDAM_Spectrum> spectra = null;
            // Scans are loaded only when spectrum data may be used; otherwise spectra stays null
            // and the spectrum branch below is never taken.
            if (projectProperty.UseSpectrumData)
            {
                var firstFunction = measurement.Functions[0];
                spectra = new ObservableCollection<RDAM_Spectrum>(firstFunction.RetrieveAllScans_Raw());
            }
            for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
            {
                var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                var filters = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection;
                var rawChromatograms = new List<List<double[]>>();
                var smoothedChromatograms = new List<List<double[]>>();
                var rawFilePath = GetLibraryChromatogramFilePath(libraryFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw,
                    metaboliteName, metaboliteId, ChromatogramKind.raw);
                var processedFilePath = GetLibraryChromatogramFilePath(libraryFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed,
                    metaboliteName, metaboliteId, ChromatogramKind.processed);
                for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                {
                    List<double[]> chromatogram;
                    if (projectProperty.UseMetaboliteNameKeys)
                    {
                        var key = string.Concat(metaboliteName, StringTable.GetString(-421171400),
                            Math.Round(transitions[transitionIndex].PrecursorMz, 0).ToString(), StringTable.GetString(-421171400),
                            Math.Round(transitions[transitionIndex].ProductMz, 0).ToString());
                        var function = (RDAM_FunctionElem)measurement.GetFunction(rdamProperty.MetaboliteTransitionFunctionDictionary[key]);
                        chromatogram = function.Get_BPC();
                    }
                    else if (projectProperty.UseTransitionKeys)
                    {
                        var function = (RDAM_FunctionElem)measurement.GetFunction(rdamProperty.TransitionFunctionDictionary[
                            Math.Round(transitions[transitionIndex].PrecursorMz, 0).ToString() + StringTable.GetString(-421171400) +
                            Math.Round(transitions[transitionIndex].ProductMz, 0).ToString()]);
                        chromatogram = function.Get_BPC();
                    }
                    else if (projectProperty.UseSpectrumData)
                    {
                        chromatogram = GetSpectrumChromatogram(spectra, transitions[transitionIndex], filters[transitionIndex], projectProperty.SwathExperimentDictionary);
                    }
                    else
                    {
                        // An empty chromatogram keeps one entry per transition in the lists
                        // written below.
                        chromatogram = new List<double[]>();
                    }
                    // The cut is applied after extraction for every source; for spectrum data it
                    // re-applies the same borders.
                    if (filters[transitionIndex].BorderMinimum > float.MinValue && filters[transitionIndex].BorderMaximum < float.MaxValue)
                    {
                        chromatogram = CutChromatogram(chromatogram, filters[transitionIndex].BorderMinimum, filters[transitionIndex].BorderMaximum);
                    }
                    var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                    rawChromatograms.Add(chromatogram);
                    smoothedChromatograms.Add(smoothedChromatogram);
                }
                extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                // Records are built from the smoothed chromatograms, so library peaks, RT and
                // ratios reflect the smoothing.
                analysisFile.AnalysisResult.Add(CreateLibraryQuantitativeInformation(analysisParameters, analysisFile.Information.AnalysisFileName,
                    analysisFile.Information.AnalysisFileID, metabolites[metaboliteIndex], smoothedChromatograms));
                if (mainWindow.IsCancellationRequested)
                {
                    e.Cancel = true;
                    return;
                }
                // metaboliteIndex * 100 / count: with 4 metabolites the reports are 0, 25, 50 and
                // 75.
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / metabolites.Count);
            }
        }
    }

    /// <summary>
    /// The single bar shows the reported percentage directly.
    /// </summary>
    private void SingleRdamFileWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        chromatogramProgressWindow.ExtractionProgressBar.Value = e.ProgressPercentage;
    }

    /// <summary>
    /// On success and OK the main window reloads the library property and marks the library as
    /// changed before saving project files; errors and cancellation only report.
    /// </summary>
    private void SingleRdamFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        chromatogramProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (!e.Cancelled)
        {
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421180317), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                mainWindow.UpdateLibraryProperty();
                mainWindow.IsLibraryUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }

    /// <summary>
    /// mzML counterpart of the single RDAM worker with its own source order: stored chromatogram
    /// positions, transition keys, then spectrum data.
    /// </summary>
    private void SingleMzmlFileWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var arguments = (object[])e.Argument;
        var projectFolderPath = arguments[0].ToString();
        var projectProperty = (ProjectPropertyBean)arguments[1];
        var mzmlProperty = (MzmlPropertyBean)arguments[2];
        var analysisFile = (AnalysisFileBean)arguments[3];
        var libraryProperty = (LibraryPropertyBean)arguments[4];
        var analysisParameters = (AnalysisParametersBean)arguments[5];
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        var libraryFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.library;
        CreateLibraryDirectories(libraryFolderPath);
        var extractor = new ChromatogramExtractor();
        using (var dataAccess = new MZML_DataAccess(analysisFile.Information.AnalysisFilePath))
        {
            _ = mzmlProperty.MzmlFilePathDictionary[analysisFile.Information.AnalysisFilePath];
            var spectra = new List<MZML_Spectrum>();
            var chromatograms = new List<MZML_Chromatogram>();
            // Only one of the two lists is loaded and the other stays empty, so the
            // chromatogram-based sources need UseSpectrumData off.
            if (projectProperty.UseSpectrumData)
            {
                spectra = dataAccess.GetAllMZML_Spectrum();
            }
            else
            {
                chromatograms = dataAccess.GetAllMZML_Chromatogram();
            }
            for (var metaboliteIndex = 0; metaboliteIndex < metabolites.Count; metaboliteIndex++)
            {
                var metaboliteName = metabolites[metaboliteIndex].MetaboliteName;
                var metaboliteId = metabolites[metaboliteIndex].MetaboliteID;
                var transitions = metabolites[metaboliteIndex].MrmTransitionCollection;
                var filters = metabolites[metaboliteIndex].MrmChromatogramFilterInformationCollection;
                var rawChromatograms = new List<List<double[]>>();
                var smoothedChromatograms = new List<List<double[]>>();
                var rawFilePath = GetLibraryChromatogramFilePath(libraryFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw,
                    metaboliteName, metaboliteId, ChromatogramKind.raw);
                var processedFilePath = GetLibraryChromatogramFilePath(libraryFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed,
                    metaboliteName, metaboliteId, ChromatogramKind.processed);
                for (var transitionIndex = 0; transitionIndex < transitions.Count; transitionIndex++)
                {
                    List<double[]> chromatogram;
                    if (projectProperty.UseChromatogramIndexes)
                    {
                        var chromatogramIndex = metabolites[metaboliteIndex].ChromatogramIndexCollection[transitionIndex];
                        chromatogram = GetMrmChromatogram(chromatograms, chromatogramIndex);
                    }
                    else if (projectProperty.UseTransitionKeys)
                    {
                        var chromatogramIndex = mzmlProperty.TransitionChromatogramIndexDictionary[
                            ((int)Math.Round(transitions[transitionIndex].PrecursorMz, 0)).ToString() + StringTable.GetString(-421171400) +
                            ((int)Math.Round(transitions[transitionIndex].ProductMz, 0)).ToString()];
                        chromatogram = GetMrmChromatogram(chromatograms, chromatogramIndex);
                    }
                    else if (projectProperty.UseSpectrumData)
                    {
                        chromatogram = GetSpectrumChromatogram(spectra, transitions[transitionIndex], filters[transitionIndex], projectProperty.SwathExperimentDictionary);
                    }
                    else
                    {
                        chromatogram = new List<double[]>();
                    }
                    if (filters[transitionIndex].BorderMinimum > float.MinValue && filters[transitionIndex].BorderMaximum < float.MaxValue)
                    {
                        chromatogram = CutChromatogram(chromatogram, filters[transitionIndex].BorderMinimum, filters[transitionIndex].BorderMaximum);
                    }
                    var smoothedChromatogram = SmoothChromatogram(chromatogram, analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
                    rawChromatograms.Add(chromatogram);
                    smoothedChromatograms.Add(smoothedChromatogram);
                }
                extractor.WriteChromatogramFile(transitions, rawFilePath, rawChromatograms);
                extractor.WriteChromatogramFile(transitions, processedFilePath, smoothedChromatograms);
                analysisFile.AnalysisResult.Add(CreateLibraryQuantitativeInformation(analysisParameters, analysisFile.Information.AnalysisFileName,
                    analysisFile.Information.AnalysisFileID, metabolites[metaboliteIndex], smoothedChromatograms));
                if (mainWindow.IsCancellationRequested)
                {
                    e.Cancel = true;
                    return;
                }
                backgroundWorker.ReportProgress(metaboliteIndex * 100 / metabolites.Count);
            }
        }
    }

    private void SingleMzmlFileWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        chromatogramProgressWindow.ExtractionProgressBar.Value = e.ProgressPercentage;
    }

    private void SingleMzmlFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.IsEnabled = true;
        mainWindow.IsProcessing = false;
        chromatogramProgressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(mainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (!e.Cancelled)
        {
            var messageBoxResult = MessageBox.Show(mainWindow, StringTable.GetString(-421180317), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                mainWindow.UpdateLibraryProperty();
                mainWindow.IsLibraryUpdatedFlag = true;
                mainWindow.UpdateProjectFiles();
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }

    /// <summary>
    /// Creates the per-file record the batch runs add before peak detection: height quantification,
    /// a copy of the transition list and a fresh parameters object copied field by field.
    /// </summary>
    private ChromatogramQuantitativeInformationBean CreateQuantitativeInformation(AnalysisParametersBean analysisParameters, string fileName, int fileId,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite)
    {
        var quantitativeInformation = new ChromatogramQuantitativeInformationBean();
        quantitativeInformation.ChromatogramQuantificationMode = ChromatogramQuantitativeMode.Height;
        quantitativeInformation.FileName = fileName;
        quantitativeInformation.FileId = fileId;
        quantitativeInformation.MetaboliteName = metabolite.MetaboliteName;
        quantitativeInformation.MetaboliteID = metabolite.MetaboliteID;
        quantitativeInformation.MrmrTransitionCollection = new ObservableCollection<MrmTransitionBean>(metabolite.MrmTransitionCollection);
        quantitativeInformation.TargetTransitionIndex = metabolite.TargetTransitionIndex;
        // A separate parameters object per record lets one record's settings change without
        // touching the others.
        var parameters = new AnalysisParametersBean();
        parameters.AmplitudeNoiseFactor = analysisParameters.AmplitudeNoiseFactor;
        parameters.AmplitudeTolerance = analysisParameters.AmplitudeTolerance;
        parameters.SlopeNoiseFactor = analysisParameters.SlopeNoiseFactor;
        parameters.MinimumAmplitude = analysisParameters.MinimumAmplitude;
        parameters.MinimumDatapoints = analysisParameters.MinimumDatapoints;
        parameters.RtTolerance = analysisParameters.RtTolerance;
        parameters.SmoothingLevel = analysisParameters.SmoothingLevel;
        parameters.SmoothingMethod = analysisParameters.SmoothingMethod;
        parameters.MinimumPosterior = analysisParameters.MinimumPosterior;
        parameters.PeaktopNoiseFactor = analysisParameters.PeaktopNoiseFactor;
        parameters.AdvancedMode = analysisParameters.AdvancedMode;
        parameters.MinSlackParameter = analysisParameters.MinSlackParameter;
        parameters.SegmentParameter = analysisParameters.SegmentParameter;
        parameters.MaxSlackParameter = analysisParameters.MaxSlackParameter;
        parameters.ColumnType = analysisParameters.ColumnType;
        parameters.BorderLimit = analysisParameters.BorderLimit;
        // Stored records never carry a fixed reference file; -1 is the value the re-extraction
        // worker treats as an automatic choice.
        parameters.ReferenceFileID = -1;
        parameters.PeakSelectionMode = analysisParameters.PeakSelectionMode;
        parameters.QuantificationMode = analysisParameters.QuantificationMode;
        quantitativeInformation.AnalysisParametersBean = parameters;
        return quantitativeInformation;
    }

    /// <summary>
    /// Runs differential peak detection on the target transition only, then converts the peaks and
    /// scores them against all transitions.
    /// </summary>
    private ObservableCollection<PeakAreaBean> DetectPeakAreas(ChromatogramQuantitativeInformationBean quantitativeInformation,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite, List<List<double[]>> chromatograms)
    {
        var parameters = quantitativeInformation.AnalysisParametersBean;
        var targetTransitionIndex = quantitativeInformation.TargetTransitionIndex;
        var peakDetection = new PeakDetection();
        var detectedPeaks = peakDetection.GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(parameters.MinimumDatapoints,
            parameters.MinimumAmplitude, parameters.AmplitudeNoiseFactor, parameters.SlopeNoiseFactor, parameters.PeaktopNoiseFactor, chromatograms[targetTransitionIndex]);
        return ConvertToPeakAreas(detectedPeaks, quantitativeInformation, metabolite, chromatograms);
    }

    /// <summary>
    /// Aligned variant: the same detection, with the warped chromatogram passed on so the peaks get
    /// aligned retention times.
    /// </summary>
    private ObservableCollection<PeakAreaBean> DetectPeakAreas(ChromatogramQuantitativeInformationBean quantitativeInformation,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite, List<List<double[]>> chromatograms, List<double[]> alignedChromatogram)
    {
        var parameters = quantitativeInformation.AnalysisParametersBean;
        var targetTransitionIndex = quantitativeInformation.TargetTransitionIndex;
        var peakDetection = new PeakDetection();
        var detectedPeaks = peakDetection.GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(parameters.MinimumDatapoints,
            parameters.MinimumAmplitude, parameters.AmplitudeNoiseFactor, parameters.SlopeNoiseFactor, parameters.PeaktopNoiseFactor, chromatograms[targetTransitionIndex]);
        return ConvertToPeakAreas(detectedPeaks, quantitativeInformation, metabolite, chromatograms, alignedChromatogram);
    }

    /// <summary>
    /// Converts detected peaks and gives each an aligned retention time. Every peak starts with its
    /// own peak-top RT; then each warped point whose column 2 brackets a peak's top scan between
    /// its floor and ceiling assigns its column 1 value as that peak's aligned RT, and RT
    /// similarity is recomputed from it.
    /// </summary>
    private ObservableCollection<PeakAreaBean> ConvertToPeakAreas(ObservableCollection<DetectedPeakInformationBean> detectedPeaks,
        ChromatogramQuantitativeInformationBean quantitativeInformation, LibraryMetaboliteMrmTransitionsInformationBean metabolite,
        List<List<double[]>> chromatograms, List<double[]> alignedChromatogram)
    {
        var peakAreas = new ObservableCollection<PeakAreaBean>();
        // No peaks yields an empty collection, not null.
        if (detectedPeaks == null || detectedPeaks.Count == 0)
        {
            return peakAreas;
        }
        for (var i = 0; i < detectedPeaks.Count; i++)
        {
            var peakArea = ConvertToPeakArea(detectedPeaks[i]);
            peakArea.AlignedRetentionTime = peakArea.RtAtPeakTop;
            // RT similarity is a Gaussian of the RT difference in units of RtTolerance: library RT
            // 5.0, peak at 5.1 and tolerance 0.1 give exp(-0.5), about 0.61.
            peakArea.RtSimilarityValue = (float)Math.Exp(-0.5 * Math.Pow((metabolite.RetentionTime - peakArea.RtAtPeakTop) / quantitativeInformation.AnalysisParametersBean.RtTolerance, 2.0));
            peakAreas.Add(peakArea);
        }
        for (var i = 0; i < alignedChromatogram.Count; i++)
        {
            for (var j = 0; j < peakAreas.Count; j++)
            {
                // Both breaks rely on the peaks being ordered by peak-top scan, with the first and
                // last entries taken as lowest and highest; warped points outside that span match
                // nothing.
                if (Math.Ceiling(alignedChromatogram[i][2]) < peakAreas[0].ScanNumberAtPeakTop || Math.Floor(alignedChromatogram[i][2]) > peakAreas[peakAreas.Count - 1].ScanNumberAtPeakTop)
                {
                    break;
                }
                // A warped point at 41.3 brackets scans 41 and 42, so a peak topping at either
                // scan takes that point's RT; later brackets overwrite earlier ones for the same
                // peak.
                if (Math.Floor(alignedChromatogram[i][2]) <= peakAreas[j].ScanNumberAtPeakTop && peakAreas[j].ScanNumberAtPeakTop <= Math.Ceiling(alignedChromatogram[i][2]))
                {
                    peakAreas[j].AlignedRetentionTime = (float)alignedChromatogram[i][1];
                    peakAreas[j].RtSimilarityValue = (float)Math.Exp(-0.5 * Math.Pow((metabolite.RetentionTime - peakAreas[j].AlignedRetentionTime) / quantitativeInformation.AnalysisParametersBean.RtTolerance, 2.0));
                }
            }
            // Once the warped points pass the last peak's top scan, no remaining point can match.
            if (Math.Ceiling(alignedChromatogram[i][2]) > peakAreas[peakAreas.Count - 1].ScanNumberAtPeakTop)
            {
                break;
            }
        }
        // Scoring runs after all RT similarities are final because the total score uses them.
        ScorePeakAreas(chromatograms, quantitativeInformation, metabolite, peakAreas);
        return peakAreas;
    }

    /// <summary>
    /// Unaligned conversion: RT similarity uses the peak-top RT directly, and AlignedRetentionTime
    /// stays at the -1 set by ConvertToPeakArea.
    /// </summary>
    private ObservableCollection<PeakAreaBean> ConvertToPeakAreas(ObservableCollection<DetectedPeakInformationBean> detectedPeaks,
        ChromatogramQuantitativeInformationBean quantitativeInformation, LibraryMetaboliteMrmTransitionsInformationBean metabolite,
        List<List<double[]>> chromatograms)
    {
        var peakAreas = new ObservableCollection<PeakAreaBean>();
        if (detectedPeaks == null || detectedPeaks.Count == 0)
        {
            return peakAreas;
        }
        for (var i = 0; i < detectedPeaks.Count; i++)
        {
            var peakArea = ConvertToPeakArea(detectedPeaks[i]);
            peakArea.RtSimilarityValue = (float)Math.Exp(-0.5 * Math.Pow((metabolite.RetentionTime - peakArea.RtAtPeakTop) / quantitativeInformation.AnalysisParametersBean.RtTolerance, 2.0));
            peakAreas.Add(peakArea);
        }
        ScorePeakAreas(chromatograms, quantitativeInformation, metabolite, peakAreas);
        return peakAreas;
    }

    /// <summary>
    /// Plain conversion with no similarity or score; every derived field keeps its -1 marker.
    /// </summary>
    private ObservableCollection<PeakAreaBean> ConvertToPeakAreas(ObservableCollection<DetectedPeakInformationBean> detectedPeaks)
    {
        var peakAreas = new ObservableCollection<PeakAreaBean>();
        if (detectedPeaks == null || detectedPeaks.Count == 0)
        {
            return peakAreas;
        }
        for (var i = 0; i < detectedPeaks.Count; i++)
        {
            peakAreas.Add(ConvertToPeakArea(detectedPeaks[i]));
        }
        return peakAreas;
    }

    /// <summary>
    /// Copies detector fields one to one and marks every value computed later with -1, so unset
    /// scores can be told apart from computed ones.
    /// </summary>
    private PeakAreaBean ConvertToPeakArea(DetectedPeakInformationBean detectedPeak)
    {
        if (detectedPeak == null)
        {
            return null;
        }
        var peakArea = new PeakAreaBean();
        peakArea.AmplitudeOrderValue = detectedPeak.AmplitudeOrderValue;
        peakArea.AmplitudeScoreValue = detectedPeak.AmplitudeScoreValue;
        peakArea.AreaAboveBaseline = detectedPeak.AreaAboveBaseline;
        peakArea.AreaAboveZero = detectedPeak.AreaAboveZero;
        peakArea.BasePeakValue = detectedPeak.BasePeakValue;
        peakArea.GaussianSimilarityValue = detectedPeak.GaussianSimilarityValue;
        peakArea.IdealSlopeValue = detectedPeak.IdealSlopeValue;
        peakArea.IntensityAtLeftPeakEdge = detectedPeak.IntensityAtLeftPeakEdge;
        peakArea.IntensityAtPeakTop = detectedPeak.IntensityAtPeakTop;
        peakArea.IntensityAtRightPeakEdge = detectedPeak.IntensityAtRightPeakEdge;
        peakArea.PeakID = detectedPeak.PeakID;
        peakArea.PeakPureValue = detectedPeak.PeakPureValue;
        peakArea.RtAtLeftPeakEdge = detectedPeak.RtAtLeftPeakEdge;
        peakArea.RtAtPeakTop = detectedPeak.RtAtPeakTop;
        peakArea.RtAtRightPeakEdge = detectedPeak.RtAtRightPeakEdge;
        peakArea.ScanNumberAtLeftPeakEdge = detectedPeak.ScanNumAtLeftPeakEdge;
        peakArea.ScanNumberAtPeakTop = detectedPeak.ScanNumAtPeakTop;
        peakArea.ScanNumberAtRightPeakEdge = detectedPeak.ScanNumAtRightPeakEdge;
        peakArea.ShapenessValue = detectedPeak.ShapnessValue;
        peakArea.SymmetryValue = detectedPeak.SymmetryValue;
        peakArea.NormalizedAreaAboveBaseline = -1f;
        peakArea.NormalizedAreaAboveZero = -1f;
        peakArea.NormalizedIntensity = -1f;
        peakArea.AlignedRetentionTime = -1f;
        peakArea.RtSimilarityValue = -1f;
        peakArea.AmplitudeRatioSimilatiryValue = -1f;
        peakArea.PeakShapeSimilarityValue = -1f;
        peakArea.PeakTopDifferencialValue = -1f;
        peakArea.TotalScore = -1f;
        return peakArea;
    }

    /// <summary>
    /// Reads each file's processed chromatograms for one metabolite, detects and scores peaks on
    /// them and selects the best; the selection is cleared first so a file with no qualifying peak
    /// ends with -1.
    /// </summary>
    private void DetectPeaksWithoutAlignment(string projectFolderPath, ObservableCollection<AnalysisFileBean> analysisFiles,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite, AnalysisParametersBean analysisParameters)
    {
        var extractor = new ChromatogramExtractor();
        var metaboliteName = metabolite.MetaboliteName;
        var metaboliteId = metabolite.MetaboliteID;
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            var fileName = analysisFiles[i].Information.AnalysisFileName;
            var fileId = analysisFiles[i].Information.AnalysisFileID;
            var filePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
            var chromatograms = extractor.ReadChromatogramFile(filePath);
            analysisFiles[i].AnalysisResult[metaboliteId].SelectedPeakIndex = -1;
            analysisFiles[i].AnalysisResult[metaboliteId].PeakAreaBeanCollection = DetectPeakAreas(analysisFiles[i].AnalysisResult[metaboliteId], metabolite, chromatograms);
            SelectBestPeak(analysisFiles[i].AnalysisResult[metaboliteId]);
        }
    }

    /// <summary>
    /// Aligns one metabolite across files. The reference file's target-transition chromatogram sets
    /// the warping segment size; if the library reference file's selected peak still sits at the
    /// library RT, the library chromatogram is warped onto the reference and the library RT moved
    /// to the warped position. Then each file's target transition is warped onto the reference and
    /// its peaks get aligned RTs before selection.
    /// </summary>
    private void AlignAndDetectPeaks(string projectFolderPath, int referenceFileIndex, ObservableCollection<AnalysisFileBean> analysisFiles,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite, AnalysisParametersBean analysisParameters)
    {
        var extractor = new ChromatogramExtractor();
        var alignment = new Alignment();
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        var libraryProcessedFolderPath = string.Concat(projectFolderPath, StringTable.GetString(-421173489), ChromatogramKind.library.ToString(),
            StringTable.GetString(-421173489), ChromatogramKind.processed.ToString());
        var metaboliteName = metabolite.MetaboliteName;
        var metaboliteId = metabolite.MetaboliteID;
        var referenceFilePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId,
            analysisFiles[referenceFileIndex].Information.AnalysisFileName, analysisFiles[referenceFileIndex].Information.AnalysisFileID, ChromatogramKind.processed);
        // The reference is the target transition of the reference file's processed output.
        var referenceChromatogram = extractor.ReadChromatogramFile(referenceFilePath)[metabolite.TargetTransitionIndex];
        // Segment size is points per RT unit times SegmentParameter: 600 points over 10 minutes
        // with SegmentParameter 1.0 give 60; the reference must span a non-zero RT range.
        var segmentSize = (int)(referenceChromatogram.Count / (referenceChromatogram[referenceChromatogram.Count - 1][1] - referenceChromatogram[0][1]) * analysisParameters.SegmentParameter);
        var libraryReferenceFile = AppHost.ApplicationState.MainWindow.CurrentLibraryProperty.ReferenceAnalysisFileBean;
        // The 0.001 check lets the library RT be adjusted only while it still equals the RT of the
        // library reference file's selected peak; once moved, later calls leave it alone.
        if (libraryReferenceFile != null && libraryReferenceFile.AnalysisResult.Count != 0 && libraryReferenceFile.AnalysisResult[metaboliteId].SelectedPeakIndex >= 0 &&
            Math.Abs(libraryReferenceFile.AnalysisResult[metaboliteId].PeakAreaBeanCollection[libraryReferenceFile.AnalysisResult[metaboliteId].SelectedPeakIndex].RtAtPeakTop - metabolite.RetentionTime) < 0.001)
        {
            var libraryFilePath = GetLibraryChromatogramFilePath(libraryProcessedFolderPath, metaboliteName, metaboliteId, ChromatogramKind.processed);
            var libraryChromatogram = extractor.ReadChromatogramFile(libraryFilePath)[metabolite.TargetTransitionIndex];
            var alignedLibraryChromatogram = alignment.CorrelationOptimizedWarping(analysisParameters.MinSlackParameter, analysisParameters.MaxSlackParameter,
                segmentSize, referenceChromatogram, libraryChromatogram, analysisParameters.BorderLimit);
            // This rewrites the library metabolite's RetentionTime, which RT similarity and
            // SelectBestPeak then use for every file.
            metabolite.RetentionTime = GetAlignedRetentionTime(alignedLibraryChromatogram, libraryReferenceFile.AnalysisResult[metaboliteId], metabolite);
        }
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            var fileName = analysisFiles[i].Information.AnalysisFileName;
            var fileId = analysisFiles[i].Information.AnalysisFileID;
            var filePath = GetChromatogramFilePath(processedFolderPath, metaboliteName, metaboliteId, fileName, fileId, ChromatogramKind.processed);
            var chromatograms = extractor.ReadChromatogramFile(filePath);
            var alignedChromatogram = alignment.CorrelationOptimizedWarping(analysisParameters.MinSlackParameter, analysisParameters.MaxSlackParameter,
                segmentSize, referenceChromatogram, chromatograms[metabolite.TargetTransitionIndex], analysisParameters.BorderLimit);
            // Cleared before detection so a file with no qualifying peak ends with -1.
            analysisFiles[i].AnalysisResult[metaboliteId].SelectedPeakIndex = -1;
            analysisFiles[i].AnalysisResult[metaboliteId].PeakAreaBeanCollection = DetectPeakAreas(analysisFiles[i].AnalysisResult[metaboliteId], metabolite, chromatograms, alignedChromatogram);
            SelectBestPeak(analysisFiles[i].AnalysisResult[metaboliteId]);
        }
    }

    /// <summary>
    /// Chooses one reference file per metabolite, iterating the first file's records so the list
    /// order matches metabolite order.
    /// </summary>
    private List<int> FindReferenceFiles(string projectFolderPath, ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        var referenceFileIds = new List<int>();
        var processedFolderPath = projectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed;
        for (var i = 0; i < analysisFiles[0].AnalysisResult.Count; i++)
        {
            var metaboliteFolderPath = string.Concat(processedFolderPath, StringTable.GetString(-421173489), analysisFiles[0].AnalysisResult[i].MetaboliteName,
                StringTable.GetString(-421171400), analysisFiles[0].AnalysisResult[i].MetaboliteID.ToString());
            referenceFileIds.Add(FindReferenceFile(metaboliteFolderPath, ChromatogramKind.processed, analysisFiles, analysisFiles[0].AnalysisResult[i].TargetTransitionIndex));
        }
        return referenceFileIds;
    }

    /// <summary>
    /// Picks a reference among QC files: each QC file's chromatogram for transitionIndex is reduced
    /// to one value by Gravity(chromatogram, 1, 3). Otherwise the file is the one whose value
    /// GetNearestIndex finds nearest the midpoint of the largest and smallest values; for values
    /// 4.0, 5.5 and 6.0 the midpoint is 5.0.
    /// </summary>
    private int FindReferenceFile(string metaboliteFolderPath, ChromatogramKind chromatogramKind, ObservableCollection<AnalysisFileBean> analysisFiles, int transitionIndex)
    {
        var extractor = new ChromatogramExtractor();
        var basicMathematics = new BasicMathmatics();
        var gravities = new List<double>();
        var fileIds = new List<int>();
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            // Only QC files are candidates.
            if (analysisFiles[i].Information.AnalysisFileType == AnalysisFileType.QC)
            {
                // Builds the same path GetChromatogramFilePath would for this folder, file and
                // kind.
                var filePath = string.Concat(metaboliteFolderPath, StringTable.GetString(-421173489), analysisFiles[i].Information.AnalysisFileName,
                    StringTable.GetString(-421171400), analysisFiles[i].Information.AnalysisFileID.ToString(), StringTable.GetString(-421175069), chromatogramKind.ToString());
                // Reads each QC file's processed output, so the extraction phase must already have
                // written it.
                var chromatogram = extractor.ReadChromatogramFile(filePath)[transitionIndex];
                gravities.Add(basicMathematics.Gravity(chromatogram, 1, 3));
                fileIds.Add(analysisFiles[i].Information.AnalysisFileID);
            }
        }
        // With one or two QC files the midpoint step is skipped and the first QC file is returned.
        if (gravities.Count == 1 || gravities.Count == 2)
        {
            return fileIds[0];
        }
        var maximum = basicMathematics.Max(gravities.ToArray());
        var minimum = basicMathematics.Min(gravities.ToArray());
        var middle = (maximum + minimum) / 2.0;
        // Returns an AnalysisFileID, which callers use as a position in analysisFiles.
        return fileIds[basicMathematics.GetNearestIndex(gravities.ToArray(), middle)];
    }

    /// <summary>
    /// Scores every peak of one record. With a single transition, or transitions of unequal length,
    /// only amplitude score and RT similarity feed a two-term score and the other similarities are
    /// set to -1000. Otherwise each peak's target-transition window is compared with every other
    /// transition's window widened by margin scans on each side.
    /// </summary>
    private void ScorePeakAreas(List<List<double[]>> chromatograms, ChromatogramQuantitativeInformationBean quantitativeInformation,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite, ObservableCollection<PeakAreaBean> peakAreas)
    {
        var neighbourChromatograms = new List<List<double>>();
        var targetIntensities = new List<double>();
        var peakTopIntensities = new List<double>();
        // Shift range for the shape comparison: CalculateSimilarities tries offsets from -10 to
        // +10 scans.
        var margin = 10;
        var isSameLength = true;
        if (chromatograms.Count != 1)
        {
            for (var i = 0; i < chromatograms.Count - 1; i++)
            {
                if (chromatograms[i].Count != chromatograms[i + 1].Count)
                {
                    isSameLength = false;
                }
            }
        }
        for (var i = 0; i < peakAreas.Count; i++)
        {
            if (chromatograms.Count == 1 || !isSameLength)
            {
                peakAreas[i].AmplitudeRatioSimilatiryValue = -1000f;
                peakAreas[i].PeakTopDifferencialValue = -1000f;
                peakAreas[i].PeakShapeSimilarityValue = -1000f;
                peakAreas[i].TotalScore = CalculateTotalScore(peakAreas[i].AmplitudeScoreValue, peakAreas[i].RtSimilarityValue);
            }
            else
            {
                // Rebuilt per peak; every transition contributes its intensity at the target
                // peak's top scan, in transition order.
                peakTopIntensities = new List<double>();
                neighbourChromatograms = new List<List<double>>();
                for (var j = 0; j < chromatograms.Count; j++)
                {
                    peakTopIntensities.Add(chromatograms[j][peakAreas[i].ScanNumberAtPeakTop][3]);
                    if (j == quantitativeInformation.TargetTransitionIndex)
                    {
                        targetIntensities = new List<double>();
                        // The target window runs from the left to the right edge scan inclusive.
                        for (var k = peakAreas[i].ScanNumberAtLeftPeakEdge; k <= peakAreas[i].ScanNumberAtRightPeakEdge; k++)
                        {
                            targetIntensities.Add(chromatograms[j][k][3]);
                        }
                    }
                    else
                    {
                        var neighbourIntensities = new List<double>();
                        // Neighbour windows are 2 × margin points longer than the target window so
                        // every shift stays inside them; positions before scan 0 or past the end
                        // are filled with 0.
                        for (var k = peakAreas[i].ScanNumberAtLeftPeakEdge - margin; k <= peakAreas[i].ScanNumberAtRightPeakEdge + margin; k++)
                        {
                            if (k < 0)
                            {
                                neighbourIntensities.Add(0.0);
                            }
                            else if (k >= chromatograms[0].Count)
                            {
                                neighbourIntensities.Add(0.0);
                            }
                            else
                            {
                                neighbourIntensities.Add(chromatograms[j][k][3]);
                            }
                        }
                        neighbourChromatograms.Add(neighbourIntensities);
                    }
                }
                var similarities = CalculateSimilarities(quantitativeInformation.TargetTransitionIndex, margin, targetIntensities, neighbourChromatograms,
                    peakTopIntensities, metabolite.AmplitudeRatioCollection);
                peakAreas[i].AmplitudeRatioSimilatiryValue = similarities[0];
                // Scales the average best shift from scans to RT: peak top at 5.10 min and scan 50
                // with the left edge at 5.00 min and scan 40 give 0.01 per scan, so a shift of 2
                // scans becomes 0.02.
                peakAreas[i].PeakTopDifferencialValue = (peakAreas[i].RtAtPeakTop - peakAreas[i].RtAtLeftPeakEdge) /
                    (peakAreas[i].ScanNumberAtPeakTop - peakAreas[i].ScanNumberAtLeftPeakEdge) * similarities[1];
                peakAreas[i].PeakShapeSimilarityValue = similarities[2];
                // A negative amplitude ratio similarity means the library ratios are undefined, so
                // the four-term score without that term is used.
                if (peakAreas[i].AmplitudeRatioSimilatiryValue < 0f)
                {
                    peakAreas[i].TotalScore = CalculateTotalScore(peakAreas[i].AmplitudeScoreValue, peakAreas[i].RtSimilarityValue,
                        peakAreas[i].PeakShapeSimilarityValue, peakAreas[i].PeakTopDifferencialValue);
                }
                else
                {
                    peakAreas[i].TotalScore = CalculateTotalScore(peakAreas[i].AmplitudeScoreValue, peakAreas[i].RtSimilarityValue,
                        peakAreas[i].AmplitudeRatioSimilatiryValue, peakAreas[i].PeakShapeSimilarityValue, peakAreas[i].PeakTopDifferencialValue);
                }
            }
        }
    }

    /// <summary>
    /// Finds where the library reference file's selected peak lands after warping: among warped
    /// points whose RT lies within three RT tolerances of the library RT, the one whose column 2 is
    /// nearest the selected peak-top scan gives the new RT. With RT 5.0 and tolerance 0.1 the
    /// window is 4.7 to 5.3.
    /// </summary>
    private float GetAlignedRetentionTime(List<double[]> alignedChromatogram, ChromatogramQuantitativeInformationBean quantitativeInformation,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite)
    {
        var selectedPeakIndex = quantitativeInformation.SelectedPeakIndex;
        var nearestIndex = -1;
        var minimumDifference = double.MaxValue;
        for (var i = 0; i < alignedChromatogram.Count; i++)
        {
            if (alignedChromatogram[i][1] < metabolite.RetentionTime - quantitativeInformation.AnalysisParametersBean.RtTolerance * 3.0)
            {
                continue;
            }
            // Breaking on the first point past the window relies on the warped points being in
            // ascending RT.
            if (alignedChromatogram[i][1] > metabolite.RetentionTime + quantitativeInformation.AnalysisParametersBean.RtTolerance * 3.0)
            {
                break;
            }
            var difference = Math.Abs(alignedChromatogram[i][2] - quantitativeInformation.PeakAreaBeanCollection[selectedPeakIndex].ScanNumberAtPeakTop);
            if (difference < minimumDifference)
            {
                minimumDifference = difference;
                nearestIndex = i;
            }
        }
        if (nearestIndex >= 0)
        {
            return (float)alignedChromatogram[nearestIndex][1];
        }
        // No point inside the window leaves the library RT unchanged.
        return metabolite.RetentionTime;
    }

    /// <summary>
    /// Selects the highest-scoring peak whose top lies within RtTolerance of the library RT and
    /// stores its peak-top intensity as the quantification value. If no peak qualifies, or the best
    /// score is below MinimumPosterior, both fields become -1.
    /// </summary>
    private void SelectBestPeak(ChromatogramQuantitativeInformationBean quantitativeInformation)
    {
        if (quantitativeInformation.PeakAreaBeanCollection == null || quantitativeInformation.PeakAreaBeanCollection.Count == 0)
        {
            quantitativeInformation.SelectedPeakIndex = -1;
            quantitativeInformation.QuantificationValue = -1;
            return;
        }
        var maximumScore = double.MinValue;
        var selectedPeakIndex = -1;
        var quantificationValue = -1;
        // The library RT comes from the main window's current library, looked up with MetaboliteID
        // as a position.
        var metabolites = AppHost.ApplicationState.MainWindow.CurrentLibraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        for (var i = 0; i < quantitativeInformation.PeakAreaBeanCollection.Count; i++)
        {
            // Strict greater-than keeps the earliest peak on equal scores.
            if (quantitativeInformation.PeakAreaBeanCollection[i].TotalScore > maximumScore &&
                Math.Abs(quantitativeInformation.PeakAreaBeanCollection[i].RtAtPeakTop - metabolites[quantitativeInformation.MetaboliteID].RetentionTime) <= quantitativeInformation.AnalysisParametersBean.RtTolerance)
            {
                maximumScore = quantitativeInformation.PeakAreaBeanCollection[i].TotalScore;
                selectedPeakIndex = i;
                quantificationValue = quantitativeInformation.PeakAreaBeanCollection[i].IntensityAtPeakTop;
            }
        }
        // When no peak passed the RT check, maximumScore is still double.MinValue and fails this
        // test, giving -1.
        if (maximumScore < quantitativeInformation.AnalysisParametersBean.MinimumPosterior)
        {
            quantitativeInformation.SelectedPeakIndex = -1;
            quantitativeInformation.QuantificationValue = -1;
            return;
        }
        quantitativeInformation.SelectedPeakIndex = selectedPeakIndex;
        quantitativeInformation.QuantificationValue = quantificationValue;
    }

    /// <summary>
    /// Creates a library record from one file: peaks on the target transition are detected and
    /// scored, then the tallest peak, not the best-scored one, is selected. The metabolite's
    /// library RT is set to that peak's RT and, when all transitions have equal length, its
    /// amplitude ratios are recomputed from the intensities at that peak's top scan.
    /// </summary>
    private ChromatogramQuantitativeInformationBean CreateLibraryQuantitativeInformation(AnalysisParametersBean analysisParameters, string fileName, int fileId,
        LibraryMetaboliteMrmTransitionsInformationBean metabolite, List<List<double[]>> chromatograms)
    {
        var quantitativeInformation = new ChromatogramQuantitativeInformationBean();
        quantitativeInformation.ChromatogramQuantificationMode = ChromatogramQuantitativeMode.Height;
        quantitativeInformation.FileName = fileName;
        quantitativeInformation.FileId = fileId;
        quantitativeInformation.MetaboliteName = metabolite.MetaboliteName;
        quantitativeInformation.MetaboliteID = metabolite.MetaboliteID;
        quantitativeInformation.MrmrTransitionCollection = new ObservableCollection<MrmTransitionBean>(metabolite.MrmTransitionCollection);
        quantitativeInformation.NormalizedValue = -1.0;
        quantitativeInformation.TargetTransitionIndex = metabolite.TargetTransitionIndex;
        // Unlike CreateQuantitativeInformation, this record keeps a reference to the passed
        // parameters object instead of a copy.
        quantitativeInformation.AnalysisParametersBean = analysisParameters;
        var peakDetection = new PeakDetection();
        var detectedPeaks = peakDetection.GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(analysisParameters.MinimumDatapoints,
            analysisParameters.MinimumAmplitude, analysisParameters.AmplitudeNoiseFactor, analysisParameters.SlopeNoiseFactor, analysisParameters.PeaktopNoiseFactor,
            chromatograms[metabolite.TargetTransitionIndex]);
        // Scoring here uses the metabolite's RT from before the update below, so RT similarities
        // refer to the previous library RT.
        quantitativeInformation.PeakAreaBeanCollection = ConvertToPeakAreas(detectedPeaks, quantitativeInformation, metabolite, chromatograms);
        if (quantitativeInformation.PeakAreaBeanCollection != null && quantitativeInformation.PeakAreaBeanCollection.Count != 0)
        {
            var maximumIntensity = double.MinValue;
            var selectedPeakIndex = -1;
            for (var i = 0; i < quantitativeInformation.PeakAreaBeanCollection.Count; i++)
            {
                if (quantitativeInformation.PeakAreaBeanCollection[i].IntensityAtPeakTop > maximumIntensity)
                {
                    maximumIntensity = quantitativeInformation.PeakAreaBeanCollection[i].IntensityAtPeakTop;
                    selectedPeakIndex = i;
                }
            }
            quantitativeInformation.SelectedPeakIndex = selectedPeakIndex;
            // The quantification value is the peak height truncated to int.
            quantitativeInformation.QuantificationValue = (int)maximumIntensity;
            metabolite.RetentionTime = quantitativeInformation.PeakAreaBeanCollection[selectedPeakIndex].RtAtPeakTop;
            var isSameLength = true;
            if (chromatograms.Count != 1)
            {
                for (var i = 0; i < chromatograms.Count - 1; i++)
                {
                    if (chromatograms[i].Count != chromatograms[i + 1].Count)
                    {
                        isSameLength = false;
                    }
                }
            }
            if (isSameLength)
            {
                var peakTopIntensities = new List<double>();
                for (var i = 0; i < chromatograms.Count; i++)
                {
                    peakTopIntensities.Add(chromatograms[i][quantitativeInformation.PeakAreaBeanCollection[selectedPeakIndex].ScanNumberAtPeakTop][3]);
                }
                for (var i = 0; i < peakTopIntensities.Count; i++)
                {
                    // Ratios are percentages of the target rounded to one decimal: target 2000 and
                    // another transition at 700 give 35.0, and the target itself gives 100.0. The
                    // ratio list is written by position, so it must already hold one entry per
                    // transition.
                    metabolite.AmplitudeRatioCollection[i] = (float)Math.Round(peakTopIntensities[i] / peakTopIntensities[metabolite.TargetTransitionIndex] * 100.0, 1);
                }
            }
        }
        return quantitativeInformation;
    }

    /// <summary>
    /// Converts one stored mzML chromatogram into the point layout {index, RT, product m/z,
    /// intensity}; column 2 holds the chromatogram's product m/z instead of the 0 used by the other
    /// sources.
    /// </summary>
    private List<double[]> GetMrmChromatogram(List<MZML_Chromatogram> chromatograms, int chromatogramIndex)
    {
        var chromatogram = new List<double[]>();
        for (var i = 0; i < chromatograms[chromatogramIndex].ChromatogramList.Count; i++)
        {
            chromatogram.Add(new double[] { i, chromatograms[chromatogramIndex].ChromatogramList[i].RetentionTime,
                chromatograms[chromatogramIndex].ProductMz, chromatograms[chromatogramIndex].ChromatogramList[i].Intensity });
        }
        return chromatogram;
    }

    /// <summary>
    /// Builds an extracted chromatogram from interleaved mzML spectra. Spectrum i belongs to
    /// experiment i modulo the experiment count, so experiment keys must run from 0 in acquisition
    /// order. Type 1 sums MS1 intensity around the precursor in the first SCAN experiment; type 2
    /// sums intensity around the product in the first SWATH experiment whose window holds the
    /// precursor. Any other type uses experiment 0 and leaves every intensity at 0.
    /// </summary>
    private List<double[]> GetSpectrumChromatogram(List<MZML_Spectrum> spectra, MrmTransitionBean transition, MrmChromatogramFilterInformationBean filter,
        Dictionary<int, SwathExperimentBean> swathExperiments)
    {
        var chromatogram = new List<double[]>();
        var rtBegin = filter.BorderMinimum;
        var rtEnd = filter.BorderMaximum;
        // Windows are centred on the transition: precursor 300.10 with Ms1Tolerance 0.05 covers
        // 300.05 to 300.15 inclusive.
        var precursorMzBegin = transition.PrecursorMz - filter.Ms1Tolerance;
        var precursorMzEnd = transition.PrecursorMz + filter.Ms1Tolerance;
        var productMzBegin = transition.ProductMz - filter.Ms2Tolerance;
        var productMzEnd = transition.ProductMz + filter.Ms2Tolerance;
        var extractionType = filter.ExtractionType;
        var experimentCount = swathExperiments.Count;
        var experimentId = 0;
        if (extractionType == 1)
        {
            foreach (var experiment in swathExperiments)
            {
                if (experiment.Value.MsType == MsType.SCAN)
                {
                    experimentId = experiment.Key;
                    break;
                }
            }
        }
        else if (extractionType == 2)
        {
            foreach (var experiment in swathExperiments)
            {
                // The window test is open at StartMz and closed at EndMz, so a precursor exactly
                // at StartMz does not select that window.
                if (experiment.Value.MsType == MsType.SWATH && experiment.Value.StartMz < transition.PrecursorMz && transition.PrecursorMz <= experiment.Value.EndMz)
                {
                    experimentId = experiment.Key;
                    break;
                }
            }
        }
        // Scan numbers are renumbered from 0 over the kept spectra rather than taken from the
        // file.
        var scanNumber = 0;
        for (var i = 0; i < spectra.Count; i++)
        {
            if (i % experimentCount != experimentId)
            {
                continue;
            }
            var spectrum = spectra[i];
            // Spectra before the RT window are skipped and the first one after it ends the loop,
            // which relies on ascending retention time.
            if (spectrum.RetentionTime < rtBegin)
            {
                continue;
            }
            if (spectrum.RetentionTime > rtEnd)
            {
                break;
            }
            var intensity = 0.0;
            var peaks = spectrum.SpectrumList;
            switch (extractionType)
            {
                case 1:
                    // FindStartIndex gives a position at or before the first peak in range; the
                    // continue skips lower m/z left over, and the break relies on peaks sorted by
                    // m/z.
                    for (var j = FindStartIndex(precursorMzBegin, peaks); j < peaks.Count; j++)
                    {
                        if (peaks[j].Mz < precursorMzBegin)
                        {
                            continue;
                        }
                        if (precursorMzBegin <= peaks[j].Mz && peaks[j].Mz <= precursorMzEnd)
                        {
                            intensity += peaks[j].Intensity;
                        }
                        else if (peaks[j].Mz > precursorMzEnd)
                        {
                            break;
                        }
                    }
                    break;
                case 2:
                    for (var j = FindStartIndex(productMzBegin, peaks); j < peaks.Count; j++)
                    {
                        if (peaks[j].Mz < productMzBegin)
                        {
                            continue;
                        }
                        if (productMzBegin <= peaks[j].Mz && peaks[j].Mz <= productMzEnd)
                        {
                            intensity += peaks[j].Intensity;
                        }
                        else if (peaks[j].Mz > productMzEnd)
                        {
                            break;
                        }
                    }
                    break;
            }
            // Every kept spectrum adds a point, with intensity 0 when no peak falls in the window,
            // so there is one point per experiment cycle inside the RT range.
            chromatogram.Add(new double[] { scanNumber, spectrum.RetentionTime, 0, intensity });
            scanNumber++;
        }
        return chromatogram;
    }

    /// <summary>
    /// Same extraction over RDAM raw spectra, using RTmin for retention time and SigInt for
    /// intensity.
    /// </summary>
    private List<double[]> GetSpectrumChromatogram(ObservableCollection<RDAM_Spectrum> spectra, MrmTransitionBean transition, MrmChromatogramFilterInformationBean filter,
        Dictionary<int, SwathExperimentBean> swathExperiments)
    {
        var chromatogram = new List<double[]>();
        var rtBegin = filter.BorderMinimum;
        var rtEnd = filter.BorderMaximum;
        var precursorMzBegin = transition.PrecursorMz - filter.Ms1Tolerance;
        var precursorMzEnd = transition.PrecursorMz + filter.Ms1Tolerance;
        var productMzBegin = transition.ProductMz - filter.Ms2Tolerance;
        var productMzEnd = transition.ProductMz + filter.Ms2Tolerance;
        var extractionType = filter.ExtractionType;
        var experimentCount = swathExperiments.Count;
        var experimentId = 0;
        if (extractionType == 1)
        {
            foreach (var experiment in swathExperiments)
            {
                if (experiment.Value.MsType == MsType.SCAN)
                {
                    experimentId = experiment.Key;
                    break;
                }
            }
        }
        else if (extractionType == 2)
        {
            foreach (var experiment in swathExperiments)
            {
                if (experiment.Value.MsType == MsType.SWATH && experiment.Value.StartMz < transition.PrecursorMz && transition.PrecursorMz <= experiment.Value.EndMz)
                {
                    experimentId = experiment.Key;
                    break;
                }
            }
        }
        var scanNumber = 0;
        for (var i = 0; i < spectra.Count; i++)
        {
            if (i % experimentCount != experimentId)
            {
                continue;
            }
            var spectrum = spectra[i];
            if (spectrum.RTmin < rtBegin)
            {
                continue;
            }
            if (spectrum.RTmin > rtEnd)
            {
                break;
            }
            var intensity = 0.0;
            var peaks = spectrum.Spect;
            switch (extractionType)
            {
                case 1:
                    for (var j = FindStartIndex(precursorMzBegin, peaks); j < peaks.Length; j++)
                    {
                        if (peaks[j].Mz < precursorMzBegin)
                        {
                            continue;
                        }
                        if (precursorMzBegin <= peaks[j].Mz && peaks[j].Mz <= precursorMzEnd)
                        {
                            intensity += peaks[j].SigInt;
                        }
                        else if (peaks[j].Mz > precursorMzEnd)
                        {
                            break;
                        }
                    }
                    break;
                case 2:
                    for (var j = FindStartIndex(productMzBegin, peaks); j < peaks.Length; j++)
                    {
                        if (peaks[j].Mz < productMzBegin)
                        {
                            continue;
                        }
                        if (productMzBegin <= peaks[j].Mz && peaks[j].Mz <= productMzEnd)
                        {
                            intensity += peaks[j].SigInt;
                        }
                        else if (peaks[j].Mz > productMzEnd)
                        {
                            break;
                        }
                    }
                    break;
            }
            chromatogram.Add(new double[] { scanNumber, spectrum.RTmin, 0, intensity });
            scanNumber++;
        }
        return chromatogram;
    }

    /// <summary>
    /// Narrows a search range by halving it at most 10 times and returns its lower bound as a start
    /// for the caller's forward walk; past about 1024 peaks the range is not fully narrowed and the
    /// walk covers the rest. If the target is below the first m/z or not below the last, neither
    /// branch applies and 0 is returned, so the caller scans from the start.
    /// </summary>
    private int FindStartIndex(float targetMz, RDAM_PEAK_RAW[] peaks)
    {
        if (peaks.Length == 0)
        {
            return 0;
        }
        var startIndex = 0;
        var endIndex = peaks.Length - 1;
        for (var i = 0; i < 10; i++)
        {
            if (peaks[startIndex].Mz <= targetMz && targetMz < peaks[(startIndex + endIndex) / 2].Mz)
            {
                endIndex = (startIndex + endIndex) / 2;
            }
            else if (peaks[(startIndex + endIndex) / 2].Mz <= targetMz && targetMz < peaks[endIndex].Mz)
            {
                startIndex = (startIndex + endIndex) / 2;
            }
        }
        return startIndex;
    }

    /// <summary>
    /// List version of the same bounded bisection, used for mzML peaks.
    /// </summary>
    private int FindStartIndex(float targetMz, List<Spectrum> peaks)
    {
        if (peaks.Count == 0)
        {
            return 0;
        }
        var startIndex = 0;
        var endIndex = peaks.Count - 1;
        for (var i = 0; i < 10; i++)
        {
            if (peaks[startIndex].Mz <= targetMz && targetMz < peaks[(startIndex + endIndex) / 2].Mz)
            {
                endIndex = (startIndex + endIndex) / 2;
            }
            else if (peaks[(startIndex + endIndex) / 2].Mz <= targetMz && targetMz < peaks[endIndex].Mz)
            {
                startIndex = (startIndex + endIndex) / 2;
            }
        }
        return startIndex;
    }

    /// <summary>
    /// Keeps points whose RT lies within [rtBegin, rtEnd], renumbering scans from 0 and copying
    /// columns 1 to 3. If no point falls inside, the original list is returned unchanged rather
    /// than an empty one. The break on the first point past rtEnd relies on ascending RT.
    /// </summary>
    private List<double[]> CutChromatogram(List<double[]> chromatogram, float rtBegin, float rtEnd)
    {
        var cutChromatogram = new List<double[]>();
        var scanNumber = 0;
        for (var i = 0; i < chromatogram.Count; i++)
        {
            if (chromatogram[i][1] < rtBegin)
            {
                continue;
            }
            if (chromatogram[i][1] > rtEnd)
            {
                break;
            }
            cutChromatogram.Add(new double[] { scanNumber, chromatogram[i][1], chromatogram[i][2], chromatogram[i][3] });
            scanNumber++;
        }
        if (cutChromatogram.Count == 0)
        {
            return chromatogram;
        }
        return cutChromatogram;
    }

    /// <summary>
    /// Returns {amplitude ratio similarity, mean best shift in scans, mean shape similarity}. Ratio
    /// similarity averages, over transitions, a Gaussian of each observed ratio (peak-top intensity
    /// over the target's, times 100) minus its library ratio, in units of the current
    /// AmplitudeTolerance; any negative library ratio gives -1000. For each neighbour, the shift
    /// from -margin to +margin with the highest cosine similarity to the target window is kept, and
    /// its size and similarity are averaged.
    /// </summary>
    private float[] CalculateSimilarities(int targetTransitionIndex, int margin, List<double> targetIntensities, List<List<double>> neighbourChromatograms,
        List<double> peakTopIntensities, ObservableCollection<float> amplitudeRatios)
    {
        var peakTopDifference = 0.0;
        var shapeSimilarity = 0.0;
        var amplitudeSum = 0.0;
        var hasUndefinedRatio = false;
        for (var i = 0; i < peakTopIntensities.Count; i++)
        {
            if (amplitudeRatios[i] < 0f)
            {
                hasUndefinedRatio = true;
                break;
            }
            // Target 1000, neighbour 500 and library ratio 55 with tolerance 10 give exp(-0.125),
            // about 0.88; the target's own term is exp(0) = 1 when its library ratio is 100, for a
            // mean of about 0.94.
            amplitudeSum += Math.Exp(-0.5 * Math.Pow((peakTopIntensities[i] / peakTopIntensities[targetTransitionIndex] * 100.0 - amplitudeRatios[i]) /
                AppHost.ApplicationState.MainWindow.CurrentAnalysisParameter.AmplitudeTolerance, 2.0));
        }
        double amplitudeRatioSimilarity;
        if (hasUndefinedRatio)
        {
            amplitudeRatioSimilarity = -1000.0;
        }
        else
        {
            amplitudeRatioSimilarity = amplitudeSum / peakTopIntensities.Count;
        }
        for (var i = 0; i < neighbourChromatograms.Count; i++)
        {
            var maximumCorrelation = double.MinValue;
            var bestShift = 0.0;
            for (var shift = -margin; shift <= margin; shift++)
            {
                var covariance = 0.0;
                var targetSquareSum = 0.0;
                var neighbourSquareSum = 0.0;
                double correlation;
                for (var j = 0; j < targetIntensities.Count; j++)
                {
                    // The neighbour window starts margin points earlier, so j + margin + shift
                    // runs from 0 to targetCount - 1 + 2 × margin.
                    covariance += targetIntensities[j] * neighbourChromatograms[i][j + margin + shift];
                    targetSquareSum += targetIntensities[j] * targetIntensities[j];
                    neighbourSquareSum += neighbourChromatograms[i][j + margin + shift] * neighbourChromatograms[i][j + margin + shift];
                }
                // An all-zero window yields correlation 0 instead of dividing by zero.
                if (targetSquareSum == 0.0 || neighbourSquareSum == 0.0)
                {
                    correlation = 0.0;
                }
                else
                {
                    // The sums are not mean-centred, so this is the cosine of the angle between
                    // the two intensity vectors, within [0, 1] for non-negative intensities.
                    correlation = covariance / Math.Sqrt(targetSquareSum) / Math.Sqrt(neighbourSquareSum);
                }
                // Strict comparison keeps the most negative shift on ties; if every shift gives 0,
                // shift -10 beats double.MinValue and counts as a shift of 10.
                if (maximumCorrelation < correlation)
                {
                    maximumCorrelation = correlation;
                    bestShift = Math.Abs(shift);
                }
            }
            peakTopDifference += bestShift;
            shapeSimilarity += maximumCorrelation;
        }
        peakTopDifference /= neighbourChromatograms.Count;
        shapeSimilarity /= neighbourChromatograms.Count;
        return new float[] { (float)amplitudeRatioSimilarity, (float)peakTopDifference, (float)shapeSimilarity };
    }

    /// <summary>
    /// Two-term logistic score: amplitude score 1 and RT similarity 1 give 17.07173 - 18.47755 -
    /// 4.939809 = -6.3456, which Sigmoid maps to about 99.8.
    /// </summary>
    private float CalculateTotalScore(float amplitudeScore, float rtSimilarity)
    {
        var value = twoParameterScoreCoefficients[0] + twoParameterScoreCoefficients[1] * amplitudeScore + twoParameterScoreCoefficients[2] * rtSimilarity;
        return Sigmoid(value);
    }

    /// <summary>
    /// The shift term is a Gaussian of the RT-scaled shift with width 0.05: a shift of 0.02 gives
    /// exp(-0.08), about 0.92, and no shift gives 1.
    /// </summary>
    private float CalculateTotalScore(float amplitudeScore, float rtSimilarity, float shapeSimilarity, float peakTopDifference)
    {
        var value = fourParameterScoreCoefficients[0] + fourParameterScoreCoefficients[1] * amplitudeScore + fourParameterScoreCoefficients[2] * rtSimilarity +
            fourParameterScoreCoefficients[3] * shapeSimilarity + fourParameterScoreCoefficients[4] * Math.Exp(-0.5 * Math.Pow(peakTopDifference / 0.05, 2.0));
        return Sigmoid(value);
    }

    /// <summary>
    /// Same scheme with the amplitude ratio similarity added as its own weighted term.
    /// </summary>
    private float CalculateTotalScore(float amplitudeScore, float rtSimilarity, float amplitudeRatioSimilarity, float shapeSimilarity, float peakTopDifference)
    {
        var value = fiveParameterScoreCoefficients[0] + fiveParameterScoreCoefficients[1] * amplitudeScore + fiveParameterScoreCoefficients[2] * rtSimilarity +
            fiveParameterScoreCoefficients[3] * amplitudeRatioSimilarity + fiveParameterScoreCoefficients[4] * shapeSimilarity +
            fiveParameterScoreCoefficients[5] * Math.Exp(-0.5 * Math.Pow(peakTopDifference / 0.05, 2.0));
        return Sigmoid(value);
    }

    /// <summary>
    /// Maps the linear value onto 0 to 100 as 100 / (1 + e^value): 0 gives 50 and more negative
    /// values approach 100, so the negative weights make higher similarities raise the score.
    /// </summary>
    private float Sigmoid(double value)
    {
        var score = 100.0 * (1.0 - 1.0 / (1.0 + Math.Exp(-value)));
        return (float)score;
    }

    /// <summary>
    /// Creates the raw and processed roots and one subfolder per library metabolite under each,
    /// named from the metabolite name and ID joined by a StringTable text;
    /// Directory.CreateDirectory leaves existing folders in place, so repeated runs reuse them.
    /// </summary>
    private void CreateDirectoryForEachLibraryMetabolite(string rawFolderPath, string processedFolderPath, LibraryPropertyBean libraryProperty)
    {
        Directory.CreateDirectory(rawFolderPath);
        Directory.CreateDirectory(processedFolderPath);
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        for (var i = 0; i < metabolites.Count; i++)
        {
            Directory.CreateDirectory(string.Concat(rawFolderPath, StringTable.GetString(-421173489), metabolites[i].MetaboliteName,
                StringTable.GetString(-421171400), metabolites[i].MetaboliteID.ToString()));
            Directory.CreateDirectory(string.Concat(processedFolderPath, StringTable.GetString(-421173489), metabolites[i].MetaboliteName,
                StringTable.GetString(-421171400), metabolites[i].MetaboliteID.ToString()));
        }
    }

    /// <summary>
    /// Creates the library root and its raw and processed subfolders used by the single-file
    /// workers.
    /// </summary>
    private void CreateLibraryDirectories(string libraryFolderPath)
    {
        Directory.CreateDirectory(libraryFolderPath);
        Directory.CreateDirectory(libraryFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.raw);
        Directory.CreateDirectory(libraryFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed);
    }

    /// <summary>
    /// Builds the per-file chromatogram path: folder, metabolite name and ID, then file name and
    /// ID, then the kind name, joined by StringTable texts. FindReferenceFile and the re-extraction
    /// worker rebuild parts of it by hand, so the layout must change everywhere at once.
    /// </summary>
    private static string GetChromatogramFilePath(string folderPath, string metaboliteName, int metaboliteId, string fileName, int fileId, ChromatogramKind chromatogramKind)
    {
        return string.Concat(new string[]
        {
            folderPath, StringTable.GetString(-421173489), metaboliteName, StringTable.GetString(-421171400), metaboliteId.ToString(),
            StringTable.GetString(-421173489), fileName, StringTable.GetString(-421171400), fileId.ToString(),
            StringTable.GetString(-421175069), chromatogramKind.ToString()
        });
    }

    /// <summary>
    /// Library version without the file part, giving one file per metabolite and kind.
    /// </summary>
    private static string GetLibraryChromatogramFilePath(string folderPath, string metaboliteName, int metaboliteId, ChromatogramKind chromatogramKind)
    {
        return string.Concat(new string[]
        {
            folderPath, StringTable.GetString(-421173489), metaboliteName, StringTable.GetString(-421171400), metaboliteId.ToString(),
            StringTable.GetString(-421175069), chromatogramKind.ToString()
        });
    }

    /// <summary>
    /// Dispatches to the chosen smoothing; any unlisted method falls back to the linear weighted
    /// moving average.
    /// </summary>
    private List<double[]> SmoothChromatogram(List<double[]> chromatogram, SmoothingMethod smoothingMethod, int smoothingLevel)
    {
        List<double[]> smoothedChromatogram;
        var smoothing = new Smoothing();
        switch (smoothingMethod)
        {
            case SmoothingMethod.SimpleMovingAverage:
                smoothedChromatogram = smoothing.SimpleMovingAverage(chromatogram, smoothingLevel);
                break;
            case SmoothingMethod.LinearWeightedMovingAverage:
                smoothedChromatogram = smoothing.LinearWeightedMovingAverage(chromatogram, smoothingLevel);
                break;
            case SmoothingMethod.SavitzkyGolayFilter:
                smoothedChromatogram = smoothing.SavitzkyGolayFilter(chromatogram, smoothingLevel);
                break;
            case SmoothingMethod.BinomialFilter:
                smoothedChromatogram = smoothing.BinomialFilter(chromatogram, smoothingLevel);
                break;
            case SmoothingMethod.LowessFilter:
                smoothedChromatogram = smoothing.LowessFilter(chromatogram, smoothingLevel);
                break;
            case SmoothingMethod.LoessFilter:
                smoothedChromatogram = smoothing.LoessFilter(chromatogram, smoothingLevel);
                break;
            default:
                smoothedChromatogram = smoothing.LinearWeightedMovingAverage(chromatogram, smoothingLevel);
                break;
        }
        return smoothedChromatogram;
    }

    /// <summary>
    /// Adds a peak described by peakInformation (entries 1 to 17 give edges, top, areas and shape
    /// values; entry 0 is not read) and scores it with the given windows. When the list is empty or
    /// insertIntoExisting is false, the peak is appended with ID 0 and amplitude score and order 1.
    /// Otherwise it is inserted at its scan-order position and the IDs and amplitude orders of
    /// existing peaks are shifted.
    /// </summary>
    public ObservableCollection<PeakAreaBean> AddPeakArea(double[] peakInformation, ObservableCollection<PeakAreaBean> peakAreas, int metaboliteIndex,
        int targetTransitionIndex, int margin, List<double> targetIntensities, List<List<double>> neighbourChromatograms, List<double> peakTopIntensities,
        bool insertIntoExisting)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        // RT and ratios come from the main window's current library, with metaboliteIndex as a
        // position in its metabolite list.
        double retentionTime = mainWindow.CurrentLibraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[metaboliteIndex].RetentionTime;
        double rtTolerance = mainWindow.CurrentAnalysisParameter.RtTolerance;
        var amplitudeRatios = mainWindow.CurrentLibraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[metaboliteIndex].AmplitudeRatioCollection;
        var peakArea = new PeakAreaBean();
        peakArea.ScanNumberAtLeftPeakEdge = (int)peakInformation[1];
        peakArea.RtAtLeftPeakEdge = (float)peakInformation[2];
        peakArea.IntensityAtLeftPeakEdge = (int)peakInformation[3];
        peakArea.ScanNumberAtRightPeakEdge = (int)peakInformation[4];
        peakArea.RtAtRightPeakEdge = (float)peakInformation[5];
        peakArea.IntensityAtRightPeakEdge = (int)peakInformation[6];
        peakArea.ScanNumberAtPeakTop = (int)peakInformation[7];
        peakArea.RtAtPeakTop = (float)peakInformation[8];
        peakArea.IntensityAtPeakTop = (int)peakInformation[9];
        peakArea.AreaAboveZero = (int)peakInformation[10];
        peakArea.AreaAboveBaseline = (int)peakInformation[11];
        peakArea.PeakPureValue = (float)peakInformation[12];
        peakArea.ShapenessValue = (float)peakInformation[13];
        peakArea.GaussianSimilarityValue = (float)peakInformation[14];
        peakArea.IdealSlopeValue = (float)peakInformation[15];
        peakArea.BasePeakValue = (float)peakInformation[16];
        peakArea.SymmetryValue = (float)peakInformation[17];
        if (peakAreas == null || peakAreas.Count == 0 || !insertIntoExisting)
        {
            if (peakAreas == null)
            {
                peakAreas = new ObservableCollection<PeakAreaBean>();
            }
            peakArea.PeakID = 0;
            peakArea.AmplitudeScoreValue = 1f;
            peakArea.AmplitudeOrderValue = 1f;
            peakArea.RtSimilarityValue = (float)Math.Exp(-0.5 * Math.Pow((retentionTime - peakArea.RtAtPeakTop) / rtTolerance, 2.0));
            // Without neighbour windows only the two-term score can be computed, and the other
            // similarities get -1000 as in ScorePeakAreas.
            if (neighbourChromatograms == null || neighbourChromatograms.Count == 0)
            {
                peakArea.AmplitudeRatioSimilatiryValue = -1000f;
                peakArea.PeakTopDifferencialValue = -1000f;
                peakArea.PeakShapeSimilarityValue = -1000f;
                peakArea.TotalScore = CalculateTotalScore(peakArea.AmplitudeScoreValue, peakArea.RtSimilarityValue);
            }
            else
            {
                var similarities = CalculateSimilarities(targetTransitionIndex, margin, targetIntensities, neighbourChromatograms, peakTopIntensities, amplitudeRatios);
                peakArea.AmplitudeRatioSimilatiryValue = similarities[0];
                peakArea.PeakTopDifferencialValue = (peakArea.RtAtPeakTop - peakArea.RtAtLeftPeakEdge) / (peakArea.ScanNumberAtPeakTop - peakArea.ScanNumberAtLeftPeakEdge) * similarities[1];
                peakArea.PeakShapeSimilarityValue = similarities[2];
                if (peakArea.AmplitudeRatioSimilatiryValue < 0f)
                {
                    peakArea.TotalScore = CalculateTotalScore(peakArea.AmplitudeScoreValue, peakArea.RtSimilarityValue, peakArea.PeakShapeSimilarityValue, peakArea.PeakTopDifferencialValue);
                }
                else
                {
                    peakArea.TotalScore = CalculateTotalScore(peakArea.AmplitudeScoreValue, peakArea.RtSimilarityValue, peakArea.AmplitudeRatioSimilatiryValue,
                        peakArea.PeakShapeSimilarityValue, peakArea.PeakTopDifferencialValue);
                }
            }
            peakAreas.Add(peakArea);
        }
        else
        {
            // PeakID counts existing peaks whose top scan is lower, and amplitude order is one
            // plus the number with a higher top intensity. With tops at scans 20 and 60 of
            // intensities 500 and 1000, a new peak at scan 40 with intensity 800 gets ID 1, order
            // 2 and amplitude score 0.8.
            var peakId = 0;
            var amplitudeOrder = 1;
            var maximumIntensity = double.MinValue;
            for (var i = 0; i < peakAreas.Count; i++)
            {
                if (peakArea.ScanNumberAtPeakTop > peakAreas[i].ScanNumberAtPeakTop)
                {
                    peakId++;
                }
                if (peakArea.IntensityAtPeakTop < peakAreas[i].IntensityAtPeakTop)
                {
                    amplitudeOrder++;
                }
                if (peakAreas[i].IntensityAtPeakTop > maximumIntensity)
                {
                    maximumIntensity = peakAreas[i].IntensityAtPeakTop;
                }
            }
            peakArea.PeakID = peakId;
            peakArea.AmplitudeOrderValue = amplitudeOrder;
            // Amplitude score is relative to the tallest existing peak, so a new peak taller than
            // all others scores above 1.
            peakArea.AmplitudeScoreValue = (float)(peakArea.IntensityAtPeakTop / maximumIntensity);
            peakArea.RtSimilarityValue = (float)Math.Exp(-0.5 * Math.Pow((retentionTime - peakArea.RtAtPeakTop) / rtTolerance, 2.0));
            if (neighbourChromatograms == null || neighbourChromatograms.Count == 0)
            {
                peakArea.AmplitudeRatioSimilatiryValue = -1000f;
                peakArea.PeakTopDifferencialValue = -1000f;
                peakArea.PeakShapeSimilarityValue = -1000f;
                peakArea.TotalScore = CalculateTotalScore(peakArea.AmplitudeScoreValue, peakArea.RtSimilarityValue);
            }
            else
            {
                var similarities = CalculateSimilarities(targetTransitionIndex, margin, targetIntensities, neighbourChromatograms, peakTopIntensities, amplitudeRatios);
                peakArea.AmplitudeRatioSimilatiryValue = similarities[0];
                peakArea.PeakTopDifferencialValue = (peakArea.RtAtPeakTop - peakArea.RtAtLeftPeakEdge) / (peakArea.ScanNumberAtPeakTop - peakArea.ScanNumberAtLeftPeakEdge) * similarities[1];
                peakArea.PeakShapeSimilarityValue = similarities[2];
                if (peakArea.AmplitudeRatioSimilatiryValue < 0f)
                {
                    peakArea.TotalScore = CalculateTotalScore(peakArea.AmplitudeScoreValue, peakArea.RtSimilarityValue, peakArea.PeakShapeSimilarityValue, peakArea.PeakTopDifferencialValue);
                }
                else
                {
                    peakArea.TotalScore = CalculateTotalScore(peakArea.AmplitudeScoreValue, peakArea.RtSimilarityValue, peakArea.AmplitudeRatioSimilatiryValue,
                        peakArea.PeakShapeSimilarityValue, peakArea.PeakTopDifferencialValue);
                }
            }
            // Inserting at peakId keeps the list in peak-top scan order.
            peakAreas.Insert(peakId, peakArea);
            // After insertion, peaks after the new one move up one ID and peaks lower than it drop
            // one amplitude rank; in the example the scan-60 peak gets ID 2 and the 500 peak order
            // 3. Amplitude scores of existing peaks are not recomputed.
            for (var i = 0; i < peakAreas.Count; i++)
            {
                if (i > peakId)
                {
                    peakAreas[i].PeakID += 1;
                }
                if (peakAreas[i].IntensityAtPeakTop < peakArea.IntensityAtPeakTop)
                {
                    peakAreas[i].AmplitudeOrderValue += 1f;
                }
            }
        }
        return peakAreas;
    }

    /// <summary>
    /// Copies each record's quantification value into FinalRawValue, turning the -1 of a missing
    /// peak into 0.
    /// </summary>
    public void UpdateFinalRawValues()
    {
        var analysisFiles = AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection;
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            for (var j = 0; j < analysisFiles[i].AnalysisResult.Count; j++)
            {
                if (analysisFiles[i].AnalysisResult[j].QuantificationValue < 0)
                {
                    analysisFiles[i].AnalysisResult[j].FinalRawValue = 0;
                }
                else
                {
                    analysisFiles[i].AnalysisResult[j].FinalRawValue = analysisFiles[i].AnalysisResult[j].QuantificationValue;
                }
            }
        }
    }

    /// <summary>
    /// Fills gaps: for each metabolite, a file with no selected peak takes the processed
    /// target-transition intensity at the average peak-top scan of the files that have one; if no
    /// file has one, 0 is stored. Files with a peak keep their quantification value.
    /// </summary>
    public void ApplyFinalValuesWithGapFilling()
    {
        var analysisFiles = AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection;
        var averagePeakTopScans = GetAveragePeakTopScans(analysisFiles);
        // The metabolite count is taken from the first file, so every file must hold the same
        // number of records in the same order.
        for (var j = 0; j < analysisFiles[0].AnalysisResult.Count; j++)
        {
            for (var i = 0; i < analysisFiles.Count; i++)
            {
                if (analysisFiles[i].AnalysisResult[j].SelectedPeakIndex < 0 && averagePeakTopScans[j] == -1)
                {
                    analysisFiles[i].AnalysisResult[j].FinalRawValue = 0;
                }
                else if (analysisFiles[i].AnalysisResult[j].SelectedPeakIndex < 0 && averagePeakTopScans[j] != -1)
                {
                    analysisFiles[i].AnalysisResult[j].FinalRawValue = ReadIntensityAtScan(analysisFiles[i].AnalysisResult[j], averagePeakTopScans[j]);
                }
                else
                {
                    analysisFiles[i].AnalysisResult[j].FinalRawValue = analysisFiles[i].AnalysisResult[j].QuantificationValue;
                }
            }
        }
    }

    /// <summary>
    /// Reads one intensity from a processed chromatogram file: it skips the header, reads
    /// transition blocks in order up to the target transition, and takes the int at byte 12 × scan
    /// + 8 of that block, which is that point's intensity.
    /// </summary>
    private int ReadIntensityAtScan(ChromatogramQuantitativeInformationBean quantitativeInformation, int scanNumber)
    {
        var filePath = GetChromatogramFilePath(AppHost.ApplicationState.MainWindow.ProjectFolderPath + StringTable.GetString(-421173489) + ChromatogramKind.processed,
            quantitativeInformation.MetaboliteName, quantitativeInformation.MetaboliteID, quantitativeInformation.FileName, quantitativeInformation.FileId, ChromatogramKind.processed);
        var intensity = 0;
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            var buffer = new byte[4];
            stream.Read(buffer, 0, buffer.Length);
            var transitionCount = BitConverter.ToInt32(buffer, 0);
            var pointCounts = new int[transitionCount];
            buffer = new byte[12 * transitionCount];
            stream.Read(buffer, 0, buffer.Length);
            for (var i = 0; i < transitionCount; i++)
            {
                pointCounts[i] = BitConverter.ToInt32(buffer, 12 * i + 8);
            }
            for (var i = 0; i < transitionCount; i++)
            {
                // Blocks before the target are read only to move the stream past them.
                buffer = new byte[12 * pointCounts[i]];
                stream.Read(buffer, 0, buffer.Length);
                if (i == quantitativeInformation.TargetTransitionIndex)
                {
                    intensity = BitConverter.ToInt32(buffer, 12 * scanNumber + 8);
                    break;
                }
            }
        }
        return intensity;
    }

    /// <summary>
    /// Averages, per metabolite, the peak-top scan of each file's selected peak with integer
    /// division: scans 40, 41 and 43 give 124 / 3 = 41. -1 marks a metabolite with no selected peak
    /// in any file.
    /// </summary>
    private List<int> GetAveragePeakTopScans(ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        var averagePeakTopScans = new List<int>();
        for (var j = 0; j < analysisFiles[0].AnalysisResult.Count; j++)
        {
            var scanSum = 0;
            var detectedCount = 0;
            for (var i = 0; i < analysisFiles.Count; i++)
            {
                if (analysisFiles[i].AnalysisResult[j].SelectedPeakIndex >= 0)
                {
                    scanSum += analysisFiles[i].AnalysisResult[j].PeakAreaBeanCollection[analysisFiles[i].AnalysisResult[j].SelectedPeakIndex].ScanNumberAtPeakTop;
                    detectedCount++;
                }
            }
            if (detectedCount == 0)
            {
                averagePeakTopScans.Add(-1);
            }
            else
            {
                averagePeakTopScans.Add(scanSum / detectedCount);
            }
        }
        return averagePeakTopScans;
    }

    /// <summary>
    /// Builds the quantitative grid: a first column headed by a StringTable text, then one column
    /// per record of the first file, and one row per file holding the quantification value, or a
    /// StringTable text when no peak was selected. All cells are strings.
    /// </summary>
    public void FillQuantitativeResultTable(LibraryPropertyBean libraryProperty, ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        mainWindow.QuantitativeResultTable = new DataTable();
        mainWindow.QuantitativeResultTable.Columns.Add(StringTable.GetString(-421170977), typeof(string));
        for (var i = 0; i < analysisFiles[0].AnalysisResult.Count; i++)
        {
            mainWindow.QuantitativeResultTable.Columns.Add(analysisFiles[0].AnalysisResult[i].MetaboliteName, typeof(string));
        }
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            var row = mainWindow.QuantitativeResultTable.NewRow();
            row[0] = analysisFiles[i].Information.AnalysisFileName;
            // Column j maps to record j - 1, so every file's records must be in the same order as
            // the first file's.
            for (var j = 1; j < mainWindow.QuantitativeResultTable.Columns.Count; j++)
            {
                if (analysisFiles[i].AnalysisResult[j - 1].SelectedPeakIndex < 0)
                {
                    row[j] = StringTable.GetString(-421172198);
                }
                else
                {
                    row[j] = analysisFiles[i].AnalysisResult[j - 1].QuantificationValue.ToString();
                }
            }
            mainWindow.QuantitativeResultTable.Rows.Add(row);
        }
        mainWindow.QuantitativeResultDataGrid.ItemsSource = mainWindow.QuantitativeResultTable.DefaultView;
    }

    /// <summary>
    /// Builds the normalized grid for included files and included metabolites only: file name and
    /// class, then one double column per included metabolite.
    /// </summary>
    public void FillNormalizedResultTable(LibraryPropertyBean libraryProperty, ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        mainWindow.NormalizedResultTable = new DataTable();
        mainWindow.NormalizedResultTable.Columns.Add(StringTable.GetString(-421170977), typeof(string));
        mainWindow.NormalizedResultTable.Columns.Add(StringTable.GetString(-421180369), typeof(string));
        for (var i = 0; i < metabolites.Count; i++)
        {
            if (metabolites[i].Included)
            {
                mainWindow.NormalizedResultTable.Columns.Add(metabolites[i].MetaboliteName, typeof(double));
            }
        }
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            if (analysisFiles[i].Information.AnalysisFileIncluded)
            {
                var row = mainWindow.NormalizedResultTable.NewRow();
                row[0] = analysisFiles[i].Information.AnalysisFileName;
                row[1] = analysisFiles[i].Information.AnalysisFileClass;
                var columnIndex = 2;
                for (var j = 0; j < analysisFiles[i].AnalysisResult.Count; j++)
                {
                    // Inclusion is checked with MetaboliteID as a position in the library list;
                    // values go into columns in record order, which matches the header only when
                    // records follow library order.
                    if (metabolites[analysisFiles[i].AnalysisResult[j].MetaboliteID].Included)
                    {
                        row[columnIndex] = analysisFiles[i].AnalysisResult[j].NormalizedValue;
                        columnIndex++;
                    }
                }
                mainWindow.NormalizedResultTable.Rows.Add(row);
            }
        }
        mainWindow.NormalizedResultDataGrid.ItemsSource = mainWindow.NormalizedResultTable.DefaultView;
    }

    /// <summary>
    /// Copies FinalRawValue to NormalizedValue for every record, the starting point when no
    /// normalization is applied.
    /// </summary>
    public void CopyFinalToNormalized()
    {
        var analysisFiles = AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection;
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            for (var j = 0; j < analysisFiles[i].AnalysisResult.Count; j++)
            {
                analysisFiles[i].AnalysisResult[j].NormalizedValue = analysisFiles[i].AnalysisResult[j].FinalRawValue;
            }
        }
    }

    /// <summary>
    /// Divides each included record of each included file by its internal standard's FinalRawValue,
    /// so 1200 over a standard of 400 gives 3.0. Returns false with nothing changed when some
    /// included metabolite has no internal standard and the user cancels the prompt. Records with
    /// no standard, or whose standard's value is 0 or less, keep their raw value.
    /// </summary>
    public bool NormalizeByInternalStandards()
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var analysisFiles = mainWindow.AnalysisFileBeanCollection;
        var libraryProperty = mainWindow.CurrentLibraryProperty;
        if (!HasAllInternalStandards(mainWindow.CurrentLibraryProperty) &&
            MessageBox.Show(StringTable.GetString(-421180386), StringTable.GetString(-421175185), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
        {
            return false;
        }
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            if (analysisFiles[i].Information.AnalysisFileIncluded)
            {
                for (var j = 0; j < analysisFiles[i].AnalysisResult.Count; j++)
                {
                    var metaboliteId = analysisFiles[i].AnalysisResult[j].MetaboliteID;
                    // InternalStandardID is used directly as a position in AnalysisResult, so it
                    // refers to a metabolite ID.
                    var internalStandardId = metabolites[metaboliteId].InternalStandardID;
                    if (metabolites[metaboliteId].Included)
                    {
                        if (internalStandardId == -1)
                        {
                            analysisFiles[i].AnalysisResult[j].NormalizedValue = analysisFiles[i].AnalysisResult[j].FinalRawValue;
                        }
                        else if (analysisFiles[i].AnalysisResult[internalStandardId].FinalRawValue <= 0.0)
                        {
                            analysisFiles[i].AnalysisResult[j].NormalizedValue = analysisFiles[i].AnalysisResult[j].FinalRawValue;
                        }
                        else
                        {
                            analysisFiles[i].AnalysisResult[j].NormalizedValue = (double)analysisFiles[i].AnalysisResult[j].FinalRawValue /
                                (double)analysisFiles[i].AnalysisResult[internalStandardId].FinalRawValue;
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// QC trend normalization: requires at least two included QC files and a valid analytical
    /// order, then normalizes each included metabolite. It divides the existing NormalizedValue, so
    /// it builds on whatever normalization was applied before.
    /// </summary>
    public bool RunQcLowessNormalization()
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var analysisFiles = mainWindow.AnalysisFileBeanCollection;
        var libraryProperty = mainWindow.CurrentLibraryProperty;
        if (!HasEnoughQcFiles(analysisFiles))
        {
            return false;
        }
        if (!CheckAnalyticalOrder(analysisFiles))
        {
            return false;
        }
        for (var i = 0; i < libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection.Count; i++)
        {
            if (libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[i].Included)
            {
                NormalizeByQcLowess(analysisFiles, libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[i]);
            }
        }
        return true;
    }

    /// <summary>
    /// Fits a trend to included QC values against analytical order and divides every included
    /// file's value by the trend at its order. QC points are sorted by order, smoothed with Lowess
    /// using the span from GetLowessSpan, and interpolated with a spline through the smoothed
    /// values; a trend at or below 0 is replaced by the QC mean, and if that is not positive either
    /// the value becomes 0.
    /// </summary>
    private void NormalizeByQcLowess(ObservableCollection<AnalysisFileBean> analysisFiles, LibraryMetaboliteMrmTransitionsInformationBean metabolite)
    {
        var smoother = new SmootherMathmatics();
        var basicMathematics = new BasicMathmatics();
        var metaboliteId = metabolite.MetaboliteID;
        var qcPoints = new List<double[]>();
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            if (analysisFiles[i].Information.AnalysisFileType == AnalysisFileType.QC && analysisFiles[i].Information.AnalysisFileIncluded)
            {
                qcPoints.Add(new double[] { analysisFiles[i].Information.AnalysisFileAnalyticalOrder, analysisFiles[i].AnalysisResult[metaboliteId].NormalizedValue });
            }
        }
        // Sorting by order matters because the orders become the x values of the spline.
        qcPoints = qcPoints.OrderBy(point => point[0]).ToList();
        var orders = new double[qcPoints.Count];
        var values = new double[qcPoints.Count];
        for (var i = 0; i < qcPoints.Count; i++)
        {
            orders[i] = qcPoints[i][0];
            values[i] = qcPoints[i][1];
        }
        var span = GetLowessSpan(qcPoints.Count);
        var lowessValues = smoother.Lowess(orders, values, span, 3);
        // Spline returns coefficients that Splint below uses together with the same orders and
        // smoothed values.
        var splineCoefficients = smoother.Spline(orders, lowessValues, double.MaxValue, double.MaxValue);
        var mean = basicMathematics.Mean(values);
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            if (analysisFiles[i].Information.AnalysisFileIncluded)
            {
                var trendValue = smoother.Splint(orders, lowessValues, splineCoefficients, analysisFiles[i].Information.AnalysisFileAnalyticalOrder);
                if (trendValue <= 0.0)
                {
                    trendValue = mean;
                }
                if (trendValue <= 0.0)
                {
                    analysisFiles[i].AnalysisResult[metaboliteId].NormalizedValue = 0.0;
                }
                else
                {
                    analysisFiles[i].AnalysisResult[metaboliteId].NormalizedValue = analysisFiles[i].AnalysisResult[metaboliteId].NormalizedValue / trendValue;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the Lowess span from 2.5 divided by the QC count: 2 or 3 points give 1.0, 4 to 6
    /// give 0.7, and 7 or more give 0.4.
    /// </summary>
    private double GetLowessSpan(int pointCount)
    {
        var ratio = (1.5 + 1.0) / pointCount;
        double span;
        if (ratio > 0.7)
        {
            span = 1.0;
        }
        else if (ratio > 0.4 && ratio <= 0.7)
        {
            span = 0.7;
        }
        else
        {
            span = 0.4;
        }
        return span;
    }

    /// <summary>
    /// Rejects duplicate analytical orders among all files and any non-QC file ordered before the
    /// first or after the last QC file, showing a message for each failure. Excluded files are
    /// checked too. With no QC files the full order list is used, so no file can fall outside it.
    /// </summary>
    private bool CheckAnalyticalOrder(ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        var orders = new List<int>();
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            orders.Add(analysisFiles[i].Information.AnalysisFileAnalyticalOrder);
        }
        orders = orders.OrderBy(order => order).ToList();
        for (var i = 0; i < orders.Count - 1; i++)
        {
            // After sorting, any duplicate order shows up as two equal neighbours.
            if (orders[i] == orders[i + 1])
            {
                MessageBox.Show(StringTable.GetString(-421174120), StringTable.GetString(-421172484), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        var qcOrders = analysisFiles.Where(file => file.Information.AnalysisFileType == AnalysisFileType.QC)
            .Select(file => file.Information.AnalysisFileAnalyticalOrder).OrderBy(order => order).ToList();
        if (qcOrders.Count == 0)
        {
            qcOrders = orders;
        }
        var firstOrder = qcOrders[0];
        var lastOrder = qcOrders[qcOrders.Count - 1];
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            if (analysisFiles[i].Information.AnalysisFileAnalyticalOrder < firstOrder && analysisFiles[i].Information.AnalysisFileType != AnalysisFileType.QC)
            {
                MessageBox.Show(StringTable.GetString(-421173987), StringTable.GetString(-421172484), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            if (analysisFiles[i].Information.AnalysisFileAnalyticalOrder > lastOrder && analysisFiles[i].Information.AnalysisFileType != AnalysisFileType.QC)
            {
                MessageBox.Show(StringTable.GetString(-421173860), StringTable.GetString(-421172484), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Counts included QC files; fewer than 2 shows a message and returns false.
    /// </summary>
    private bool HasEnoughQcFiles(ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        var qcCount = 0;
        for (var i = 0; i < analysisFiles.Count; i++)
        {
            if (analysisFiles[i].Information.AnalysisFileType == AnalysisFileType.QC && analysisFiles[i].Information.AnalysisFileIncluded)
            {
                qcCount++;
            }
        }
        if (qcCount < 2)
        {
            MessageBox.Show(StringTable.GetString(-421168615), StringTable.GetString(-421172484), MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// True unless some included metabolite has a negative internal standard ID.
    /// </summary>
    private bool HasAllInternalStandards(LibraryPropertyBean libraryProperty)
    {
        var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
        for (var i = 0; i < metabolites.Count; i++)
        {
            if (metabolites[i].InternalStandardID < 0 && metabolites[i].Included)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Collects every visual descendant of type T depth first; the search does not descend below a
    /// match, so a T nested inside another T is not returned.
    /// </summary>
    public ObservableCollection<T> FindVisualChildren<T>(object parent) where T : Visual
    {
        var children = new ObservableCollection<T>();
        CollectVisualChildren(parent as DependencyObject, children);
        return children;
    }

    private void CollectVisualChildren<T>(DependencyObject parent, ObservableCollection<T> children) where T : Visual
    {
        var childCount = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < childCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T)
            {
                children.Add(child as T);
            }
            else if (child != null)
            {
                CollectVisualChildren(child, children);
            }
        }
    }

    /// <summary>
    /// Prepares the PCA input from the normalized grid: rows are read as strings and sorted by
    /// class, and each class gets the next palette brush. Columns from index 2 whose values are not
    /// all equal become variables, and the sample-by-variable matrix is passed with names and
    /// brushes to PrincipalComponentAnalysis.
    /// </summary>
    public void RunPrincipalComponentAnalysis(int componentCount, int normalizingMethod, int scalingMethod)
    {
        var mainWindow = AppHost.ApplicationState.MainWindow;
        var table = mainWindow.NormalizedResultTable;
        var variableNames = new ObservableCollection<string>();
        var sampleNames = new ObservableCollection<string>();
        var sampleBrushes = new ObservableCollection<SolidColorBrush>();
        var rows = new List<string[]>();
        for (var i = 0; i < table.Rows.Count; i++)
        {
            var dataRow = table.Rows[i];
            var values = new string[table.Columns.Count];
            for (var j = 0; j < table.Columns.Count; j++)
            {
                values[j] = dataRow[j].ToString();
            }
            rows.Add(values);
        }
        // Sorting by class length then text puts Class9 before Class10 and keeps each class
        // contiguous, which the brush loop below needs since it advances the palette only when the
        // class text changes.
        rows = rows.OrderBy(row => row[1].Length).ThenBy(row => row[1]).ToList();
        var header = new string[table.Columns.Count];
        for (var j = 0; j < table.Columns.Count; j++)
        {
            header[j] = table.Columns[j].ColumnName;
        }
        // The header is inserted at row 0, so samples start at row 1 from here on.
        rows.Insert(0, header);
        var currentClass = rows[1][1];
        var colorIndex = 0;
        for (var i = 1; i < rows.Count; i++)
        {
            sampleNames.Add(rows[i][0]);
            if (currentClass == rows[i][1])
            {
                sampleBrushes.Add(brushes[colorIndex]);
            }
            else
            {
                currentClass = rows[i][1];
                colorIndex++;
                sampleBrushes.Add(brushes[colorIndex]);
            }
        }
        var variables = new List<double[]>();
        for (var j = 2; j < rows[0].Length; j++)
        {
            var values = new double[rows.Count - 1];
            var hasVariation = false;
            for (var i = 1; i < rows.Count; i++)
            {
                // Cells were written as doubles by FillNormalizedResultTable and are parsed back
                // from their string form.
                values[i - 1] = double.Parse(rows[i][j]);
                // A column counts as varying if any sample differs from the one before it;
                // constant columns are dropped.
                if (i > 1 && values[i - 2] != values[i - 1])
                {
                    hasVariation = true;
                }
            }
            if (hasVariation)
            {
                variables.Add(values);
                variableNames.Add(rows[0][j]);
            }
        }
        var matrix = new double[sampleNames.Count, variableNames.Count];
        for (var i = 0; i < sampleNames.Count; i++)
        {
            for (var j = 0; j < variableNames.Count; j++)
            {
                // variables is stored column by column, so it is transposed into the
                // sample-by-variable matrix here.
                matrix[i, j] = variables[j][i];
            }
        }
        var statistics = new StatisticsMathematics();
        mainWindow.PrincipalComponentAnalysisResult = statistics.PrincipalComponentAnalysis(matrix, sampleNames, variableNames, sampleBrushes,
            componentCount, normalizingMethod, scalingMethod);
    }
}
