using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Zenronex.Altevio.RalsaBex;
using Reifycs.RDAM;

/// <summary>
/// Chromatogram processing and statistics analysis class
/// </summary>
public sealed class ChromatogramAnalysisForm
{
    /// <summary>
    /// Background worker
    /// </summary>
    BackgroundWorker bw;

    /// <summary>
    /// Progress window
    /// </summary>
    private AppHost.ProcessProgressWindow progressWindow;

    /// <summary>
    /// Brushes assigned to the analysis file classes
    /// </summary>
    private SolidColorBrush[] classBrushes = new SolidColorBrush[]
    {
          Brushes.Blue,
          Brushes.Red,
          Brushes.Green,
          Brushes.PaleVioletRed,
          Brushes.DarkBlue,
          Brushes.DarkRed,
          Brushes.DarkGreen,
          Brushes.LightBlue,
          Brushes.YellowGreen,
          Brushes.Yellow,
          Brushes.LightPink,
          Brushes.LightGreen,
          Brushes.AliceBlue,
          Brushes.AntiqueWhite,
          Brushes.Aquamarine,
          Brushes.Azure,
          Brushes.Beige,
          Brushes.Bisque,
          Brushes.Black,
          Brushes.BlanchedAlmond,
          Brushes.BlueViolet,
          Brushes.Brown,
          Brushes.BurlyWood,
          Brushes.CadetBlue,
          Brushes.Chartreuse,
          Brushes.Chocolate,
          Brushes.Coral,
          Brushes.CornflowerBlue,
          Brushes.Cornsilk,
          Brushes.Crimson,
          Brushes.Cyan,
          Brushes.DarkCyan,
          Brushes.DarkKhaki,
          Brushes.DarkMagenta,
          Brushes.DarkOliveGreen,
          Brushes.DarkOrange,
          Brushes.DarkOrchid,
          Brushes.DarkSalmon,
          Brushes.DarkSeaGreen,
          Brushes.DarkSlateBlue,
          Brushes.DarkSlateGray,
          Brushes.DarkTurquoise,
          Brushes.DeepSkyBlue,
          Brushes.DodgerBlue,
          Brushes.Firebrick,
          Brushes.FloralWhite,
          Brushes.ForestGreen,
          Brushes.Fuchsia,
          Brushes.Gainsboro,
          Brushes.GhostWhite,
          Brushes.Gold,
          Brushes.Goldenrod,
          Brushes.Gray
    };

    /// <summary>
    /// Creates the chromatogram view models of a transition
    /// </summary>
    /// <param name="projectFolderPath">project folder path</param>
    /// <param name="chromatogramKind">kind of the chromatogram</param>
    /// <param name="analysisFileCollection">observable collection of analysis file bean</param>
    /// <param name="transitionID">matched transition id of chromatogram</param>
    /// <returns>chromatogram result set</returns>
    public ChromatogramResultSet CreateChromatogramViewModels(string projectFolderPath, ChromatogramKind chromatogramKind, ObservableCollection<AnalysisFileBean> analysisFileCollection, int transitionID)
    {
        // Without any files there is no base chromatogram to draw, so the caller receives null
        // instead of a result set; every later step reads element 0 of the collection and could
        // not run on an empty one.
        if (analysisFileCollection == null || analysisFileCollection.Count == 0)
        {
            return null;
        }

        // Built from the same collection that is drawn below, so every file's class is already a
        // key and the brush lookups in the ChromatogramBean constructors cannot miss.
        Dictionary<string, SolidColorBrush> classBrushDictionary = this.GetClassColorDictionary(analysisFileCollection);
        ChromatogramExtractor extractor = new ChromatogramExtractor();
        // Transition details are taken from the first file. This relies on every file holding the
        // same transition list in the same order, which the extraction loops produce by adding one
        // entry per transition index to each file.
        MrmTransitionBean mrmTransition = analysisFileCollection[0].AnalysisFileIncludedChromatogram[transitionID].MrmTransitionBean;

        string transitionName = analysisFileCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionName;
        // AnalysisFileQuantitativeMethod holds the reference file ID that
        // ExecuteDifferencialAnalysis stored for this transition. It is then used directly as a
        // position in the collection, so file IDs must match positions.
        int baseAnalysisFileId = analysisFileCollection[0].AnalysisFileIncludedChromatogram[transitionID].AnalysisFileQuantitativeMethod;
        // Rebuilds the path the extraction wrote,
        // project\kind\transitionName_transitionID\fileName_fileID_kind. For kind raw, transition
        // name "180.1_72", transition 0 and base file "QC1" with ID 2 this gives
        // project\raw\180.1_72_0\QC1_2_raw.
        string targetFilePath = projectFolderPath + "\\" + chromatogramKind.ToString() + "\\" + transitionName + "_" + transitionID.ToString() + "\\" + analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileName + "_" + baseAnalysisFileId.ToString() + "_" + chromatogramKind.ToString();

        ChromatogramBean target;
        // The raw and processed branches pass null for the peak collection, so peaks reach the
        // viewer only for the remaining kind, aligned, which is the time axis on which
        // ExecuteDifferencialAnalysis detected them. Each branch reads element [0] of the file,
        // the only chromatogram the writers put there.
        if (chromatogramKind == ChromatogramKind.raw)
        {
            // The base file's chromatogram gets 2 in the third argument where every reference
            // chromatogram below gets 1, so it differs from the references in that argument.
            target = new ChromatogramBean(true, classBrushDictionary[analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileClass], 2, mrmTransition.PrecursorMz, mrmTransition.ProductMz, analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileName, baseAnalysisFileId, new ObservableCollection<double[]>(extractor.ReadChromatogramFile(targetFilePath)[0]), null);
        }
        else if (chromatogramKind == ChromatogramKind.processed)
        {
            // Same construction as the raw branch; only the kind folder and suffix inside
            // targetFilePath differ, so the smoothed trace is read instead of the unsmoothed one.
            target = new ChromatogramBean(true, classBrushDictionary[analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileClass], 2, mrmTransition.PrecursorMz, mrmTransition.ProductMz, analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileName, baseAnalysisFileId, new ObservableCollection<double[]>(extractor.ReadChromatogramFile(targetFilePath)[0]), null);
        }
        else
        {
            // For aligned chromatograms the base file's peak list for this transition is attached,
            // so the viewer receives the peaks that were detected on the base chromatogram itself.
            target = new ChromatogramBean(true, classBrushDictionary[analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileClass], 2, mrmTransition.PrecursorMz, mrmTransition.ProductMz, analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileName, baseAnalysisFileId, new ObservableCollection<double[]>(extractor.ReadChromatogramFile(targetFilePath)[0]), analysisFileCollection[baseAnalysisFileId].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection);
        }
        // Collects every other file's chromatogram in collection order; the base file is kept
        // apart in target and is not repeated here.
        ObservableCollection<ChromatogramBean> refChromatograms = new ObservableCollection<ChromatogramBean>();

        for (int i = 0; i < analysisFileCollection.Count; i++)
        {
            // Skips the base file by comparing stored IDs, so a collection holding only one file
            // yields an empty reference list and a view of the base chromatogram alone.
            if (analysisFileCollection[i].Information.AnalysisFileID != baseAnalysisFileId)
            {
                // Same layout as targetFilePath, built from each file's own name and ID, matching
                // the names the extraction and alignment steps wrote.
                string refFilePath = projectFolderPath + "\\" + chromatogramKind.ToString() + "\\" + transitionName + "_" + transitionID.ToString() + "\\" + analysisFileCollection[i].Information.AnalysisFileName + "_" + analysisFileCollection[i].Information.AnalysisFileID.ToString() + "_" + chromatogramKind.ToString();
                if (chromatogramKind == ChromatogramKind.raw)
                {
                    refChromatograms.Add(new ChromatogramBean(true, classBrushDictionary[analysisFileCollection[i].Information.AnalysisFileClass], 1, mrmTransition.PrecursorMz, mrmTransition.ProductMz, analysisFileCollection[i].Information.AnalysisFileName, analysisFileCollection[i].Information.AnalysisFileID, new ObservableCollection<double[]>(extractor.ReadChromatogramFile(refFilePath)[0]), null));
                }
                else if (chromatogramKind == ChromatogramKind.processed)
                {
                    refChromatograms.Add(new ChromatogramBean(true, classBrushDictionary[analysisFileCollection[i].Information.AnalysisFileClass], 1, mrmTransition.PrecursorMz, mrmTransition.ProductMz, analysisFileCollection[i].Information.AnalysisFileName, analysisFileCollection[i].Information.AnalysisFileID, new ObservableCollection<double[]>(extractor.ReadChromatogramFile(refFilePath)[0]), null));
                }
                else
                {
                    // In aligned mode each reference carries the peak list that
                    // ExecuteDifferencialAnalysis transferred to it from the base file for this
                    // transition.
                    refChromatograms.Add(new ChromatogramBean(true, classBrushDictionary[analysisFileCollection[i].Information.AnalysisFileClass], 1, mrmTransition.PrecursorMz, mrmTransition.ProductMz, analysisFileCollection[i].Information.AnalysisFileName, analysisFileCollection[i].Information.AnalysisFileID, new ObservableCollection<double[]>(extractor.ReadChromatogramFile(refFilePath)[0]), analysisFileCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection));
                }
            }
        }
        ChromatogramResultSet resultSet = new ChromatogramResultSet();
        resultSet.ChromatogramKind = chromatogramKind;
        resultSet.AnalysisMode = AnalysisMode.Default;
        // The view model receives the base chromatogram, the references, the class brushes and the
        // transition and base file identifiers; the displayed file name comes from the base file's
        // quantitative bean for this transition.
        resultSet.ViewModel = new ChromatogramDifferencialAnalysisViewModel(target, refChromatograms, classBrushDictionary, ChromatogramEditMode.EditMode, ChromatogramDisplayLabel.None, analysisFileCollection[baseAnalysisFileId].AnalysisFileIncludedChromatogram[transitionID].AnalysisFileName, ChromatogramIntensityMode.SignalToNoiseRatio, -1, "Transition", transitionName, analysisFileCollection[baseAnalysisFileId].Information.AnalysisFileName, transitionID, baseAnalysisFileId, 0f, 0f);
        return resultSet;
    }

    /// <summary>
    /// Gets class brush dictionary
    /// </summary>
    /// <param name="analysisFileCollection">observable collection of analysis file bean</param>
    /// <returns>brush of each analysis file class</returns>
    private Dictionary<string, SolidColorBrush> GetClassColorDictionary(ObservableCollection<AnalysisFileBean> analysisFileCollection)
    {
        // Classes take brushes from classBrushes in order of first appearance, starting with the
        // first file's class. For classes B, A, B, C this yields B to Blue, A to Red and C to
        // Green. The number of distinct classes must stay within the length of classBrushes, and
        // the collection must not be empty because element 0 is read first.
        Dictionary<string, SolidColorBrush> classBrushDictionary = new Dictionary<string, SolidColorBrush>();
        int usedIndexNum = 0;
        string analysisFileClass = analysisFileCollection[0].Information.AnalysisFileClass;
        classBrushDictionary[analysisFileClass] = classBrushes[usedIndexNum];
        usedIndexNum++;
        // The loop starts again at 0; the first file's class is already a key, so ContainsKey
        // skips it and no brush index is consumed twice for one class.
        for (int i = 0; i < analysisFileCollection.Count; i++)
        {
            analysisFileClass = analysisFileCollection[i].Information.AnalysisFileClass;
            if (!classBrushDictionary.ContainsKey(analysisFileClass))
            {
                classBrushDictionary[analysisFileClass] = classBrushes[usedIndexNum];
                usedIndexNum++;
            }
        }
        return classBrushDictionary;
    }

    /// <summary>
    /// Starts the chromatogram extraction from mzML files
    /// </summary>
    /// <param name="projectFolderPath">project folder path</param>
    /// <param name="projectPropertyBeanIn">project property bean</param>
    /// <param name="mzmlPropertyBeanIn">mzML parameter property bean</param>
    /// <param name="analysisFileBeanCollectionIn">analysis file bean collection</param>
    /// <param name="libraryPropertyBeanIn">library property bean</param>
    /// <param name="analysisParametersBeanIn">analysis parameter</param>
    public void StartMzmlExtraction(string projectFolderPath, ProjectPropertyBean projectPropertyBeanIn, MzmlPropertyBean mzmlPropertyBeanIn, ObservableCollection<AnalysisFileBean> analysisFileBeanCollectionIn, LibraryPropertyBean libraryPropertyBeanIn, AnalysisParametersBean analysisParametersBeanIn)
    {
        // Both bars run from 0 to 100. MainProgressBar tracks the current phase, and
        // AnalysisProgressBar advances by 50 each time a phase reports 100, as
        // bw_ProgressChangedForMzML does, so two phases fill it.
        this.progressWindow = new AppHost.ProcessProgressWindow();
        this.progressWindow.Owner = AppHost.ApplicationState.MainWindow;
        this.progressWindow.MainProgressBar.Maximum = 100;
        this.progressWindow.MainProgressBar.Minimum = 0;
        this.progressWindow.MainProgressBar.Value = 0;
        this.progressWindow.AnalysisProgressBar.Maximum = 100;
        this.progressWindow.AnalysisProgressBar.Minimum = 0;
        this.progressWindow.AnalysisProgressBar.Value = 0;
        this.progressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        // Show rather than ShowDialog keeps the UI thread free, so the worker's ProgressChanged
        // and RunWorkerCompleted events can update and finally close this window.
        this.progressWindow.Show();
        // A new worker is created on every call and replaces the field; the DoWork and handler
        // methods report through this field, so two runs must not overlap, which disabling the
        // main window below enforces.
        this.bw = new BackgroundWorker();
        this.bw.WorkerReportsProgress = true;
        this.bw.WorkerSupportsCancellation = true;
        this.bw.DoWork += new DoWorkEventHandler(this.bw_DoWorkForMzML);
        this.bw.ProgressChanged += new ProgressChangedEventHandler(this.bw_ProgressChangedForMzML);
        this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompletedForMzML);

        // The main window stays disabled while the worker changes the shared analysis file
        // collection; bw_RunWorkerCompletedForMzML enables it again on every outcome, including
        // errors and cancellation.
        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // The arguments travel as one object array whose order must match the indexes
        // bw_DoWorkForMzML unpacks: folder path, project bean, mzML bean, file collection, library
        // bean, parameters.
        this.bw.RunWorkerAsync(new object[] { projectFolderPath, projectPropertyBeanIn, mzmlPropertyBeanIn, analysisFileBeanCollectionIn, libraryPropertyBeanIn, analysisParametersBeanIn });

    }

    /// <summary>
    /// do work for mzML
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_DoWorkForMzML(object sender, DoWorkEventArgs e)
    {
        // Runs on the worker thread and unpacks the arguments in the order StartMzmlExtraction
        // packed them. Any exception thrown here or below, such as a failed cast, reaches the
        // completed handler as e.Error.
        object[] workerArgs = (object[])e.Argument;
        string projectFolderPath = workerArgs[0].ToString();
        ProjectPropertyBean projectPropertyBean = (ProjectPropertyBean)workerArgs[1];
        MzmlPropertyBean mzmlPropertyBean = (MzmlPropertyBean)workerArgs[2];
        ObservableCollection<AnalysisFileBean> analysisFileBeanCollection = (ObservableCollection<AnalysisFileBean>)workerArgs[3];
        LibraryPropertyBean libraryPropertyBean = (LibraryPropertyBean)workerArgs[4];
        AnalysisParametersBean analysisParametersBean = (AnalysisParametersBean)workerArgs[5];
        // The raw, processed and aligned folders hold the unsmoothed traces, the smoothed traces
        // and the warped traces respectively; each gets one subfolder per transition.
        string rawDirPath = projectFolderPath + "\\" + ChromatogramKind.raw.ToString();
        string processedDirPath = projectFolderPath + "\\" + ChromatogramKind.processed.ToString();
        string alignedDirPath = projectFolderPath + "\\" + ChromatogramKind.aligned.ToString();
        ChromatogramExtractor extractor = new ChromatogramExtractor();
        // Folders are created before any write, since WriteChromatogramFile targets the
        // per-transition subfolders made here.
        this.CreateMzMLResources(rawDirPath, processedDirPath, alignedDirPath, mzmlPropertyBean);
        List<double[]> chromatogramInformationCollection;
        List<double[]> smoothedChromatogramInformationCollection;

        List<int> referenceAnalysisFileIds;

        // Phase one covers every file and every transition. The outer loop is per file so that
        // each mzML file is opened once and disposed by the using block after all of its
        // transitions are read.
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            using (MZML_DataAccess mzmlDataAccess = new MZML_DataAccess(analysisFileBeanCollection[i].Information.AnalysisFilePath))
            {
                int targetAnalysisFileId = mzmlPropertyBean.MzmlFilePathDictionary[analysisFileBeanCollection[i].Information.AnalysisFilePath];
                List<MZML_Chromatogram> mzmlChromatogramCollection = mzmlDataAccess.GetAllMZML_Chromatogram();
                // j is both the position in MzMLPropertyBeanCollection and the transition ID. When
                // a file's chromatogram list starts empty, the bean added at the end of this body
                // lands at position j, keeping AnalysisFileIncludedChromatogram[j].TransitionId
                // equal to j.
                for (int j = 0; j < mzmlPropertyBean.MzMLPropertyBeanCollection.Count; j++)
                {
                    int targetTransitionId = j;
                    string analysisFileName = analysisFileBeanCollection[i].Information.AnalysisFileName;
                    // The ID used in file names comes from the file bean, the same value
                    // CreateChromatogramViewModels and ExecuteDifferencialAnalysis use when they
                    // rebuild these paths.
                    targetAnalysisFileId = analysisFileBeanCollection[i].Information.AnalysisFileID;
                    float targetPrecursorMZ = mzmlPropertyBean.MzMLPropertyBeanCollection[j].PrecursorMz;
                    float targetProductMZ = mzmlPropertyBean.MzMLPropertyBeanCollection[j].ProductMz;

                    // A one-entry transition list makes each written file hold a single
                    // chromatogram, which is why every reader in this class takes element [0].
                    ObservableCollection<MrmTransitionBean> transitionList = new ObservableCollection<MrmTransitionBean>();
                    transitionList.Add(new MrmTransitionBean() { PrecursorMz = targetPrecursorMZ, ProductMz = targetProductMZ });

                    List<List<double[]>> chromatogramInformationCollectionFromMSDataFile = new List<List<double[]>>();
                    List<List<double[]>> smoothedChromatogramInformationCollectionFromMSDataFile = new List<List<double[]>>();

                    // The folder name precursor_product_index must match the one
                    // CreateMzMLResources made; both call ToString on the same float values. For
                    // precursor 180.1, product 72, transition 0 and file "QC1" with ID 2 the path
                    // ends in raw\180.1_72_0\QC1_2_raw.
                    string rawFilePath = rawDirPath + "\\" + targetPrecursorMZ.ToString() + "_" + targetProductMZ.ToString() + "_" + targetTransitionId.ToString() + "\\" + analysisFileName + "_" + targetAnalysisFileId.ToString() + "_" + ChromatogramKind.raw.ToString();

                    string processedFilePath = processedDirPath + "\\" + targetPrecursorMZ.ToString() + "_" + targetProductMZ.ToString() + "_" + targetTransitionId.ToString() + "\\" + analysisFileName + "_" + targetAnalysisFileId.ToString() + "_" + ChromatogramKind.processed.ToString();

                    // Each row is {point index, retention time, product m/z, intensity}; later
                    // code reads column 1 as time and column 3 as intensity, for example in the
                    // reference gravity and the segment size.
                    chromatogramInformationCollection = this.GetAreaBasedChromatogramDataPoints(mzmlChromatogramCollection, mzmlPropertyBean.MzMLPropertyBeanCollection[j].ChromatogramIndex);
                    // Smoothing works on the raw rows; its result is what the processed file
                    // stores and what reference selection and alignment read in phase two.
                    smoothedChromatogramInformationCollection = this.SmootherForChromatogram(chromatogramInformationCollection, analysisParametersBean.SmoothingMethod, analysisParametersBean.SmoothingLevel);
                    chromatogramInformationCollectionFromMSDataFile.Add(chromatogramInformationCollection);
                    smoothedChromatogramInformationCollectionFromMSDataFile.Add(smoothedChromatogramInformationCollection);
                    extractor.WriteChromatogramFile(transitionList, rawFilePath, chromatogramInformationCollectionFromMSDataFile);
                    extractor.WriteChromatogramFile(transitionList, processedFilePath, smoothedChromatogramInformationCollectionFromMSDataFile);

                    // The stored transition name is precursor_product without the index; readers
                    // append _TransitionId to rebuild the folder name, so both parts must stay in
                    // this form.
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Add(this.CreateQuantitativeInformation(analysisParametersBean, transitionList[0], analysisFileBeanCollection[i].Information.AnalysisFileName, analysisFileBeanCollection[i].Information.AnalysisFileID, targetPrecursorMZ.ToString() + "_" + targetProductMZ.ToString(), targetTransitionId));
                }
            }
            // Cancellation is read from a flag on the main window once per file, after that file's
            // transitions are written. Files already written stay on disk, and the completed
            // handler's cancel branch clears the project results.
            if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            // Reports i*100/(n-1) so that the last file reaches exactly 100: with 5 files the
            // values are 0, 25, 50, 75 and 100. A single file would divide by zero, so it reports
            // 100 directly.
            if (analysisFileBeanCollection.Count != 1)
            {
                bw.ReportProgress(i * 100 / (analysisFileBeanCollection.Count - 1));
            }
            else
            {
                bw.ReportProgress(100);
            }
        }

        // Phase two needs every processed file on disk, so the reference for each transition is
        // chosen only after all files are extracted; the returned list is indexed by transition
        // position.
        referenceAnalysisFileIds = this.GetReferenceQualityControlIds(projectFolderPath, analysisFileBeanCollection);

        // Transitions are counted on the first file, relying on all files having the same
        // transition count.
        for (int i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            // Each transition is aligned and peak-picked against its own reference file, which can
            // differ from one transition to the next.
            this.ExecuteDifferencialAnalysis(projectFolderPath, referenceAnalysisFileIds[i], i, analysisParametersBean, analysisFileBeanCollection);
            if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            // Same percentage scheme as phase one; reaching 100 a second time brings
            // AnalysisProgressBar from 50 to 100.
            if (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count != 1)
            {
                bw.ReportProgress(i * 100 / (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count - 1));
            }
            else
            {
                bw.ReportProgress(100);
            }
        }
        // Names are assigned before isotopes because AssignIsotopeNames copies the parent peak's
        // AnnotatedName into each isotope's IsotopicName.
        this.AssignMolecularNames(analysisFileBeanCollection, libraryPropertyBean, analysisParametersBean);
        this.AssignIsotopeNames(analysisFileBeanCollection);
    }

    /// <summary>
    /// progress changed for mzML
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_ProgressChangedForMzML(object sender, ProgressChangedEventArgs e)
    {
        // Runs on the UI thread. Each phase ends at 100, which raises AnalysisProgressBar by 50
        // and resets MainProgressBar for the next phase: extraction and alignment together give 50
        // + 50 = 100.
        this.progressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            this.progressWindow.AnalysisProgressBar.Value += 50;
            this.progressWindow.MainProgressBar.Value = 0;
        }
    }

    /// <summary>
    /// run worker completed for mzML
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_RunWorkerCompletedForMzML(object sender, RunWorkerCompletedEventArgs e)
    {
        // Runs on the UI thread for every outcome, so the main window is enabled again and the
        // progress window closed before any message is shown.
        AppHost.ApplicationState.MainWindow.IsEnabled = true;
        AppHost.ApplicationState.MainWindow.IsProcessing = false;
        this.progressWindow.Close();
        // An exception thrown in bw_DoWorkForMzML arrives here as e.Error; the project results are
        // cleared so that a partly filled collection is not shown.
        if (e.Error != null)
        {
            MessageBox.Show(AppHost.ApplicationState.MainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            AppHost.ApplicationState.MainWindow.ClearProjectResults();
            return;
        }
        if (!e.Cancelled)
        {
            // On success, confirming the message rebinds the grid to the main window's file
            // collection, marks the project analyzed and refreshes the file view.
            MessageBoxResult result = MessageBox.Show(AppHost.ApplicationState.MainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.OK)
            {
                AppHost.ApplicationState.MainWindow.AnalysisFileDataGrid.ItemsSource = AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection;
                AppHost.ApplicationState.MainWindow.IsProjectAnalyzed = true;
                AppHost.ApplicationState.MainWindow.RefreshAnalysisFileView();
                return;
            }
        }
        else
        {
            // A cancelled run shows a message with no owner window and clears the partial results
            // the worker left behind.
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            AppHost.ApplicationState.MainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// Starts the chromatogram extraction from RDAM files
    /// </summary>
    /// <param name="projectFolderPath">project folder path</param>
    /// <param name="projectPropertyBeanIn">project property bean</param>
    /// <param name="rdamPropertyBeanIn">RDAM property bean</param>
    /// <param name="analysisFileBeanCollectionIn">analysis file bean collection</param>
    /// <param name="libraryPropertyBeanIn">library property bean</param>
    /// <param name="analysisParametersBeanIn">analysis parameter</param>
    public void StartRdamExtraction(string projectFolderPath, ProjectPropertyBean projectPropertyBeanIn, RdamPropertyBean rdamPropertyBeanIn, ObservableCollection<AnalysisFileBean> analysisFileBeanCollectionIn, LibraryPropertyBean libraryPropertyBeanIn, AnalysisParametersBean analysisParametersBeanIn)
    {
        // Same window and worker setup as StartMzmlExtraction; only the handlers differ, and the
        // argument array carries the RDAM bean in the third slot.
        this.progressWindow = new AppHost.ProcessProgressWindow();
        this.progressWindow.Owner = AppHost.ApplicationState.MainWindow;
        this.progressWindow.MainProgressBar.Maximum = 100;
        this.progressWindow.MainProgressBar.Minimum = 0;
        this.progressWindow.MainProgressBar.Value = 0;
        this.progressWindow.AnalysisProgressBar.Maximum = 100;
        this.progressWindow.AnalysisProgressBar.Minimum = 0;
        this.progressWindow.AnalysisProgressBar.Value = 0;
        this.progressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        this.progressWindow.Show();
        this.bw = new BackgroundWorker();
        this.bw.WorkerReportsProgress = true;
        this.bw.WorkerSupportsCancellation = true;
        this.bw.DoWork += new DoWorkEventHandler(this.bw_DoWorkForRdam);
        this.bw.ProgressChanged += new ProgressChangedEventHandler(this.bw_ProgressChangedForRdam);
        this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompletedForRdam);

        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        this.bw.RunWorkerAsync(new object[] { projectFolderPath, projectPropertyBeanIn, rdamPropertyBeanIn, analysisFileBeanCollectionIn, libraryPropertyBeanIn, analysisParametersBeanIn });
    }

    /// <summary>
    /// do work for RDAM
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_DoWorkForRdam(object sender, DoWorkEventArgs e)
    {
        // Worker-thread counterpart of bw_DoWorkForMzML for RDAM files; unpacking follows the
        // order StartRdamExtraction used, and exceptions surface as e.Error.
        object[] workerArgs = (object[])e.Argument;
        string projectFolderPath = workerArgs[0].ToString();
        ProjectPropertyBean projectPropertyBean = (ProjectPropertyBean)workerArgs[1];
        RdamPropertyBean rdamPropertyBean = (RdamPropertyBean)workerArgs[2];
        ObservableCollection<AnalysisFileBean> analysisFileBeanCollection = (ObservableCollection<AnalysisFileBean>)workerArgs[3];
        LibraryPropertyBean libraryPropertyBean = (LibraryPropertyBean)workerArgs[4];
        AnalysisParametersBean analysisParametersBean = (AnalysisParametersBean)workerArgs[5];
        string rawDirPath = projectFolderPath + "\\" + ChromatogramKind.raw.ToString();
        string processedDirPath = projectFolderPath + "\\" + ChromatogramKind.processed.ToString();
        string alignedDirPath = projectFolderPath + "\\" + ChromatogramKind.aligned.ToString();
        ChromatogramExtractor extractor = new ChromatogramExtractor();
        // Transition subfolders are named from RdamFunctionElementCollection, so the loop over j
        // below must walk that same collection for the written paths to match.
        this.CreateRdamResources(rawDirPath, processedDirPath, alignedDirPath, rdamPropertyBean);
        List<double[]> chromatogramInformationCollection;
        List<double[]> smoothedChromatogramInformationCollection;

        List<int> referenceAnalysisFileIds;

        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            // Each analysis file opens its RDAM file here and the using block disposes it after
            // all of that file's transitions are read.
            using (RDAMfileDataAccess rdamDataAccess = new RDAMfileDataAccess(analysisFileBeanCollection[i].Information.AnalysisFilePath))
            {
                // Two lookups find the measurement: the file path gives a position in
                // RdamFileContentBeanCollection, and that entry maps this file's ID to a
                // measurement index, so several analysis files can share one path while each reads
                // its own measurement.
                int rdamFileId = rdamPropertyBean.RdamFilePathDictionary[analysisFileBeanCollection[i].Information.AnalysisFilePath];
                int measurementId = rdamPropertyBean.RdamFileContentBeanCollection[rdamFileId].FileIdMeasurementIdDictionary[analysisFileBeanCollection[i].Information.AnalysisFileID];
                RDAM_Measurement measurement = rdamDataAccess.Measurements[measurementId];
                for (int j = 0; j < rdamPropertyBean.RdamFunctionElementCollection.Count; j++)
                {
                    int targetTransitionId = j;
                    string analysisFileName = analysisFileBeanCollection[i].Information.AnalysisFileName;
                    int targetAnalysisFileId = analysisFileBeanCollection[i].Information.AnalysisFileID;
                    float targetPrecursorMZ = rdamPropertyBean.RdamFunctionElementCollection[j].PrecursorMz;
                    float targetProductMZ = rdamPropertyBean.RdamFunctionElementCollection[j].ProductMz;

                    ObservableCollection<MrmTransitionBean> transitionList = new ObservableCollection<MrmTransitionBean>();
                    transitionList.Add(new MrmTransitionBean() { PrecursorMz = targetPrecursorMZ, ProductMz = targetProductMZ });

                    List<List<double[]>> chromatogramInformationCollectionFromMSDataFile = new List<List<double[]>>();
                    List<List<double[]>> smoothedChromatogramInformationCollectionFromMSDataFile = new List<List<double[]>>();

                    string rawFilePath = rawDirPath + "\\" + targetPrecursorMZ.ToString() + "_" + targetProductMZ.ToString() + "_" + targetTransitionId.ToString() + "\\" + analysisFileName + "_" + targetAnalysisFileId.ToString() + "_" + ChromatogramKind.raw.ToString();

                    string processedFilePath = processedDirPath + "\\" + targetPrecursorMZ.ToString() + "_" + targetProductMZ.ToString() + "_" + targetTransitionId.ToString() + "\\" + analysisFileName + "_" + targetAnalysisFileId.ToString() + "_" + ChromatogramKind.processed.ToString();

                    // transitionList holds one entry, so this body runs once; the trace comes from
                    // the measurement function named by FunctionId, not from a chromatogram index
                    // as in the mzML path.
                    for (int k = 0; k < transitionList.Count; k++)
                    {
                        RDAM_FunctionElem functionElement = (RDAM_FunctionElem)measurement.GetFunction(rdamPropertyBean.RdamFunctionElementCollection[j].FunctionId);
                        chromatogramInformationCollection = functionElement.Get_BPC();
                        // Smoothed with the same method and level as the mzML path, giving
                        // processed files of the same form for the shared phase two.
                        smoothedChromatogramInformationCollection = this.SmootherForChromatogram(chromatogramInformationCollection, analysisParametersBean.SmoothingMethod, analysisParametersBean.SmoothingLevel);
                        chromatogramInformationCollectionFromMSDataFile.Add(chromatogramInformationCollection);
                        smoothedChromatogramInformationCollectionFromMSDataFile.Add(smoothedChromatogramInformationCollection);
                    }
                    extractor.WriteChromatogramFile(transitionList, rawFilePath, chromatogramInformationCollectionFromMSDataFile);
                    extractor.WriteChromatogramFile(transitionList, processedFilePath, smoothedChromatogramInformationCollectionFromMSDataFile);

                    // Same bean creation as the mzML path, so AnalysisFileIncludedChromatogram[j]
                    // again carries TransitionId j and the name precursor_product.
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Add(this.CreateQuantitativeInformation(analysisParametersBean, transitionList[0], analysisFileBeanCollection[i].Information.AnalysisFileName, analysisFileBeanCollection[i].Information.AnalysisFileID, targetPrecursorMZ.ToString() + "_" + targetProductMZ.ToString(), targetTransitionId));
                }
            }
            // Cancellation and progress reporting follow the mzML path, once per file.
            if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (analysisFileBeanCollection.Count != 1)
            {
                bw.ReportProgress(i * 100 / (analysisFileBeanCollection.Count - 1));
            }
            else
            {
                bw.ReportProgress(100);
            }
        }

        // Phase two and the annotation steps are the same as in bw_DoWorkForMzML and read only the
        // processed files written above.
        referenceAnalysisFileIds = this.GetReferenceQualityControlIds(projectFolderPath, analysisFileBeanCollection);

        for (int i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            this.ExecuteDifferencialAnalysis(projectFolderPath, referenceAnalysisFileIds[i], i, analysisParametersBean, analysisFileBeanCollection);
            if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count != 1)
            {
                bw.ReportProgress(i * 100 / (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count - 1));
            }
            else
            {
                bw.ReportProgress(100);
            }
        }
        this.AssignMolecularNames(analysisFileBeanCollection, libraryPropertyBean, analysisParametersBean);
        this.AssignIsotopeNames(analysisFileBeanCollection);
    }

    /// <summary>
    /// run worker completed for RDAM
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_RunWorkerCompletedForRdam(object sender, RunWorkerCompletedEventArgs e)
    {
        // Same outcome handling as bw_RunWorkerCompletedForMzML, including clearing results on an
        // error or a cancellation.
        AppHost.ApplicationState.MainWindow.IsEnabled = true;
        AppHost.ApplicationState.MainWindow.IsProcessing = false;
        this.progressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(AppHost.ApplicationState.MainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            AppHost.ApplicationState.MainWindow.ClearProjectResults();
            return;
        }
        if (!e.Cancelled)
        {
            MessageBoxResult result = MessageBox.Show(AppHost.ApplicationState.MainWindow, StringTable.GetString(-421173269), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.OK)
            {
                AppHost.ApplicationState.MainWindow.AnalysisFileDataGrid.ItemsSource = AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection;
                AppHost.ApplicationState.MainWindow.IsProjectAnalyzed = true;
                AppHost.ApplicationState.MainWindow.RefreshAnalysisFileView();
                return;
            }
        }
        else
        {
            MessageBox.Show(StringTable.GetString(-421173327), StringTable.GetString(-421173353), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            AppHost.ApplicationState.MainWindow.ClearProjectResults();
        }
    }

    /// <summary>
    /// progress changed for RDAM
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_ProgressChangedForRdam(object sender, ProgressChangedEventArgs e)
    {
        // Same two-phase bar arithmetic as the mzML handler: each report of 100 adds 50 to the
        // overall bar and resets the phase bar.
        this.progressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            this.progressWindow.AnalysisProgressBar.Value += 50;
            this.progressWindow.MainProgressBar.Value = 0;
        }
    }

    /// <summary>
    /// Starts the peak processing
    /// </summary>
    /// <param name="projectFolderPath">project folder path</param>
    /// <param name="transitionID">target transition id, -1 for all transitions</param>
    /// <param name="analysisParametersBeanIn">analysis parameter</param>
    /// <param name="analysisFileBeanCollectionIn">analysis file bean collection</param>
    /// <param name="libraryPropertyBeanIn">library property bean</param>
    public void StartPeakProcessing(string projectFolderPath, int transitionID, AnalysisParametersBean analysisParametersBeanIn, ObservableCollection<AnalysisFileBean> analysisFileBeanCollectionIn, LibraryPropertyBean libraryPropertyBeanIn)
    {
        // Same window setup as extraction, except that the stop button is disabled for this run.
        this.progressWindow = new AppHost.ProcessProgressWindow();
        this.progressWindow.Owner = AppHost.ApplicationState.MainWindow;
        this.progressWindow.MainProgressBar.Maximum = 100;
        this.progressWindow.MainProgressBar.Minimum = 0;
        this.progressWindow.MainProgressBar.Value = 0;
        this.progressWindow.AnalysisProgressBar.Maximum = 100;
        this.progressWindow.AnalysisProgressBar.Minimum = 0;
        this.progressWindow.AnalysisProgressBar.Value = 0;
        this.progressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        this.progressWindow.StopButton.IsEnabled = false;
        this.progressWindow.Show();
        this.bw = new BackgroundWorker();
        this.bw.WorkerReportsProgress = true;
        this.bw.WorkerSupportsCancellation = true;
        this.bw.DoWork += new DoWorkEventHandler(this.bw_DoWorkForPeakProcessing);
        this.bw.ProgressChanged += new ProgressChangedEventHandler(this.bw_ProgressChangedForPeakProcessing);
        this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompletedForPeakProcessing);

        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // A transitionID of -1 reprocesses every transition; any other value reprocesses only that
        // transition index.
        this.bw.RunWorkerAsync(new object[] { projectFolderPath, transitionID, analysisParametersBeanIn, analysisFileBeanCollectionIn, libraryPropertyBeanIn });
    }

    /// <summary>
    /// Starts the alignment of the compound names and the isotopes
    /// </summary>
    /// <param name="analysisParametersBeanIn">analysis parameter</param>
    /// <param name="analysisFileBeanCollectionIn">analysis file bean collection</param>
    /// <param name="libraryPropertyBeanIn">library property bean</param>
    public void StartAlignment(AnalysisParametersBean analysisParametersBeanIn, ObservableCollection<AnalysisFileBean> analysisFileBeanCollectionIn, LibraryPropertyBean libraryPropertyBeanIn)
    {
        // Renames peaks without reading or writing chromatograms; the progress and completion
        // handlers are shared with peak processing.
        this.progressWindow = new AppHost.ProcessProgressWindow();
        this.progressWindow.Owner = AppHost.ApplicationState.MainWindow;
        this.progressWindow.MainProgressBar.Maximum = 100;
        this.progressWindow.MainProgressBar.Minimum = 0;
        this.progressWindow.MainProgressBar.Value = 0;
        this.progressWindow.AnalysisProgressBar.Maximum = 100;
        this.progressWindow.AnalysisProgressBar.Minimum = 0;
        this.progressWindow.AnalysisProgressBar.Value = 0;
        this.progressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        this.progressWindow.StopButton.IsEnabled = false;
        this.progressWindow.Show();
        this.bw = new BackgroundWorker();
        this.bw.WorkerReportsProgress = true;
        this.bw.WorkerSupportsCancellation = true;
        this.bw.DoWork += new DoWorkEventHandler(this.bw_DoWorkForAlignment);
        this.bw.ProgressChanged += new ProgressChangedEventHandler(this.bw_ProgressChangedForPeakProcessing);
        this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompletedForPeakProcessing);

        AppHost.ApplicationState.MainWindow.IsEnabled = false;
        // The argument array here has three entries, matching the indexes bw_DoWorkForAlignment
        // reads.
        this.bw.RunWorkerAsync(new object[] { analysisParametersBeanIn, analysisFileBeanCollectionIn, libraryPropertyBeanIn });
    }

    /// <summary>
    /// do work for peak processing
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_DoWorkForPeakProcessing(object sender, DoWorkEventArgs e)
    {
        // Re-runs smoothing, alignment and annotation with new parameters on chromatograms already
        // extracted; unpacking follows the order StartPeakProcessing used.
        object[] workerArgs = (object[])e.Argument;
        string projectFolderPath = workerArgs[0].ToString();
        int transitionID = (int)workerArgs[1];
        AnalysisParametersBean analysisParametersBean = (AnalysisParametersBean)workerArgs[2];
        ObservableCollection<AnalysisFileBean> analysisFileBeanCollection = (ObservableCollection<AnalysisFileBean>)workerArgs[3];
        LibraryPropertyBean libraryPropertyBean = (LibraryPropertyBean)workerArgs[4];
        string rawDirPath = projectFolderPath + "\\" + ChromatogramKind.raw.ToString();
        string processedDirPath = projectFolderPath + "\\" + ChromatogramKind.processed.ToString();
        ChromatogramExtractor extractor = new ChromatogramExtractor();
        List<List<double[]>> smoothedChromatogramInformationCollection;
        ObservableCollection<MrmTransitionBean> transitionList;
        string analysisFileName;
        int analysisFileId;
        string transitionName;
        string rawFilePath;
        string processedFilePath;

        // For all transitions, every file's processed files are rebuilt from its raw files first,
        // and only then is each transition aligned again.
        if (transitionID == -1)
        {
            for (int i = 0; i < analysisFileBeanCollection.Count; i++)
            {
                for (int j = 0; j < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Count; j++)
                {
                    analysisFileName = analysisFileBeanCollection[i].Information.AnalysisFileName;
                    analysisFileId = analysisFileBeanCollection[i].Information.AnalysisFileID;
                    transitionName = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].TransitionName;
                    // The TransitionId stored in the bean names the folder; it equals j when the
                    // list was built by the extraction loops.
                    int currentTransitionId = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].TransitionId;
                    transitionList = new ObservableCollection<MrmTransitionBean> { analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].MrmTransitionBean };
                    rawFilePath = rawDirPath + "\\" + transitionName + "_" + currentTransitionId.ToString() + "\\" + analysisFileName + "_" + analysisFileId.ToString() + "_" + ChromatogramKind.raw.ToString();
                    processedFilePath = processedDirPath + "\\" + transitionName + "_" + currentTransitionId.ToString() + "\\" + analysisFileName + "_" + analysisFileId.ToString() + "_" + ChromatogramKind.processed.ToString();
                    // From here every transition of every file refers to the same parameter object
                    // passed in, replacing the per-transition copies CreateQuantitativeInformation
                    // made; ExecuteDifferencialAnalysis later writes ReferenceFileID into it.
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisParameterElemnet = analysisParametersBean;
                    // Processed data is rebuilt from the raw file with the new parameters, so
                    // repeated runs start from unsmoothed data instead of smoothing the previous
                    // processed result again.
                    smoothedChromatogramInformationCollection = extractor.ReadSmoothedChromatograms(rawFilePath, analysisParametersBean);
                    extractor.WriteChromatogramFile(transitionList, processedFilePath, smoothedChromatogramInformationCollection);
                }
                // Cancellation and progress are checked once per file, as in extraction.
                if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
                {
                    e.Cancel = true;
                    return;
                }
                if (analysisFileBeanCollection.Count != 1)
                {
                    bw.ReportProgress(i * 100 / (analysisFileBeanCollection.Count - 1));
                }
                else
                {
                    bw.ReportProgress(100);
                }
            }

            List<int> referenceAnalysisFileIds = new List<int>();
            // A ReferenceFileID of -1 chooses a reference quality control file per transition; any
            // other value forces that file as reference for every transition.
            if (analysisParametersBean.ReferenceFileID == -1)
            {
                referenceAnalysisFileIds = this.GetReferenceQualityControlIds(projectFolderPath, analysisFileBeanCollection);
            }
            else
            {
                // One entry per transition keeps the list indexable by transition position, the
                // same shape GetReferenceQualityControlIds returns.
                for (int i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
                {
                    referenceAnalysisFileIds.Add(analysisParametersBean.ReferenceFileID);
                }
            }
            for (int i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
            {
                this.ExecuteDifferencialAnalysis(projectFolderPath, referenceAnalysisFileIds[i], i, analysisParametersBean, analysisFileBeanCollection);
                if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
                {
                    e.Cancel = true;
                    return;
                }
                if (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count != 1)
                {
                    bw.ReportProgress(i * 100 / (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count - 1));
                }
                else
                {
                    bw.ReportProgress(100);
                }
            }
            // Old names and isotope links are cleared before annotation so that values from the
            // earlier run cannot remain on peaks that are not reassigned.
            this.ResetDetectedPeakInformationBean(analysisFileBeanCollection);
            this.AssignMolecularNames(analysisFileBeanCollection, libraryPropertyBean, analysisParametersBean);
            this.AssignIsotopeNames(analysisFileBeanCollection);
            // Returning here keeps the single-transition code below from running after a full run.
            return;
        }

        // For a single transition only index transitionID is smoothed again in each file; every
        // other transition keeps its current files and peaks.
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            analysisFileName = analysisFileBeanCollection[i].Information.AnalysisFileName;
            analysisFileId = analysisFileBeanCollection[i].Information.AnalysisFileID;
            transitionName = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].TransitionName;
            transitionList = new ObservableCollection<MrmTransitionBean> { analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].MrmTransitionBean };
            // This path uses transitionID both as list index and as folder suffix, relying on the
            // stored TransitionId equalling the index.
            rawFilePath = rawDirPath + "\\" + transitionName + "_" + transitionID.ToString() + "\\" + analysisFileName + "_" + analysisFileId.ToString() + "_" + ChromatogramKind.raw.ToString();
            processedFilePath = processedDirPath + "\\" + transitionName + "_" + transitionID.ToString() + "\\" + analysisFileName + "_" + analysisFileId.ToString() + "_" + ChromatogramKind.processed.ToString();
            analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet = analysisParametersBean;
            smoothedChromatogramInformationCollection = extractor.ReadSmoothedChromatograms(rawFilePath, analysisParametersBean);
            extractor.WriteChromatogramFile(transitionList, processedFilePath, smoothedChromatogramInformationCollection);
            if (AppHost.ApplicationState.MainWindow.IsCancellationRequested)
            {
                e.Cancel = true;
                return;
            }
            if (analysisFileBeanCollection.Count != 1)
            {
                bw.ReportProgress(i * 100 / (analysisFileBeanCollection.Count - 1));
            }
            else
            {
                bw.ReportProgress(100);
            }
        }

        int referenceAnalysisFileId;
        // Automatic reference selection for one transition reads only that transition's processed
        // folder.
        if (analysisParametersBean.ReferenceFileID == -1)
        {
            string transitionDirPath = processedDirPath + "\\" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionName + "_" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionId.ToString();
            referenceAnalysisFileId = this.GetReferenceQualityControlId(transitionDirPath, ChromatogramKind.processed, analysisFileBeanCollection);
        }
        else
        {
            referenceAnalysisFileId = analysisParametersBean.ReferenceFileID;
        }
        this.ExecuteDifferencialAnalysis(projectFolderPath, referenceAnalysisFileId, transitionID, analysisParametersBean, analysisFileBeanCollection);
        // Reset and name assignment are limited to this transition, but AssignIsotopeNames has no
        // per-transition form and runs over all transitions, since isotope links join different
        // transitions.
        this.ResetDetectedPeakInformationBean(analysisFileBeanCollection, transitionID);
        this.AssignMolecularNames(analysisFileBeanCollection, libraryPropertyBean, analysisParametersBean, transitionID);
        this.AssignIsotopeNames(analysisFileBeanCollection);
    }

    /// <summary>
    /// do work for alignment
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_DoWorkForAlignment(object sender, DoWorkEventArgs e)
    {
        // Reassigns names and isotope links only; no chromatogram is read or written and the
        // current peak lists are kept.
        object[] workerArgs = (object[])e.Argument;
        AnalysisParametersBean analysisParametersBean = (AnalysisParametersBean)workerArgs[0];
        ObservableCollection<AnalysisFileBean> analysisFileBeanCollection = (ObservableCollection<AnalysisFileBean>)workerArgs[1];
        LibraryPropertyBean libraryPropertyBean = (LibraryPropertyBean)workerArgs[2];
        this.ResetDetectedPeakInformationBean(analysisFileBeanCollection);
        this.AssignMolecularNames(analysisFileBeanCollection, libraryPropertyBean, analysisParametersBean);
        this.AssignIsotopeNames(analysisFileBeanCollection);
        // A single report of 100 raises AnalysisProgressBar to 50 only, since this run has one
        // phase.
        bw.ReportProgress(100);
    }

    /// <summary>
    /// progress changed for peak processing
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_ProgressChangedForPeakProcessing(object sender, ProgressChangedEventArgs e)
    {
        // Shared by peak processing and alignment, with the same arithmetic as the extraction
        // handlers.
        this.progressWindow.MainProgressBar.Value = e.ProgressPercentage;
        if (e.ProgressPercentage == 100)
        {
            this.progressWindow.AnalysisProgressBar.Value += 50;
            this.progressWindow.MainProgressBar.Value = 0;
        }
    }

    /// <summary>
    /// run worker completed for peak processing
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">e</param>
    private void bw_RunWorkerCompletedForPeakProcessing(object sender, RunWorkerCompletedEventArgs e)
    {
        // Unlike extraction, an error here only shows the message and keeps the existing project
        // results; a cancelled run shows nothing at all.
        AppHost.ApplicationState.MainWindow.IsEnabled = true;
        AppHost.ApplicationState.MainWindow.IsProcessing = false;
        this.progressWindow.Close();
        if (e.Error != null)
        {
            MessageBox.Show(AppHost.ApplicationState.MainWindow, e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (!e.Cancelled)
        {
            MessageBoxResult result = MessageBox.Show(AppHost.ApplicationState.MainWindow, StringTable.GetString(-421174150), StringTable.GetString(-421173308), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.OK)
            {
                AppHost.ApplicationState.MainWindow.RefreshAnalysisFileView();
                // If a chromatogram is on screen it is rebuilt for the same transition and kind,
                // because its processed files and peak lists may have changed.
                if (AppHost.ApplicationState.MainWindow.CurrentChromatogramResultSet != null && AppHost.ApplicationState.MainWindow.CurrentChromatogramResultSet.ViewModel != null)
                {
                    int transitionID = AppHost.ApplicationState.MainWindow.CurrentChromatogramResultSet.ViewModel.TransitionId;
                    ChromatogramKind chromatogramKind = AppHost.ApplicationState.MainWindow.CurrentChromatogramResultSet.ChromatogramKind;
                    AppHost.ApplicationState.MainWindow.CurrentChromatogramResultSet = this.CreateChromatogramViewModels(AppHost.ApplicationState.MainWindow.ProjectFolderPath, chromatogramKind, AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection, transitionID);
                    AppHost.ApplicationState.MainWindow.RefreshChromatogramViewer();
                }
            }
        }
    }

    /// <summary>
    /// Gets area based chromatogram data points
    /// </summary>
    /// <param name="mzmlChromatogramCollection">chromatograms of the mzML file</param>
    /// <param name="chromatogramIndex">index of the target chromatogram</param>
    /// <returns>list of double array</returns>
    private List<double[]> GetAreaBasedChromatogramDataPoints(List<MZML_Chromatogram> mzmlChromatogramCollection, int chromatogramIndex)
    {
        // Builds rows {index, retention time, product m/z, intensity} from one mzML chromatogram.
        // A point at position 3 with time 1.25, intensity 5000 and product m/z 72 becomes {3,
        // 1.25, 72, 5000}. chromatogramIndex must be a valid position in the list.
        List<double[]> chromatogramInformation = new List<double[]>();
        for (int i = 0; i < mzmlChromatogramCollection[chromatogramIndex].ChromatogramList.Count; i++)
        {
            chromatogramInformation.Add(new double[] { i, mzmlChromatogramCollection[chromatogramIndex].ChromatogramList[i].RetentionTime, mzmlChromatogramCollection[chromatogramIndex].ProductMz, mzmlChromatogramCollection[chromatogramIndex].ChromatogramList[i].Intensity });
        }
        return chromatogramInformation;
    }

    /// <summary>
    /// Gets the reference quality control sample of each transition
    /// </summary>
    /// <param name="projectFolderPath">project folder path</param>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    /// <returns>analysis file id of the reference sample per transition</returns>
    private List<int> GetReferenceQualityControlIds(string projectFolderPath, ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Returns one reference file ID per transition of the first file, in transition order,
        // each chosen from that transition's processed folder.
        List<int> referenceAnalysisFileIds = new List<int>();
        string processedDirPath = projectFolderPath + "\\" + ChromatogramKind.processed.ToString();
        for (int i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            string transitionDirPath = processedDirPath + "\\" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].TransitionName + "_" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].TransitionId.ToString();
            referenceAnalysisFileIds.Add(this.GetReferenceQualityControlId(transitionDirPath, ChromatogramKind.processed, analysisFileBeanCollection));
        }
        return referenceAnalysisFileIds;
    }

    /// <summary>
    /// Gets the quality control sample whose chromatogram gravity is nearest to the middle of all quality control samples
    /// </summary>
    /// <param name="transitionDirPath">directory path of the transition</param>
    /// <param name="chromatogramKind">kind of the chromatogram</param>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    /// <returns>analysis file id of the reference sample</returns>
    private int GetReferenceQualityControlId(string transitionDirPath, ChromatogramKind chromatogramKind, ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Reads each quality control file's processed chromatogram for one transition and computes
        // Gravity over columns 1 and 3, the time and intensity columns of the row layout, keeping
        // gravities and IDs at matching positions.
        ChromatogramExtractor extractor = new ChromatogramExtractor();
        BasicMathmatics bMath = new BasicMathmatics();
        List<double[]> chromatogramInformationCollection;
        List<double> gravityCollection = new List<double>();
        List<int> qualityControlIds = new List<int>();
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            if (analysisFileBeanCollection[i].Information.AnalysisFileType == AnalysisFileType.QC)
            {
                string filePath = transitionDirPath + "\\" + analysisFileBeanCollection[i].Information.AnalysisFileName + "_" + analysisFileBeanCollection[i].Information.AnalysisFileID.ToString() + "_" + chromatogramKind.ToString();
                chromatogramInformationCollection = extractor.ReadChromatogramFile(filePath)[0];
                gravityCollection.Add(bMath.Gravity(chromatogramInformationCollection, 1, 3));
                qualityControlIds.Add(analysisFileBeanCollection[i].Information.AnalysisFileID);
            }
        }
        // With one quality control file it is the reference; with two, both lie equally far from
        // the midpoint used below, so the first one is taken.
        if (gravityCollection.Count == 1 || gravityCollection.Count == 2)
        {
            return qualityControlIds[0];
        }
        double maximumGravity = bMath.Max(gravityCollection.ToArray());
        double minimumGravity = bMath.Min(gravityCollection.ToArray());
        // Otherwise the file nearest the midpoint of the gravity range becomes the reference.
        // Gravities 2.0, 5.0, 3.2 and 4.1 give a midpoint of 3.5, whose nearest value is 3.2 at
        // position 2, so qualityControlIds[2] is returned.
        double middleGravity = (maximumGravity + minimumGravity) / 2;
        return qualityControlIds[bMath.GetNearestIndex(gravityCollection.ToArray(), middleGravity)];
    }

    /// <summary>
    /// Do the differential analysis
    /// </summary>
    /// <param name="projectFolderPath">current project folder path</param>
    /// <param name="baseAnalysisFileId">analysis file id of the base (reference) sample</param>
    /// <param name="transitionID">target transition id</param>
    /// <param name="analysisParametersBean">parameter for analysis</param>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    private void ExecuteDifferencialAnalysis(string projectFolderPath, int baseAnalysisFileId, int transitionID, AnalysisParametersBean analysisParametersBean, ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Aligns all files to one base file for a single transition and gives each file a peak
        // list derived from the base file's peaks.
        ChromatogramExtractor extractor = new ChromatogramExtractor();
        Alignment alignment = new Alignment();
        PeakDetection peakDetection = new PeakDetection();

        string processedTransitionDirPath = projectFolderPath + "\\" + ChromatogramKind.processed.ToString() + "\\" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionName + "_" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionId.ToString();
        string alignedTransitionDirPath = projectFolderPath + "\\" + ChromatogramKind.aligned.ToString() + "\\" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionName + "_" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].TransitionId.ToString();

        string baseProcessedFilePath = processedTransitionDirPath + "\\" + analysisFileBeanCollection[baseAnalysisFileId].Information.AnalysisFileName + "_" + baseAnalysisFileId.ToString() + "_" + ChromatogramKind.processed.ToString();
        string baseAlignedFilePath = alignedTransitionDirPath + "\\" + analysisFileBeanCollection[baseAnalysisFileId].Information.AnalysisFileName + "_" + baseAnalysisFileId.ToString() + "_" + ChromatogramKind.aligned.ToString();

        // The base file is the alignment target, so its aligned file is a copy of its processed
        // file; passing true overwrites a copy left by an earlier run.
        File.Copy(baseProcessedFilePath, baseAlignedFilePath, true);

        // Peaks are detected once, on the base chromatogram, with thresholds from the parameter
        // bean passed in rather than from each file's own parameter copy.
        List<double[]> chromatogramInformationCollection = extractor.ReadChromatogramFile(baseProcessedFilePath)[0];

        List<double[]> chromatogramAlignmentInformation;

        ObservableCollection<DetectedPeakInformationBean> detectedPeakInformationCollection = peakDetection.GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(analysisParametersBean.MinimumDatapoints, analysisParametersBean.MinimumAmplitude, analysisParametersBean.AmplitudeNoiseFactor, analysisParametersBean.SlopeNoiseFactor, analysisParametersBean.PeaktopNoiseFactor, chromatogramInformationCollection);

        int segmentSize;

        // The base file keeps its own detected peaks and records itself as reference, both in
        // AnalysisFileQuantitativeMethod and in its parameter bean's ReferenceFileID.
        analysisFileBeanCollection[baseAnalysisFileId].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection = this.ConvertDetectedPeakInformationIntoPeakAreaBean(detectedPeakInformationCollection);
        analysisFileBeanCollection[baseAnalysisFileId].AnalysisFileIncludedChromatogram[transitionID].AnalysisFileQuantitativeMethod = baseAnalysisFileId;
        analysisFileBeanCollection[baseAnalysisFileId].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet.ReferenceFileID = baseAnalysisFileId;
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            if (baseAnalysisFileId != analysisFileBeanCollection[i].Information.AnalysisFileID)
            {
                string targetProcessedFilePath = processedTransitionDirPath + "\\" + analysisFileBeanCollection[i].Information.AnalysisFileName + "_" + analysisFileBeanCollection[i].Information.AnalysisFileID.ToString() + "_" + ChromatogramKind.processed.ToString();
                string targetAlignedFilePath = alignedTransitionDirPath + "\\" + analysisFileBeanCollection[i].Information.AnalysisFileName + "_" + analysisFileBeanCollection[i].Information.AnalysisFileID.ToString() + "_" + ChromatogramKind.aligned.ToString();

                List<double[]> sampleChromatogram = extractor.ReadChromatogramFile(targetProcessedFilePath)[0];

                // segmentSize is points per unit of retention time on the base chromatogram times
                // SegmentParameter, cast down to an int. A base trace of 600 points spanning times
                // 0 to 10 has 60 points per unit, and SegmentParameter 0.5 gives 30.
                segmentSize = (int)(chromatogramInformationCollection.Count / (chromatogramInformationCollection[chromatogramInformationCollection.Count - 1][1] - chromatogramInformationCollection[0][1]) * analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet.SegmentParameter);

                // The sample is warped onto the base chromatogram with the slack and border limits
                // from the sample's own parameter bean, and the warped trace is written to the
                // aligned folder.
                chromatogramAlignmentInformation = alignment.CorrelationOptimizedWarping(analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet.MinSlackParameter, analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet.MaxSlackParameter, segmentSize, chromatogramInformationCollection, sampleChromatogram, analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet.BorderLimit);

                extractor.WriteChromatogramFile(new ObservableCollection<MrmTransitionBean> { analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].MrmTransitionBean }, targetAlignedFilePath, new List<List<double[]>> { chromatogramAlignmentInformation });

                // Sample peaks are derived from the base peak list on the warped trace;
                // AssignMolecularNames later copies names by position between these lists, so
                // their order has to follow the base list.
                ObservableCollection<DetectedPeakInformationBean> detectedPeakInformationCollectionSample = peakDetection.DataDependendPeakDetection(detectedPeakInformationCollection, chromatogramAlignmentInformation);
                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection = this.ConvertDetectedPeakInformationIntoPeakAreaBean(detectedPeakInformationCollectionSample);
                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisFileQuantitativeMethod = baseAnalysisFileId;
                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].AnalysisParameterElemnet.ReferenceFileID = baseAnalysisFileId;

                // Peak tops found on the warped axis are mapped back to the sample's own retention
                // times.
                this.CorrectPeakAreaBean(analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection, sampleChromatogram, chromatogramAlignmentInformation);
            }
        }
    }

    /// <summary>
    /// Creates the quantitative information of a transition
    /// </summary>
    /// <param name="analysisParametersBean">analysis parameter bean</param>
    /// <param name="mrmTransitionBean">MRM transition</param>
    /// <param name="analysisFileName">analysis file name</param>
    /// <param name="analysisFileId">analysis file id</param>
    /// <param name="transitionName">transition name</param>
    /// <param name="transitionId">transition id</param>
    /// <returns>quantitative information bean</returns>
    private DifferencialAnalysisQuantitativeInformationBean CreateQuantitativeInformation(AnalysisParametersBean analysisParametersBean, MrmTransitionBean mrmTransitionBean, string analysisFileName, int analysisFileId, string transitionName, int transitionId)
    {

        // Height is the starting quantitative mode; the correction and reset methods use
        // AreaAboveBaseline for any mode other than Height and AreaAboveZero.
        DifferencialAnalysisQuantitativeInformationBean quantitativeInformation = new DifferencialAnalysisQuantitativeInformationBean();
        quantitativeInformation.AnalysisFileChromatogramQuantitativeMode = ChromatogramQuantitativeMode.Height;
        quantitativeInformation.AnalysisFileName = analysisFileName;
        quantitativeInformation.AnalysisFileId = analysisFileId;
        quantitativeInformation.TransitionName = transitionName;
        quantitativeInformation.TransitionId = transitionId;
        quantitativeInformation.MrmTransitionBean = mrmTransitionBean;

        // Each transition gets its own copy of the parameters, so changing one transition's
        // settings does not touch the others; ReferenceFileID is not copied and is set later by
        // ExecuteDifferencialAnalysis.
        AnalysisParametersBean parameterCopy = new AnalysisParametersBean();
        parameterCopy.AmplitudeNoiseFactor = analysisParametersBean.AmplitudeNoiseFactor;
        parameterCopy.AmplitudeTolerance = analysisParametersBean.AmplitudeTolerance;
        parameterCopy.SlopeNoiseFactor = analysisParametersBean.SlopeNoiseFactor;
        parameterCopy.MinimumAmplitude = analysisParametersBean.MinimumAmplitude;
        parameterCopy.MinimumDatapoints = analysisParametersBean.MinimumDatapoints;
        parameterCopy.RtTolerance = analysisParametersBean.RtTolerance;
        parameterCopy.SmoothingLevel = analysisParametersBean.SmoothingLevel;
        parameterCopy.SmoothingMethod = analysisParametersBean.SmoothingMethod;
        parameterCopy.MinimumPosterior = analysisParametersBean.MinimumPosterior;
        parameterCopy.PeaktopNoiseFactor = analysisParametersBean.PeaktopNoiseFactor;
        parameterCopy.AdvancedMode = analysisParametersBean.AdvancedMode;
        parameterCopy.MinSlackParameter = analysisParametersBean.MinSlackParameter;
        parameterCopy.SegmentParameter = analysisParametersBean.SegmentParameter;
        parameterCopy.MaxSlackParameter = analysisParametersBean.MaxSlackParameter;
        parameterCopy.ColumnType = analysisParametersBean.ColumnType;
        parameterCopy.BorderLimit = analysisParametersBean.BorderLimit;

        quantitativeInformation.AnalysisParameterElemnet = parameterCopy;
        // Starts with an empty peak list instead of null, so later null-or-empty checks take the
        // empty branch.
        quantitativeInformation.PeakAreaBeanCollection = new ObservableCollection<PeakAreaBean>();

        return quantitativeInformation;
    }

    /// <summary>
    /// Convert observable collection of detected peak information bean into observable collection of peak area bean
    /// </summary>
    /// <param name="detectedPeakInformationCollection">observable collection of detected peak information bean</param>
    /// <returns>observable collection of peak area bean</returns>
    private ObservableCollection<PeakAreaBean> ConvertDetectedPeakInformationIntoPeakAreaBean(ObservableCollection<DetectedPeakInformationBean> detectedPeakInformationCollection)
    {
        // A null input yields an empty collection, never null, so callers can store the result
        // directly in PeakAreaBeanCollection.
        ObservableCollection<PeakAreaBean> peakAreaBeanCollection = new ObservableCollection<PeakAreaBean>();
        if (detectedPeakInformationCollection == null)
        {
            return peakAreaBeanCollection;
        }
        for (int i = 0; i < detectedPeakInformationCollection.Count; i++)
        {
            peakAreaBeanCollection.Add(this.ConvertDetectedPeakInformationIntoPeakAreaBean(detectedPeakInformationCollection[i]));
        }
        return peakAreaBeanCollection;
    }

    /// <summary>
    /// Convert DetectedPeakInformationBean into PeakAreaBean
    /// </summary>
    /// <param name="detectedPeakInformation">detected peak information bean</param>
    /// <returns>peak area bean</returns>
    private PeakAreaBean ConvertDetectedPeakInformationIntoPeakAreaBean(DetectedPeakInformationBean detectedPeakInformation)
    {
        // Null maps to null.
        if (detectedPeakInformation == null)
        {
            return null;
        }

        PeakAreaBean peakAreaBean = new PeakAreaBean();


        // Copies the detection results field by field, including scan numbers that
        // CorrectPeakAreaBean uses as row indexes.
        peakAreaBean.AmplitudeOrderValue = detectedPeakInformation.AmplitudeOrderValue;
        peakAreaBean.AmplitudeScoreValue = detectedPeakInformation.AmplitudeScoreValue;
        peakAreaBean.AreaAboveBaseline = detectedPeakInformation.AreaAboveBaseline;
        peakAreaBean.AreaAboveZero = detectedPeakInformation.AreaAboveZero;
        peakAreaBean.BasePeakValue = detectedPeakInformation.BasePeakValue;
        peakAreaBean.GaussianSimilarityValue = detectedPeakInformation.GaussianSimilarityValue;
        peakAreaBean.IdealSlopeValue = detectedPeakInformation.IdealSlopeValue;
        peakAreaBean.IntensityAtLeftPeakEdge = detectedPeakInformation.IntensityAtLeftPeakEdge;
        peakAreaBean.IntensityAtPeakTop = detectedPeakInformation.IntensityAtPeakTop;
        peakAreaBean.IntensityAtRightPeakEdge = detectedPeakInformation.IntensityAtRightPeakEdge;
        peakAreaBean.PeakID = detectedPeakInformation.PeakID;
        peakAreaBean.PeakPureValue = detectedPeakInformation.PeakPureValue;
        peakAreaBean.RtAtLeftPeakEdge = detectedPeakInformation.RtAtLeftPeakEdge;
        peakAreaBean.RtAtPeakTop = detectedPeakInformation.RtAtPeakTop;
        peakAreaBean.RtAtRightPeakEdge = detectedPeakInformation.RtAtRightPeakEdge;
        peakAreaBean.SymmetryValue = detectedPeakInformation.SymmetryValue;
        peakAreaBean.ShapenessValue = detectedPeakInformation.ShapnessValue;
        peakAreaBean.ScanNumberAtLeftPeakEdge = detectedPeakInformation.ScanNumAtLeftPeakEdge;
        peakAreaBean.ScanNumberAtPeakTop = detectedPeakInformation.ScanNumAtPeakTop;
        peakAreaBean.ScanNumberAtRightPeakEdge = detectedPeakInformation.ScanNumAtRightPeakEdge;
        // Values that later stages compute start at -1 as not yet set. IsotopeWeightNumber 0 marks
        // a non-isotope peak: AssignIsotopeNames treats such peaks as possible parents and
        // CalculateCorrectedIntensities gives them their plain quantity.
        peakAreaBean.NormalizedAreaAboveBaseline = -1;
        peakAreaBean.NormalizedAreaAboveZero = -1;
        peakAreaBean.NormalizedIntensity = -1;
        // AlignedRetentionTime keeps the peak top on the axis where the peak was found, the warped
        // axis for samples, before CorrectPeakAreaBean replaces RtAtPeakTop with the sample's own
        // time.
        peakAreaBean.AlignedRetentionTime = detectedPeakInformation.RtAtPeakTop;
        peakAreaBean.RtSimilarityValue = -1;
        peakAreaBean.AmplitudeRatioSimilatiryValue = -1;
        peakAreaBean.PeakShapeSimilarityValue = -1;
        peakAreaBean.PeakTopDifferencialValue = -1;
        peakAreaBean.TotalScore = -1;
        peakAreaBean.IsotopeWeightNumber = 0;
        peakAreaBean.IsotopeCorrectedValue = -1;
        peakAreaBean.IsotopeParentPeakId = -1;
        peakAreaBean.IsotopeParentTransitionId = -1;
        peakAreaBean.IsotopicPeakPercentage = -1;
        peakAreaBean.AnnotatedName = String.Empty;
        peakAreaBean.InternalStandardChecker = false;
        peakAreaBean.IsotopicName = String.Empty;
        return peakAreaBean;
    }

    /// <summary>
    /// Corrects PeakAreaBean
    /// </summary>
    /// <param name="peakAreaBeanCollection">observable collection of peak area bean</param>
    /// <param name="sampleChromatogram">chromatogram of the sample</param>
    /// <param name="chromatogramAlignmentInformation">alignment information</param>
    private void CorrectPeakAreaBean(ObservableCollection<PeakAreaBean> peakAreaBeanCollection, List<double[]> sampleChromatogram, List<double[]> chromatogramAlignmentInformation)
    {
        // Null or empty lists need no correction.
        if (peakAreaBeanCollection == null || peakAreaBeanCollection.Count == 0)
        {
            return;
        }
        for (int i = 0; i < peakAreaBeanCollection.Count; i++)
        {
            this.CorrectPeakAreaBean(peakAreaBeanCollection[i], sampleChromatogram, chromatogramAlignmentInformation);
        }
    }

    /// <summary>
    /// Corrects PeakAreaBean
    /// </summary>
    /// <param name="peakAreaBean">peak area bean</param>
    /// <param name="sampleChromatogram">chromatogram of the sample</param>
    /// <param name="chromatogramAlignmentInformation">alignment information</param>
    private void CorrectPeakAreaBean(PeakAreaBean peakAreaBean, List<double[]> sampleChromatogram, List<double[]> chromatogramAlignmentInformation)
    {
        // A peak top at aligned scan 120 whose alignment row holds 117 in column 2 gets
        // RtAtPeakTop = sampleChromatogram[117][1]; the code treats column 2 as the matching scan
        // of the unwarped sample, and the scan number must lie within the alignment rows.
        int alignedScanNumber = peakAreaBean.ScanNumberAtPeakTop;
        int sampleScanNumber = (int)chromatogramAlignmentInformation[alignedScanNumber][2];
        peakAreaBean.RtAtPeakTop = (float)sampleChromatogram[sampleScanNumber][1];
    }

    /// <summary>
    /// Resets detected peak information bean
    /// </summary>
    /// <param name="analysisFileBeanCollection">oberservable collection of analysis file bean</param>
    private void ResetDetectedPeakInformationBean(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Clears names and isotope links on every peak of every file, leaving intensities,
        // corrected values and normalized values untouched.
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            for (int j = 0; j < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Count; j++)
            {
                if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection != null && analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count != 0)
                {
                    for (int z = 0; z < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count; z++)
                    {
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AnnotatedName = String.Empty;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeParentPeakId = -1;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeParentTransitionId = -1;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeWeightNumber = 0;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopicName = String.Empty;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopicPeakPercentage = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets detected peak information bean
    /// </summary>
    /// <param name="analysisFileBeanCollection">oberservable collection of analysis file bean</param>
    /// <param name="transitionID">transition ID</param>
    private void ResetDetectedPeakInformationBean(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection, int transitionID)
    {
        // Same clearing, limited to one transition index in each file.
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection != null && analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection.Count != 0)
            {
                for (int j = 0; j < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection.Count; j++)
                {
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].AnnotatedName = String.Empty;
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].IsotopeParentPeakId = -1;
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].IsotopeParentTransitionId = -1;
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].IsotopeWeightNumber = 0;
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].IsotopicPeakPercentage = -1;
                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].IsotopicName = String.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Resets isotope information of detected peak information bean
    /// </summary>
    /// <param name="analysisFileBeanCollection">oberservable collection of analysis file bean</param>
    private void ResetIsotopeInformation(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Clears isotope links but keeps AnnotatedName, since AssignIsotopeNames embeds the
        // parent's name into each isotope name and the formula lookup needs it.
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            for (int j = 0; j < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Count; j++)
            {
                if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection != null && analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count != 0)
                {
                    for (int z = 0; z < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count; z++)
                    {
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeParentPeakId = -1;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeParentTransitionId = -1;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeWeightNumber = 0;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopicName = String.Empty;
                        analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopicPeakPercentage = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns molecular names of all transitions
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    /// <param name="libraryPropertyBean">library property bean</param>
    /// <param name="analysisParametersBean">analysis parameter bean</param>
    private void AssignMolecularNames(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection, LibraryPropertyBean libraryPropertyBean, AnalysisParametersBean analysisParametersBean)
    {
        // For each transition, names are looked up only for the base file's peaks and then copied
        // to the other files by peak position.
        for (int i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            // The base file comes from the first file's bean, which ExecuteDifferencialAnalysis
            // set to the same reference ID for every file of this transition.
            int baseAnalysisFileID = analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].AnalysisFileQuantitativeMethod;
            float currentPrecursorMz = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].MrmTransitionBean.PrecursorMz;
            float currentProductMz = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].MrmTransitionBean.ProductMz;

            if (analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection != null && analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count != 0)
            {
                for (int j = 0; j < analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count; j++)
                {
                    float currentRtAtPeakTop = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].RtAtPeakTop;
                    // Library lookup by rounded precursor and product m/z and by peak top time
                    // within RtTolerance; the result is "Unmatched" when nothing fits.
                    analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].AnnotatedName = this.GetMolecularName(currentPrecursorMz, currentProductMz, currentRtAtPeakTop, libraryPropertyBean, (float)analysisParametersBean.RtTolerance);
                }
                // Other files take the base file's name at the same index, which relies on each
                // file's peak list lining up with the base list index by index.
                for (int j = 0; j < analysisFileBeanCollection.Count; j++)
                {
                    if (analysisFileBeanCollection[j].Information.AnalysisFileID != baseAnalysisFileID)
                    {
                        for (int z = 0; z < analysisFileBeanCollection[j].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count; z++)
                        {
                            analysisFileBeanCollection[j].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[z].AnnotatedName = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[z].AnnotatedName;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns molecular names of a transition
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    /// <param name="libraryPropertyBean">library property bean</param>
    /// <param name="analysisParametersBean">analysis parameter bean</param>
    /// <param name="transitionID">transition ID</param>
    private void AssignMolecularNames(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection, LibraryPropertyBean libraryPropertyBean, AnalysisParametersBean analysisParametersBean, int transitionID)
    {
        // Single-transition form of the method above; it returns early when the base file has no
        // peaks for this transition, leaving all names as they are.
        int baseAnalysisFileID = analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[transitionID].AnalysisFileQuantitativeMethod;
        float currentPrecursorMz = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].MrmTransitionBean.PrecursorMz;
        float currentProductMz = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].MrmTransitionBean.ProductMz;

        if (analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection == null || analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection.Count == 0)
        {
            return;
        }
        for (int j = 0; j < analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection.Count; j++)
        {
            float currentRtAtPeakTop = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].RtAtPeakTop;
            analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[j].AnnotatedName = this.GetMolecularName(currentPrecursorMz, currentProductMz, currentRtAtPeakTop, libraryPropertyBean, (float)analysisParametersBean.RtTolerance);
        }
        for (int j = 0; j < analysisFileBeanCollection.Count; j++)
        {
            if (analysisFileBeanCollection[j].Information.AnalysisFileID != baseAnalysisFileID)
            {
                for (int z = 0; z < analysisFileBeanCollection[j].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection.Count; z++)
                {
                    analysisFileBeanCollection[j].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[z].AnnotatedName = analysisFileBeanCollection[baseAnalysisFileID].AnalysisFileIncludedChromatogram[transitionID].PeakAreaBeanCollection[z].AnnotatedName;
                }
            }
        }
    }

    /// <summary>
    /// Assigns isotope names
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    private void AssignIsotopeNames(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Links peaks that look like heavier isotopes of a peak on another transition of the same
        // file. Transitions are sorted by precursor and then product m/z, so every candidate
        // follows its parent and the inner scan can stop once the precursor gap passes 6.
        List<DifferencialAnalysisQuantitativeInformationBean> sortedTransitions;
        ObservableCollection<PeakAreaBean> targetPeakAreaBeanCollection;
        float targetPrecursorMz;
        float targetProductMz;
        int carbonNumber;
        CompoundPropertyBean isotopeProperty;
        float targetRtAtPeakTop;
        int targetIntensityAtPeakTop;
        IsotopeCompositionCalculater icc = new IsotopeCompositionCalculater();
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            // Sorting a copy leaves the file's own list, which is indexed by transition ID, in its
            // original order.
            sortedTransitions = new List<DifferencialAnalysisQuantitativeInformationBean>(analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram);
            sortedTransitions = sortedTransitions.OrderBy(v => v.MrmTransitionBean.PrecursorMz).ThenBy(v => v.MrmTransitionBean.ProductMz).ToList();
            for (int j = 0; j < sortedTransitions.Count; j++)
            {
                // The parent is recorded by TransitionId, which CalculateCorrectedIntensities uses
                // as an index into the unsorted list.
                int parentTransitionId = sortedTransitions[j].TransitionId;
                if (sortedTransitions[j].PeakAreaBeanCollection == null || sortedTransitions[j].PeakAreaBeanCollection.Count == 0)
                {
                    continue;
                }
                // The last transition in sorted order has no later transition that could hold its
                // isotopes.
                if (j == sortedTransitions.Count - 1)
                {
                    break;
                }
                targetPeakAreaBeanCollection = sortedTransitions[j].PeakAreaBeanCollection;
                targetPrecursorMz = sortedTransitions[j].MrmTransitionBean.PrecursorMz;
                targetProductMz = sortedTransitions[j].MrmTransitionBean.ProductMz;
                // A nominal carbon count is estimated from the precursor m/z and held at 6 or
                // more, giving a saturated formula CnH(2n+2). Precursor 300.2 gives 298.2/14 =
                // 21.3, so 21 and "(M)C21H44"; precursor 60 gives 4, raised to 6, so "(M)C6H14".
                carbonNumber = (int)((targetPrecursorMz - 2) / 14d);
                if (carbonNumber < 6)
                {
                    carbonNumber = 6;
                }
                string nominalFormula = "(M)C" + carbonNumber.ToString() + "H" + (carbonNumber * 2 + 2).ToString();
                // The isotope profile of that formula supplies the relative abundance at each mass
                // offset used below.
                isotopeProperty = icc.GetNominalIsotopeProperty(nominalFormula, 7, AppHost.ApplicationState.MainWindow.MolecularProperty);
                for (int k = 0; k < targetPeakAreaBeanCollection.Count; k++)
                {
                    // Peaks already marked as isotopes of an earlier transition are not used as
                    // parents, so an isotope of an isotope is never linked.
                    if (targetPeakAreaBeanCollection[k].IsotopeWeightNumber <= 0)
                    {
                        targetRtAtPeakTop = targetPeakAreaBeanCollection[k].RtAtPeakTop;
                        targetIntensityAtPeakTop = targetPeakAreaBeanCollection[k].IntensityAtPeakTop;
                        for (int z = j + 1; z < sortedTransitions.Count; z++)
                        {
                            // Sorted order lets the scan stop at the first transition more than 6
                            // above the parent's precursor.
                            if (sortedTransitions[z].MrmTransitionBean.PrecursorMz > targetPrecursorMz + 6)
                            {
                                break;
                            }
                            // Only transitions with exactly the same product m/z, compared as
                            // floats, and with at least one peak are candidates.
                            if (sortedTransitions[z].MrmTransitionBean.ProductMz == targetProductMz && sortedTransitions[z].PeakAreaBeanCollection != null && sortedTransitions[z].PeakAreaBeanCollection.Count != 0)
                            {
                                for (int s = 0; s < sortedTransitions[z].PeakAreaBeanCollection.Count; s++)
                                {
                                    // A candidate must be no more intense than the parent and not
                                    // more than 0.015 earlier than its peak top. The first peak
                                    // passing both tests but lying more than 0.015 later ends the
                                    // scan of this transition, which relies on peaks being ordered
                                    // by retention time.
                                    if (sortedTransitions[z].PeakAreaBeanCollection[s].IntensityAtPeakTop <= targetIntensityAtPeakTop && !(sortedTransitions[z].PeakAreaBeanCollection[s].RtAtPeakTop < targetRtAtPeakTop - 0.015))
                                    {
                                        if (sortedTransitions[z].PeakAreaBeanCollection[s].RtAtPeakTop > targetRtAtPeakTop + 0.015)
                                        {
                                            break;
                                        }
                                        // The mass offset is the truncated precursor difference:
                                        // parent 300.2 and candidate 302.2 give 2, so the peak
                                        // becomes M+2 of parent peak k on transition
                                        // parentTransitionId.
                                        sortedTransitions[z].PeakAreaBeanCollection[s].IsotopeWeightNumber = (int)Math.Abs(targetPrecursorMz - sortedTransitions[z].MrmTransitionBean.PrecursorMz);
                                        sortedTransitions[z].PeakAreaBeanCollection[s].IsotopeParentTransitionId = parentTransitionId;
                                        sortedTransitions[z].PeakAreaBeanCollection[s].IsotopeParentPeakId = k;
                                        // The percentage compares the parent's expected isotope
                                        // contribution with the observed peak: parent 10000,
                                        // relative abundance 2.5 and candidate 500 give
                                        // (int)(10000*2.5/500) = 50. The profile must have an
                                        // entry at the offset.
                                        sortedTransitions[z].PeakAreaBeanCollection[s].IsotopicPeakPercentage = (int)(targetIntensityAtPeakTop * isotopeProperty.IsotopeProfile[sortedTransitions[z].PeakAreaBeanCollection[s].IsotopeWeightNumber].RelativeAbundance / sortedTransitions[z].PeakAreaBeanCollection[s].IntensityAtPeakTop);
                                        PeakAreaBean peakAreaBean = sortedTransitions[z].PeakAreaBeanCollection[s];
                                        // The name joins offset, integer precursor and product,
                                        // parent peak top time to two decimals and the parent's
                                        // name, for example "M+2_300_72_5.43_Glucose".
                                        peakAreaBean.IsotopicName = "M+" + sortedTransitions[z].PeakAreaBeanCollection[s].IsotopeWeightNumber.ToString() + "_" + ((int)targetPrecursorMz).ToString() + "_" + ((int)targetProductMz).ToString() + "_" + Math.Round(targetRtAtPeakTop, 2).ToString() + "_" + targetPeakAreaBeanCollection[k].AnnotatedName;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets molecular name
    /// </summary>
    /// <param name="mzPrecursorQuery">precursor m/z query</param>
    /// <param name="mzProductQuery">product m/z query</param>
    /// <param name="timeQuery">time query</param>
    /// <param name="libraryPropertyBean">library property bean</param>
    /// <param name="timeTolerance">time tolerance</param>
    private string GetMolecularName(float mzPrecursorQuery, float mzProductQuery, float timeQuery, LibraryPropertyBean libraryPropertyBean, float timeTolerance)
    {
        // Returns the first library entry whose first transition matches the query at whole-number
        // m/z and whose retention time lies within timeTolerance of the peak top. Query 180.4/72.6
        // at 5.1 against entry 180.0/73.0 at 5.0 with tolerance 0.2 matches, since 180 = 180, 73 =
        // 73 and 4.8 <= 5.1 <= 5.2. Math.Round rounds halves to even, so 180.5 becomes 180.
        string compoundName = "Unmatched";
        // An empty library yields "Unmatched" for every peak.
        if (libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Count == 0)
        {
            return compoundName;
        }
        for (int i = 0; i < libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Count; i++)
        {
            // Only the first transition of each library entry is compared, and entries are tried
            // in list order, so the earliest match wins.
            if (Math.Round(libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[i].MrmTransitionCollection[0].PrecursorMz, 0) == Math.Round(mzPrecursorQuery, 0))
            {
                if (Math.Round(libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[i].MrmTransitionCollection[0].ProductMz, 0) == Math.Round(mzProductQuery, 0))
                {
                    if (libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[i].RetentionTime - timeTolerance <= timeQuery)
                    {
                        if (timeQuery <= libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[i].RetentionTime + timeTolerance)
                        {
                            return libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[i].MetaboliteName;
                        }
                    }
                }
            }
        }
        return compoundName;
    }



    /// <summary>
    /// Executes smoothing for chromatogram
    /// </summary>
    /// <param name="vectors">chromatogram vectors</param>
    /// <param name="smoothingMethod">method of the smothing</param>
    /// <param name="smoothingLevel">level of the smothing</param>
    /// <returns>smoothed chromatogram</returns>
    private List<double[]> SmootherForChromatogram(List<double[]> vectors, SmoothingMethod smoothingMethod, int smoothingLevel)
    {
        // Dispatches to the chosen smoothing routine with the same level; an unrecognised method
        // falls back to the linear weighted moving average.
        List<double[]> smoothedVectors;
        Smoothing smoother = new Smoothing();
        switch (smoothingMethod)
        {
            case SmoothingMethod.SimpleMovingAverage:
                smoothedVectors = smoother.SimpleMovingAverage(vectors, smoothingLevel);
                break;
            case SmoothingMethod.LinearWeightedMovingAverage:
                smoothedVectors = smoother.LinearWeightedMovingAverage(vectors, smoothingLevel);
                break;
            case SmoothingMethod.SavitzkyGolayFilter:
                smoothedVectors = smoother.SavitzkyGolayFilter(vectors, smoothingLevel);
                break;
            case SmoothingMethod.BinomialFilter:
                smoothedVectors = smoother.BinomialFilter(vectors, smoothingLevel);
                break;
            case SmoothingMethod.LowessFilter:
                smoothedVectors = smoother.LowessFilter(vectors, smoothingLevel);
                break;
            case SmoothingMethod.LoessFilter:
                smoothedVectors = smoother.LoessFilter(vectors, smoothingLevel);
                break;
            default:
                smoothedVectors = smoother.LinearWeightedMovingAverage(vectors, smoothingLevel);
                break;
        }

        return smoothedVectors;
    }

    /// <summary>
    /// Creates RDAM resources
    /// </summary>
    /// <param name="rawDirPath">directory of the raw chromatograms</param>
    /// <param name="processedDirPath">directory of the processed chromatograms</param>
    /// <param name="alignedDirPath">directory of the aligned chromatograms</param>
    /// <param name="rdamPropertyBeanIn">RDAM property bean</param>
    private void CreateRdamResources(string rawDirPath, string processedDirPath, string alignedDirPath, RdamPropertyBean rdamPropertyBeanIn)
    {
        // Directory.CreateDirectory does nothing for folders that already exist, so extraction can
        // run again over a project; subfolder names must match the ones bw_DoWorkForRdam builds.
        Directory.CreateDirectory(rawDirPath);
        Directory.CreateDirectory(processedDirPath);
        Directory.CreateDirectory(alignedDirPath);
        // Subfolders are named precursor_product_index, one per function element, in the same
        // order the worker uses for transition IDs.
        for (int i = 0; i < rdamPropertyBeanIn.RdamFunctionElementCollection.Count; i++)
        {
            Directory.CreateDirectory(rawDirPath + "\\" + rdamPropertyBeanIn.RdamFunctionElementCollection[i].PrecursorMz.ToString() + "_" + rdamPropertyBeanIn.RdamFunctionElementCollection[i].ProductMz.ToString() + "_" + i.ToString());
            Directory.CreateDirectory(processedDirPath + "\\" + rdamPropertyBeanIn.RdamFunctionElementCollection[i].PrecursorMz.ToString() + "_" + rdamPropertyBeanIn.RdamFunctionElementCollection[i].ProductMz.ToString() + "_" + i.ToString());
            Directory.CreateDirectory(alignedDirPath + "\\" + rdamPropertyBeanIn.RdamFunctionElementCollection[i].PrecursorMz.ToString() + "_" + rdamPropertyBeanIn.RdamFunctionElementCollection[i].ProductMz.ToString() + "_" + i.ToString());

        }
    }

    /// <summary>
    /// Create mzML resources
    /// </summary>
    /// <param name="rawDirPath">directory of the raw chromatograms</param>
    /// <param name="processedDirPath">directory of the processed chromatograms</param>
    /// <param name="alignedDirPath">directory of the aligned chromatograms</param>
    /// <param name="mzmlPropertyBeanIn">mzML property bean</param>
    private void CreateMzMLResources(string rawDirPath, string processedDirPath, string alignedDirPath, MzmlPropertyBean mzmlPropertyBeanIn)
    {
        // mzML counterpart of CreateRdamResources, naming subfolders from
        // MzMLPropertyBeanCollection in the order bw_DoWorkForMzML uses.
        Directory.CreateDirectory(rawDirPath);
        Directory.CreateDirectory(processedDirPath);
        Directory.CreateDirectory(alignedDirPath);

        for (int i = 0; i < mzmlPropertyBeanIn.MzMLPropertyBeanCollection.Count; i++)
        {
            Directory.CreateDirectory(rawDirPath + "\\" + mzmlPropertyBeanIn.MzMLPropertyBeanCollection[i].PrecursorMz.ToString() + "_" + mzmlPropertyBeanIn.MzMLPropertyBeanCollection[i].ProductMz.ToString() + "_" + i.ToString());
            Directory.CreateDirectory(processedDirPath + "\\" + mzmlPropertyBeanIn.MzMLPropertyBeanCollection[i].PrecursorMz.ToString() + "_" + mzmlPropertyBeanIn.MzMLPropertyBeanCollection[i].ProductMz.ToString() + "_" + i.ToString());
            Directory.CreateDirectory(alignedDirPath + "\\" + mzmlPropertyBeanIn.MzMLPropertyBeanCollection[i].PrecursorMz.ToString() + "_" + mzmlPropertyBeanIn.MzMLPropertyBeanCollection[i].ProductMz.ToString() + "_" + i.ToString());

        }
    }

    /// <summary>
    /// Gets whether each analysis file has the given type
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    /// <param name="analysisFileType">analysis file type</param>
    /// <returns>true for each index whose file has the type</returns>
    public Dictionary<int, bool> GetFileTypeFlags(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection, AnalysisFileType analysisFileType)
    {
        // Keys are collection positions, not file IDs: for a collection whose first and third of
        // three files are QC, asking for QC gives {0: true, 1: false, 2: true}.
        Dictionary<int, bool> fileTypeFlags = new Dictionary<int, bool>();
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            if (analysisFileBeanCollection[i].Information.AnalysisFileType == analysisFileType)
            {
                fileTypeFlags[i] = true;
            }
            else
            {
                fileTypeFlags[i] = false;
            }
        }
        return fileTypeFlags;
    }

    /// <summary>
    /// Determines whether internal standard exists or not
    /// </summary>
    /// <param name="internalStandardEntries">observable collection of internal standard entry</param>
    /// <returns>true if internal standard exists</returns>
    public bool InternalStandardExists(ObservableCollection<InternalStandardEntry> internalStandardEntries)
    {
        // An entry with a negative peak ID has no internal standard peak selected; the first such
        // entry shows a warning and returns false, while an empty list returns true.
        for (int i = 0; i < internalStandardEntries.Count; i++)
        {
            if (internalStandardEntries[i].InternalStandardPeakAreaBeanId < 0)
            {
                System.Windows.MessageBox.Show("Please select peaks to normalize.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Calculates isotope corrected intensities
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    /// <param name="libraryPropertyBean">library property bean</param>
    public void CalculateCorrectedIntensities(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection, LibraryPropertyBean libraryPropertyBean)
    {
        // Rebuilds isotope links and then sets IsotopeCorrectedValue for every peak: the plain
        // quantity for non-isotopes and, for isotopes, the plain quantity minus the parent's
        // expected contribution at that mass offset.
        int parentTransitionId;
        int parentPeakId;
        string molecularFormula;
        CompoundPropertyBean isotopeProperty;
        int carbonNumber;
        float parentPrecursorMz;
        IsotopeCompositionCalculater icc = new IsotopeCompositionCalculater();
        int weightNumber;
        int parentValue;
        int targetValue;
        // Isotope links are cleared and assigned again from the current peaks so corrections never
        // use stale links; names stay, because the formula lookup below needs the parent's
        // AnnotatedName.
        this.ResetIsotopeInformation(analysisFileBeanCollection);
        this.AssignIsotopeNames(analysisFileBeanCollection);
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            for (int j = 0; j < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Count; j++)
            {
                if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection != null && analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count != 0)
                {
                    for (int z = 0; z < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count; z++)
                    {
                        weightNumber = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeWeightNumber;
                        // The quantity used follows the transition's quantitative mode: Height
                        // uses peak top intensity, AreaAboveZero the area above zero, and any
                        // other mode the area above baseline.
                        if (weightNumber == 0)//not isotop
                        {
                            if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.Height)
                            {
                                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IntensityAtPeakTop;
                            }
                            else if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.AreaAboveZero)
                            {
                                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveZero;
                            }
                            else
                            {
                                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveBaseline;
                            }
                        }
                        else
                        {
                            // Parent coordinates were stored by AssignIsotopeNames: the transition
                            // ID indexes this file's unsorted list and the peak ID indexes that
                            // transition's peak list.
                            parentTransitionId = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeParentTransitionId;
                            parentPeakId = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeParentPeakId;
                            parentPrecursorMz = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[parentTransitionId].MrmTransitionBean.PrecursorMz;
                            // The formula is looked up in the library by the parent's annotated
                            // name.
                            molecularFormula = this.GetMolecularFormulaFromAnnotatedName(analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[parentTransitionId].PeakAreaBeanCollection[parentPeakId].AnnotatedName, libraryPropertyBean.MolecularFormulaInformationBeanCollection);
                            // With no library formula and ImaOption set, the isotope is left
                            // uncorrected and takes its plain quantity.
                            if (molecularFormula == String.Empty && libraryPropertyBean.ImaOption)
                            {
                                if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.Height)
                                {
                                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IntensityAtPeakTop;
                                }
                                else if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.AreaAboveZero)
                                {
                                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveZero;
                                }
                                else
                                {
                                    analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveBaseline;
                                }
                            }
                            else
                            {
                                // With no library formula and ImaOption off, the same nominal
                                // CnH(2n+2) estimate as in AssignIsotopeNames is used.
                                if (molecularFormula == string.Empty)
                                {
                                    carbonNumber = (int)((parentPrecursorMz - 2) / 14d);
                                    if (carbonNumber < 6)
                                    {
                                        carbonNumber = 6;
                                    }
                                    molecularFormula = "(M)C" + carbonNumber.ToString() + "H" + (carbonNumber * 2 + 2).ToString();
                                }

                                if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.Height)
                                {
                                    parentValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[parentTransitionId].PeakAreaBeanCollection[parentPeakId].IntensityAtPeakTop;
                                    targetValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IntensityAtPeakTop;
                                }
                                else if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.AreaAboveZero)
                                {
                                    parentValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[parentTransitionId].PeakAreaBeanCollection[parentPeakId].AreaAboveZero;
                                    targetValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveZero;
                                }
                                else
                                {
                                    parentValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[parentTransitionId].PeakAreaBeanCollection[parentPeakId].AreaAboveBaseline;
                                    targetValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveBaseline;
                                }

                                isotopeProperty = icc.GetNominalIsotopeProperty(molecularFormula, 7, AppHost.ApplicationState.MainWindow.MolecularProperty);
                                // The correction subtracts the parent's quantity times the
                                // relative abundance, read as a percentage, and truncates: target
                                // 1200, parent 10000 and abundance 5.0 give 1200 - 10000*5.0*0.01
                                // = 700. Results below zero are set to 0.
                                int correctedValue = (int)(targetValue - parentValue * isotopeProperty.IsotopeProfile[weightNumber].RelativeAbundance * 0.01);
                                if (correctedValue < 0)
                                {
                                    correctedValue = 0;
                                }
                                analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = correctedValue;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets molecular formula from annotated name
    /// </summary>
    /// <param name="annotatedNameIn">annotated name</param>
    /// <param name="molecularFormulaInformationBeanCollection">molecular formula information bean collection</param>
    /// <returns>found molecular formula</returns>
    private string GetMolecularFormulaFromAnnotatedName(string annotatedNameIn, List<MolecularFormulaInformationBean> molecularFormulaInformationBeanCollection)
    {
        // The first entry whose MetaboliteName equals the annotated name exactly supplies the
        // formula; the empty string signals no match, which the caller tests for.
        for (int i = 0; i < molecularFormulaInformationBeanCollection.Count; i++)
        {
            if (annotatedNameIn == molecularFormulaInformationBeanCollection[i].MetaboliteName)
            {
                return molecularFormulaInformationBeanCollection[i].MolecularFormula;
            }
        }
        return String.Empty;
    }

    /// <summary>
    /// Resets corrected intensities to the raw quantitative values
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    public void ResetCorrectedIntensities(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Restores IsotopeCorrectedValue to the plain quantity of the current mode for every peak,
        // undoing isotope correction without touching the isotope links.
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            for (int j = 0; j < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Count; j++)
            {
                if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection != null && analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count != 0)
                {
                    for (int z = 0; z < analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection.Count; z++)
                    {
                        if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.Height)
                        {

                            analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IntensityAtPeakTop;
                        }
                        else if (analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].AnalysisFileChromatogramQuantitativeMode == ChromatogramQuantitativeMode.AreaAboveZero)
                        {
                            analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveZero;
                        }
                        else
                        {
                            analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].IsotopeCorrectedValue = analysisFileBeanCollection[i].AnalysisFileIncludedChromatogram[j].PeakAreaBeanCollection[z].AreaAboveBaseline;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Normalizes intensities by the internal standards
    /// </summary>
    /// <param name="internalStandardEntries">observable collection of internal standard entry</param>
    /// <param name="sortedAnalysisFileBeanCollection">sorted analysis file collection</param>
    public void ApplyInternalStandardNormalization(ObservableCollection<InternalStandardEntry> internalStandardEntries, ObservableCollection<AnalysisFileBean> sortedAnalysisFileBeanCollection)
    {
        // Entries are consumed one per peak in the first file's transition and peak order, so the
        // list must hold an entry for every peak of the first file. At each peak, every file's
        // corrected value is divided by that file's corrected value at the chosen standard: 800
        // over 400 gives 2.
        int internalStandardIndex = 0;
        int internalStandardPeakIndex;
        int internalStandardTransitionIndex;
        for (int i = 0; i < sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            if (sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection != null && sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count != 0)
            {
                for (int j = 0; j < sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count; j++)
                {
                    internalStandardPeakIndex = internalStandardEntries[internalStandardIndex].InternalStandardPeakAreaBeanId;
                    internalStandardTransitionIndex = internalStandardEntries[internalStandardIndex].InternalStandardQuantitativeBeanId;
                    for (int z = 0; z < sortedAnalysisFileBeanCollection.Count; z++)
                    {
                        // The peak that is itself the chosen standard is flagged, and
                        // RunPrincipalComponentAnalysis leaves flagged peaks out of its table.
                        if (i == internalStandardTransitionIndex && j == internalStandardPeakIndex)
                        {
                            sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].InternalStandardChecker = true;
                        }
                        else
                        {
                            sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].InternalStandardChecker = false;
                        }
                        // Each file divides by its own standard peak, at the transition and peak
                        // index recorded in the entry.
                        sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].NormalizedIntensity = sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].IsotopeCorrectedValue / sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[internalStandardTransitionIndex].PeakAreaBeanCollection[internalStandardPeakIndex].IsotopeCorrectedValue;
                    }
                    internalStandardIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Copies corrected intensities into normalized intensities
    /// </summary>
    /// <param name="sortedAnalysisFileBeanCollection">observable collection of analysis file</param>
    public void CopyCorrectedToNormalized(ObservableCollection<AnalysisFileBean> sortedAnalysisFileBeanCollection)
    {
        // Fills NormalizedIntensity straight from IsotopeCorrectedValue for every file at each
        // peak position of the first file, without dividing by an internal standard.
        for (int i = 0; i < sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            if (sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection != null && sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count != 0)
            {
                for (int j = 0; j < sortedAnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count; j++)
                {
                    for (int z = 0; z < sortedAnalysisFileBeanCollection.Count; z++)
                    {
                        sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].NormalizedIntensity = sortedAnalysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].IsotopeCorrectedValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Normalizes intensities by the LOWESS curve of the quality control samples
    /// </summary>
    /// <param name="analysisFileBeanCollection">observable collection of analysis file bean</param>
    public void ApplyLowessNormalization(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // For each peak, fits a trend of the quality control values against analytical order and
        // divides every included file's value by the trend at its own order.
        List<double[]> qcPoints;
        int i;
        int j;
        int z;
        int v;
        SmootherMathmatics smoother = new SmootherMathmatics();
        double[] orders;
        double[] values;
        double[] lowessValues;
        double[] splineCoefficients;
        double trendValue;
        for (i = 0; i < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            if (analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection != null && analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count != 0)
            {
                for (j = 0; j < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count; j++)
                {
                    qcPoints = new List<double[]>();
                    for (z = 0; z < analysisFileBeanCollection.Count; z++)
                    {
                        // Only included quality control files provide points, each as {analytical
                        // order, current normalized value}.
                        if (analysisFileBeanCollection[z].Information.AnalysisFileType == AnalysisFileType.QC && analysisFileBeanCollection[z].Information.AnalysisFileIncluded)
                        {
                            qcPoints.Add(new double[] { analysisFileBeanCollection[z].Information.AnalysisFileAnalyticalOrder, analysisFileBeanCollection[z].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].NormalizedIntensity });
                        }
                    }
                    orders = new double[qcPoints.Count];
                    values = new double[qcPoints.Count];
                    for (v = 0; v < qcPoints.Count; v++)
                    {
                        orders[v] = qcPoints[v][0];
                        values[v] = qcPoints[v][1];
                    }
                    // LOWESS with arguments 0.4 and 3 smooths the quality control values, and a
                    // spline through the smoothed values lets the trend be read at any file's
                    // order between them.
                    lowessValues = smoother.Lowess(orders, values, 0.4, 3);
                    splineCoefficients = smoother.Spline(orders, lowessValues, double.MaxValue, double.MaxValue);
                    for (v = 0; v < analysisFileBeanCollection.Count; v++)
                    {
                        // Excluded files keep their values unchanged.
                        if (analysisFileBeanCollection[v].Information.AnalysisFileIncluded)
                        {
                            trendValue = smoother.Splint(orders, lowessValues, splineCoefficients, analysisFileBeanCollection[v].Information.AnalysisFileAnalyticalOrder);
                            // A trend at or below zero is replaced by 1, so the division leaves
                            // the value unchanged instead of dividing by zero or flipping its
                            // sign. A value of 2.4 with a trend of 1.2 becomes 2.0.
                            if (trendValue <= 0)
                            {
                                trendValue = 1;
                            }
                            analysisFileBeanCollection[v].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].NormalizedIntensity = analysisFileBeanCollection[v].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].NormalizedIntensity / (float)trendValue;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Determines whether analysis file bean collection is proper or not
    /// </summary>
    /// <param name="analysisFileBeanCollection">analysis file bean collection</param>
    /// <returns>true if proper</returns>
    public bool ValidateAnalysisFiles(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // The quality control count is checked first, then analytical order; each check shows its
        // own warning, and the first failure returns false.
        if (!this.IsAnalysisFileBeanCollectionProperQualityControlBasedSampleNumber(analysisFileBeanCollection))
        {
            return false;
        }
        if (!this.IsAnalysisFileBeanCollectionProperBasedOnAnalyticalOrder(analysisFileBeanCollection))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Determines whether the analysis file bean collection is proper or not based on analytical order
    /// </summary>
    /// <param name="analysisFileBeanCollection">analysis file bean collection</param>
    /// <returns>true if proper</returns>
    private bool IsAnalysisFileBeanCollectionProperBasedOnAnalyticalOrder(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        List<int> analyticalOrderList = new List<int>();
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            analyticalOrderList.Add(analysisFileBeanCollection[i].Information.AnalysisFileAnalyticalOrder);
        }
        // Sorting places duplicate orders next to each other: orders 3, 1, 3 sort to 1, 3, 3 and
        // fail.
        analyticalOrderList = analyticalOrderList.OrderBy(value => value).ToList();
        for (int i = 0; i < analyticalOrderList.Count - 1; i++)
        {
            if (analyticalOrderList[i] == analyticalOrderList[i + 1])
            {
                MessageBox.Show("Analytical order have been duplicated in this project.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        // Non-quality-control files must lie within the quality control order range, the span over
        // which ApplyLowessNormalization reads its trend; quality control orders 1 and 10 reject a
        // sample at 11. The bounds use all quality control files, included or not, and the count
        // check runs first, so Min and Max have values.
        int minimumAnalyticalOrder = analysisFileBeanCollection.Where(file => file.Information.AnalysisFileType == AnalysisFileType.QC).Min(file => file.Information.AnalysisFileAnalyticalOrder);
        int maximumAnalyticalOrder = analysisFileBeanCollection.Where(file => file.Information.AnalysisFileType == AnalysisFileType.QC).Max(file => file.Information.AnalysisFileAnalyticalOrder);
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            if (analysisFileBeanCollection[i].Information.AnalysisFileAnalyticalOrder < minimumAnalyticalOrder && analysisFileBeanCollection[i].Information.AnalysisFileType != AnalysisFileType.QC)
            {
                MessageBox.Show("Analytical order of sample is smaller than qulity control sample.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            if (analysisFileBeanCollection[i].Information.AnalysisFileAnalyticalOrder > maximumAnalyticalOrder && analysisFileBeanCollection[i].Information.AnalysisFileType != AnalysisFileType.QC)
            {
                MessageBox.Show("Analytical order of sample is larger than qulity control sample.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Determines whether the analysis file bean collection is proper or not based on the number of quality control sample
    /// </summary>
    /// <param name="analysisFileBeanCollection">analysis file bean collection</param>
    /// <returns>true if proper</returns>
    private bool IsAnalysisFileBeanCollectionProperQualityControlBasedSampleNumber(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection)
    {
        // Counts only included quality control files, the ones that supply points to LOWESS
        // normalization; fewer than two fail with a warning.
        int qcNumber = 0;
        for (int i = 0; i < analysisFileBeanCollection.Count; i++)
        {
            if (analysisFileBeanCollection[i].Information.AnalysisFileType == AnalysisFileType.QC && analysisFileBeanCollection[i].Information.AnalysisFileIncluded)
            {
                qcNumber++;
            }
        }
        if (qcNumber < 2)
        {
            MessageBox.Show("This project must contain two quality control samples.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Makes PCA
    /// </summary>
    /// <param name="componentCount">number of principal components</param>
    /// <param name="normalizingMethodNumber">normalizing method</param>
    /// <param name="scalingMethodNumber">scaling method</param>
    public void RunPrincipalComponentAnalysis(int componentCount, int normalizingMethodNumber, int scalingMethodNumber)
    {
        // Builds a table with one row per included file and one column per non-standard peak of
        // the first file, reading everything from the main window's collection, and stores the
        // result back on the main window.
        int index;
        int peakIndex;
        int peakColumn;
        ObservableCollection<string> sampleList = new ObservableCollection<string>();
        ObservableCollection<string> peakList = new ObservableCollection<string>();
        for (int i = 0; i < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection.Count; i++)
        {
            if (AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[i].Information.AnalysisFileIncluded)
            {
                sampleList.Add(AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[i].Information.AnalysisFileName);
            }
        }
        // Column labels join name, peak top time to three decimals, precursor and product m/z, for
        // example "Glucose_5.432_180.1_72".
        for (int i = 0; i < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; i++)
        {
            if (AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection != null && AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count != 0)
            {
                for (int j = 0; j < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection.Count; j++)
                {
                    if (!AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].InternalStandardChecker)
                    {
                        peakList.Add(AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].AnnotatedName + "_" + Math.Round(AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].PeakAreaBeanCollection[j].RtAtPeakTop, 3).ToString() + "_" + AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].MrmTransitionBean.PrecursorMz.ToString() + "_" + AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[i].MrmTransitionBean.ProductMz.ToString());
                    }
                }
            }
        }
        double[,] valueTable;
        Dictionary<string, SolidColorBrush> classBrushDictionary = this.GetClassColorDictionary(AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection);
        ObservableCollection<SolidColorBrush> sampleBrushes = new ObservableCollection<SolidColorBrush>();
        // Brushes are added for included files in collection order, matching the row order of
        // sampleList.
        for (index = 0; index < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection.Count; index++)
        {
            if (AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[index].Information.AnalysisFileIncluded)
            {
                sampleBrushes.Add(classBrushDictionary[AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[index].Information.AnalysisFileClass]);
            }
        }
        valueTable = new double[sampleList.Count, peakList.Count];
        peakColumn = 0;
        // This loop walks peaks in the same order and with the same internal standard filter as
        // the label loop above, so column peakColumn matches peakList[peakColumn].
        for (index = 0; index < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; index++)
        {
            if (AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[index].PeakAreaBeanCollection != null && AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[index].PeakAreaBeanCollection.Count != 0)
            {
                for (peakIndex = 0; peakIndex < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[index].PeakAreaBeanCollection.Count; peakIndex++)
                {
                    if (!AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[index].PeakAreaBeanCollection[peakIndex].InternalStandardChecker)
                    {
                        int sampleRow = 0;
                        // sampleRow counts only included files, so rows line up with sampleList
                        // and sampleBrushes.
                        for (int fileIndex = 0; fileIndex < AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection.Count; fileIndex++)
                        {
                            if (AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[fileIndex].Information.AnalysisFileIncluded)
                            {
                                valueTable[sampleRow, peakColumn] = AppHost.ApplicationState.MainWindow.AnalysisFileBeanCollection[fileIndex].AnalysisFileIncludedChromatogram[index].PeakAreaBeanCollection[peakIndex].NormalizedIntensity;
                                sampleRow++;

                            }
                        }
                        peakColumn++;
                    }
                }
            }
        }
        StatisticsMathematics stMathmatics = new StatisticsMathematics();
        // The component count and the normalizing and scaling method numbers are passed through
        // unchanged.
        AppHost.ApplicationState.MainWindow.PrincipalComponentAnalysisResult = stMathmatics.PrincipalComponentAnalysis(valueTable, sampleList, peakList, sampleBrushes, componentCount, normalizingMethodNumber, scalingMethodNumber);
    }
}
