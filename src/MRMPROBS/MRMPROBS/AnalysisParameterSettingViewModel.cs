/*
 * Backs a WPF parameter dialog. It exposes the peak-detection, identification and deconvolution
 * settings of a shared AnalysisParametersBean for binding. It fills the file, metabolite,
 * MRM-transition and reference-file pick lists, and on OK it starts the chosen analysis and closes
 * the window. The mode flags of the application's parameter dialog process decide which lists are
 * filled and which analysis runs: either the library-driven MRMPROBS modes or the offline mode.
 * Every pick list begins with a placeholder, so a selected ID is one above the index it stands
 * for. Settings are written straight into the bean, validation results feed HasError, HasError
 * gates the OK command, and in offline mode a different library can be parsed from a tab-separated
 * file before processing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;



using Zenronex.Altevio.RalsaBex;
using System.IO;

/// <summary>
/// Implements IDataErrorInfo so bindings can ask for per-property validation messages, and
/// INotifyPropertyChanged so the dialog refreshes when a setting, list or selection changes.
/// </summary>
public sealed class AnalysisSettingsViewModel : IDataErrorInfo, INotifyPropertyChanged
{
    /// <summary>
    /// Stores the shared objects, fills the pick lists for the active mode and builds the map from
    /// reference-list positions to analysis-file indexes. The window is kept so that a successful
    /// submit can close it.
    /// </summary>
    public AnalysisSettingsViewModel(ObservableCollection<AnalysisFileBean> analysisFileBeanCollection, LibraryPropertyBean libraryPropertyBean, AnalysisParametersBean analysisParametersBean, Window window)
    {
        Window = window;
        m_LibraryPropertyBean = libraryPropertyBean;
        m_AnalysisFileBeanCollection = analysisFileBeanCollection;
        m_referenceSampleCollectionToAnalysisFileBeanCollection = new Dictionary<int, int>();
        // Assigned through the property rather than the field so the bound settings are announced
        // and RenewUI runs, at this point with no metabolite selected. The field must be set
        // before any forwarded setting property is read, because each one reads through it.
        AnalysisParametersBean = analysisParametersBean;
        FileCollection = new ObservableCollection<string>();
        MetaboliteCollection = new ObservableCollection<string>();
        ReferenceFileCollection = new ObservableCollection<string>();

        // Index 0 of the file and metabolite lists is a placeholder, so a selected ID of n refers
        // to item n - 1 of the analysis files or library metabolites, and 0 means nothing chosen.
        FileCollection.Add(" ---Select---");
        MetaboliteCollection.Add(" ---Select---");
        // Index 0 of the reference list means no reference; ProcessForSubmit turns it into
        // ReferenceFileID -1.
        ReferenceFileCollection.Add("DEFAULT");

        // Counts the QC files found so far and is the key for the next map entry, one below that
        // file's position in ReferenceFileCollection.
        int referenceIndex = 0;
        // Library-driven modes: file names come from the analysis files and metabolite names from
        // the loaded library, in their stored order.
        if (AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSExecuteTargetMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSInspectTargetMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSExecuteAllMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSInspectAllMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSReanalysis)
        {
            for (int afFileCnt = 0; afFileCnt < analysisFileBeanCollection.Count; afFileCnt++)
            {
                this.FileCollection.Add(analysisFileBeanCollection[afFileCnt].Information.AnalysisFileName);
            }
            for (int metCnt = 0; metCnt < libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Count; metCnt++)
            {
                MetaboliteCollection.Add(libraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[metCnt].MetaboliteName);
            }
            // Only QC files become reference choices. Example: files [A sample, B QC, C QC] give
            // the list DEFAULT, B, C and the map {0 → 1, 1 → 2}.
            for (int sampleCnt = 0; sampleCnt < analysisFileBeanCollection.Count; sampleCnt++)
            {
                if (analysisFileBeanCollection[sampleCnt].Information.AnalysisFileType == AnalysisFileType.QC)
                {
                   ReferenceFileCollection.Add(analysisFileBeanCollection[sampleCnt].Information.AnalysisFileName);
                   m_referenceSampleCollectionToAnalysisFileBeanCollection[referenceIndex] = sampleCnt;
                   referenceIndex++;
                }
            }
        }
        else if (AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedOfflineMRMPROBSProcess)
        {
            for (int metCnt = 0; metCnt < analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram.Count; metCnt++)
            {
                // Each entry is the precursor m/z and the product m/z joined by an underscore, in
                // the order of the first file's chromatograms.
                MetaboliteCollection.Add(analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[metCnt].MrmTransitionBean.PrecursorMz.ToString() + "_" + analysisFileBeanCollection[0].AnalysisFileIncludedChromatogram[metCnt].MrmTransitionBean.ProductMz.ToString());
            }
            for (int sampleCnt = 0; sampleCnt < analysisFileBeanCollection.Count; sampleCnt++)
            {
                if (analysisFileBeanCollection[sampleCnt].Information.AnalysisFileType == AnalysisFileType.QC)
                {
                    ReferenceFileCollection.Add(analysisFileBeanCollection[sampleCnt].Information.AnalysisFileName);
                    m_referenceSampleCollectionToAnalysisFileBeanCollection[referenceIndex] = sampleCnt;
                    referenceIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Re-announces every forwarded setting. In library-driven modes it then rebuilds the
    /// transition list and the target index for the selected metabolite. Runs after the metabolite
    /// selection or the parameters bean changes.
    /// </summary>
    private void RenewUI()
    {
        RaiseParameterPropertiesChanged();
        if (AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSExecuteTargetMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSInspectTargetMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSExecuteAllMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSInspectAllMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSReanalysis)
        {
            // ID 0 is the placeholder, so the selected metabolite is library item ID - 1.
            if (m_SelectedMetaboliteId != 0)
            {
                ObservableCollection<string> transitionCollection = new ObservableCollection<string>();
                ObservableCollection<MrmTransitionBean> transitions = m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].MrmTransitionCollection;
                for (int cnt = 0; cnt < transitions.Count; cnt++)
                {
                    // One label per library transition, in library order, so a position in the
                    // list equals the transition index used for TargetTransitionId.
                    transitionCollection.Add(transitions[cnt].PrecursorMz.ToString()+"_"+transitions[cnt].ProductMz.ToString());
                }
                MrmTransitions = transitionCollection;
                // The editable target and the default both start at the library's value;
                // ProcessForSubmit rewrites amplitude ratios only when the two differ.
                m_TargetTransitionId = m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].TargetTransitionIndex;
                m_DefaultTargetTransitionId = m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].TargetTransitionIndex;
                // Raised here because the field is written directly rather than through the
                // TargetTransitionId setter.
                RaisePropertyChanged("TargetTransitionId");
            }
            else
            {
                // With no metabolite selected, -1 marks the target as unset so that
                // ProcessForSubmit skips the ratio rewrite.
                this.MrmTransitions = null;
                m_TargetTransitionId = -1;
                m_DefaultTargetTransitionId = -1;                    
            }
        }
     }

    


    /// <summary>
    /// Every setting property reads through the bean, so after the bean is replaced each name is
    /// raised to make the bindings read the new values.
    /// </summary>
    private void RaiseParameterPropertiesChanged()
    {

        RaisePropertyChanged("AmplitudeTolerance");
        RaisePropertyChanged("AmplitudeNoiseFactor");
        RaisePropertyChanged("SlopeNoiseFactor");
        RaisePropertyChanged("MinimumDatapoints");
        RaisePropertyChanged("PeaktopNoiseFactor");

        RaisePropertyChanged("SegmentParameter");
        RaisePropertyChanged("MinSlackParameter");
        RaisePropertyChanged("MaxSlackParameter");
        RaisePropertyChanged("BorderLimit");
        RaisePropertyChanged("BaselineCorrection");
        RaisePropertyChanged("Deconvolution");


        RaisePropertyChanged("SmoothingMethod");
        RaisePropertyChanged("MinimumAmplitude");
        RaisePropertyChanged("SmoothingLevel");
        RaisePropertyChanged("RtTolerance");
        RaisePropertyChanged("MinimumPosterior");


        RaisePropertyChanged("AdvancedMode");

    }

    /// <summary>
    /// Returns true at the first file of type QC. Otherwise it shows an error asking for a
    /// reference file and returns false; an empty collection fails.
    /// </summary>
    private bool CheckReferenceFileIsIncluded(ObservableCollection<AnalysisFileBean> analysisFiles)
    {
        bool isIncluded = false;
        for (int analysisFileCnt = 0; analysisFileCnt < analysisFiles.Count; analysisFileCnt++)
        {
            if (analysisFiles[analysisFileCnt].Information.AnalysisFileType == AnalysisFileType.QC)
            {
                isIncluded = true;
                break;
            }
        }
        if (!isIncluded)
        {
            System.Windows.MessageBox.Show("Please set 'Reference File' on Analysis File(s) Setting window.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            return false;
        }
        return true;
    }

    private LibraryPropertyBean CreateNewLibraryPropertyBean(string path)
    {
        LibraryPropertyBean newLibraryPropertyBean = new LibraryPropertyBean();
        newLibraryPropertyBean.LibraryFilePath = path;

        List<string[]> lines = new List<string[]>();
        string[] columns;
        StreamReader reader = new StreamReader(path);
        // Reading stops at the first empty line, so rows after a blank line are ignored; the
        // header is stored like any other row.
        while (reader.Peek() > -1)
        {
            string line = reader.ReadLine();
            // Splitting happens before the empty-line check, but an empty line is never stored.
            columns = line.Split('\t');
            if (line.Length == 0) { break; }
            lines.Add(columns);
        }
        reader.Close();
        // Fewer than two lines means there is no data row under the header. In offline mode a bean
        // carrying only the path is returned; in other modes a message is shown and null is
        // returned.
        if (lines.Count < 2)
        {
            if (!AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedOfflineMRMPROBSProcess)
            {
                System.Windows.MessageBox.Show("This library file doesn't have enough number of data.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return null;
            }
            return newLibraryPropertyBean;
        }

        if (!CheckLibraryFileFormat(lines))
        {
            return null;
        }

        if (!FillLibraryPropertyBean(newLibraryPropertyBean, lines))
        {
            return null;
        }
        
        return newLibraryPropertyBean;
    }

    /// <summary>
    /// Checks that every field from column 1 onward in every data row parses as a number. Column 0
    /// (the name) and column 10 (the class text, which FillLibraryPropertyBean stores as-is) are
    /// skipped. All failing values are shown together in one comma-separated message, and the
    /// result is false if any failed.
    /// </summary>
    private bool CheckLibraryFileFormat(List<string[]> lines)
    {
        int cnt, columnIndex;
        List<string> errors = new List<string>();

        double result;
        // Starts at 1 to skip the header line.
        for (cnt = 1; cnt < lines.Count; cnt++)
        {
            for (columnIndex = 1; columnIndex < lines[cnt].Length; columnIndex++)
            {
                if (!Double.TryParse(lines[cnt][columnIndex], out result))
                {
                    if(columnIndex != 10){
                        errors.Add(lines[cnt][columnIndex]);
                    }
                }
            }
        }

        string message = string.Empty;
        if (errors.Count != 0)
        {
            for (int err = 0; err < errors.Count; err++)
            {
                message += errors[err] + ",";
            }
            message += "\n";
            System.Windows.MessageBox.Show(message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Turns the data rows into metabolites: consecutive rows with the same name in column 0 form
    /// one metabolite, and each row adds one transition with amplitude ratio 100 and a filter.
    /// Example: rows X 100 50 2.1, X 100 60 2.1, Y 200 80 3.5 give X (ID 0, two transitions, target
    /// index 1) and Y (ID 1, one transition). An error shows a message and returns false, leaving
    /// the bean partly filled.
    /// </summary>
    private bool FillLibraryPropertyBean(LibraryPropertyBean newLibraryPropertyBean,List<string[]> lines)
    {
        LibraryMetaboliteMrmTransitionsInformationBean metabolite = new LibraryMetaboliteMrmTransitionsInformationBean();

        string metaboliteClass = string.Empty;           
        int cnt, metaboliteId = 0;
        MrmTransitionBean transition;
        // The name of the first data row opens the first group.
        string metaboliteName = lines[1][0];
        
        // The first subclass entry and class-tag key -1 hold the placeholder, matching index 0 of
        // the other pick lists. Metabolite IDs start at 0, so key -1 does not clash with them.
        newLibraryPropertyBean.getSubClasses().Add(" ---Select---");
        newLibraryPropertyBean.getClassTags()[-1] = " ---Select---";

        for (cnt = 1; cnt < lines.Count; cnt++)
        {
            transition = new MrmTransitionBean();

            MrmChromatogramFilterInformationBean filter = new MrmChromatogramFilterInformationBean();
            // Columns 0 to 3 (name, precursor m/z, product m/z, retention time) are required, and
            // a row shorter than that rejects the whole library.
            if (lines[cnt].Length < 4)
            {
                System.Windows.MessageBox.Show("Data in library file are not enough.", "Metabolic Profiling Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            // Precursor and product m/z are parsed as float after the earlier check has accepted
            // them as double.
            transition.PrecursorMz = float.Parse(lines[cnt][1]);
            transition.ProductMz = float.Parse(lines[cnt][2]);


            // Columns 5 to 10 are optional filter values, each read only when the row is long
            // enough; column 4 is not read.
            if (lines[cnt].Length >= 6)
            {
                filter.BorderMinimum = float.Parse(lines[cnt][5]);
            }
            if (lines[cnt].Length >= 7)
            {
                filter.BorderMaximum = float.Parse(lines[cnt][6]);
            }
            if (lines[cnt].Length >= 8)
            {
                filter.Ms1Tolerance = float.Parse(lines[cnt][7]);
            }
            if (lines[cnt].Length >= 9)
            {
                filter.Ms2Tolerance = float.Parse(lines[cnt][8]);
            }

            if (lines[cnt].Length >= 10)
            {
                filter.ExtractionType = int.Parse(lines[cnt][9]);
            }

            if (lines[cnt].Length >= 11)
            {
                // Column 10 is kept as text, both on the filter and as the metabolite class.
                filter.MetaboliteClass = lines[cnt][10];
            }

            float retentionTime;
            // The first data row always opens a new metabolite with ID 0.
            if (cnt == 1)
            {
                metabolite = new LibraryMetaboliteMrmTransitionsInformationBean();
                metabolite.MetaboliteName = metaboliteName;
                metabolite.MetaboliteID = metaboliteId;
                newLibraryPropertyBean.getMetaboliteIndex()[metaboliteId] = metaboliteName;
                newLibraryPropertyBean.getMetaboliteId()[metaboliteName] = metaboliteId;

                // The class comes from the group's first row. A new class is added to the subclass
                // list once, in first-seen order, and the class tag is keyed by metabolite ID.
                if (lines[cnt].Length >= 11)
                {
                    metaboliteClass = lines[cnt][10];
                    if (!newLibraryPropertyBean.getSubClasses().Contains(metaboliteClass))
                    {
                        newLibraryPropertyBean.getSubClasses().Add(metaboliteClass);
                    }
                    newLibraryPropertyBean.getClassTags()[metaboliteId] = metaboliteClass;
                }

                metaboliteId++;
                // Retention time comes from the group's first row; later rows of the same group do
                // not change it.
                retentionTime = Single.Parse(lines[1][3]);
                metabolite.RetentionTime = retentionTime;
                metabolite.MrmTransitionCollection.Add(transition);
                metabolite.AmplitudeRatioCollection.Add(100f);
                metabolite.MrmChromatogramFilterInformationCollection.Add(filter);
                // The target is reset to the newest transition on each added row, so a finished
                // group targets its last row.
                metabolite.TargetTransitionIndex = metabolite.MrmTransitionCollection.Count - 1;
                metabolite.TargetTransition = transition.PrecursorMz.ToString() + "/" + transition.ProductMz.ToString();
                // A group is otherwise stored only when the name changes, so the last data row
                // must store the open group itself; with a single data row that happens here.
                if (cnt == lines.Count - 1)
                {
                    newLibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Add(metabolite);
                }

            }

            if (cnt > 1)
            {
                // Same name as the open group, so the row adds another transition to it.
                if (lines[cnt][0] == metaboliteName)
                {
                    // A second transition with the same precursor and product m/z as one already
                    // in the group rejects the whole library.
                    if (metabolite.MrmTransitionCollection.Any(existing => existing.PrecursorMz == transition.PrecursorMz && existing.ProductMz == transition.ProductMz))
                    {
                        System.Windows.MessageBox.Show("The 'MRM TRANSITION' is found out twice. The first one is used." + metaboliteName + " group.", "Metabolic Profiling Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return false;
                    }

                    metabolite.MrmTransitionCollection.Add(transition);
                    metabolite.AmplitudeRatioCollection.Add(100f);
                    metabolite.MrmChromatogramFilterInformationCollection.Add(filter);
                    metabolite.TargetTransitionIndex = metabolite.MrmTransitionCollection.Count - 1;
                    metabolite.TargetTransition = transition.PrecursorMz.ToString() + "/" + transition.ProductMz.ToString();
                    if (cnt == lines.Count - 1)
                    {
                        newLibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Add(metabolite);
                    }
                }
                else
                {
                    if (metabolite.TargetTransitionIndex == -1)
                    {
                        System.Windows.MessageBox.Show("Targeted 'MRM TRANSITION' was not found out : " + metaboliteName + " group.", "Metabolic Profiling Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return false;
                    }
                    // A new name stores the finished group before the next one opens with the next
                    // ID.
                    newLibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Add(metabolite);
                    metaboliteName = lines[cnt][0];

                    metabolite = new LibraryMetaboliteMrmTransitionsInformationBean();
                    metabolite.MetaboliteName = metaboliteName;
                    metabolite.MetaboliteID = metaboliteId;
                    newLibraryPropertyBean.getMetaboliteIndex()[metaboliteId] = metaboliteName;
                    // A name that returns after other names starts a separate metabolite, and this
                    // write replaces the ID kept earlier for that name.
                    newLibraryPropertyBean.getMetaboliteId()[metaboliteName] = metaboliteId;


                    if (lines[cnt].Length >= 11)
                    {
                        metaboliteClass = lines[cnt][10];
                        if (!newLibraryPropertyBean.getSubClasses().Contains(metaboliteClass))
                        {
                            newLibraryPropertyBean.getSubClasses().Add(metaboliteClass);
                        }
                        newLibraryPropertyBean.getClassTags()[metaboliteId] = metaboliteClass;
                    }
                    
                    metaboliteId++;
                    // The new group's retention time comes from its own first row.
                    retentionTime = Single.Parse(lines[cnt][3]);
                    metabolite.RetentionTime = retentionTime;
                    metabolite.MrmTransitionCollection.Add(transition);
                    metabolite.AmplitudeRatioCollection.Add(100f);
                    metabolite.MrmChromatogramFilterInformationCollection.Add(filter);
                    metabolite.TargetTransitionIndex = metabolite.MrmTransitionCollection.Count - 1;
                    metabolite.TargetTransition = transition.PrecursorMz.ToString() + "/" + transition.ProductMz.ToString();

                    // The same last-row store as in the other branches.
                    if (cnt == lines.Count - 1)
                    {
                        newLibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection.Add(metabolite);
                    }

                }
            }
        }
        
        return true;
    }


    
    
    #region
    /// <summary>
    /// Position in MetaboliteCollection, where 0 is the placeholder. A change rebuilds the
    /// transition list through RenewUI, which replaces any target chosen for the previous
    /// metabolite.
    /// </summary>
    public int SelectedMetaboliteID
    {
        get { return m_SelectedMetaboliteId; }
        set
        {
            if (m_SelectedMetaboliteId == value) return;
            m_SelectedMetaboliteId = value;
            RaisePropertyChanged("SelectedMetaboliteID");
            RenewUI();
        }

    }

    

    /// <summary>
    /// Position in FileCollection. ProcessForSubmit passes ID - 1 to the chromatogram extractor, so
    /// the placeholder gives -1.
    /// </summary>
    public int SelectedFileID
    {
        get { return m_SelectedFileId; }
        set
        {
            if (m_SelectedFileId == value) return;
            m_SelectedFileId = value;
            RaisePropertyChanged("SelectedFileID");
        }
    }

    /// <summary>
    /// Labels for the selected metabolite's transitions, or null when none is selected. RenewUI
    /// replaces the whole collection rather than editing it, so this setter is what notifies the
    /// view.
    /// </summary>
    public ObservableCollection<string> MrmTransitions
    {
        get { return m_MrmTransitions; }
        set
        {
            // Compares references, so a new collection with the same labels still raises a change.
            if (m_MrmTransitions == value) return;
            m_MrmTransitions = value;
            RaisePropertyChanged("MrmTransitions");
        }
    }

    /// <summary>
    /// Index into the selected metabolite's transitions, or -1 when no metabolite is selected; on
    /// submit it is compared with DefaultTargetTransitionId.
    /// </summary>
    public int TargetTransitionId
    {
        get { return m_TargetTransitionId; }
        set
        {
            if (m_TargetTransitionId == value) return;
            m_TargetTransitionId = value;
            RaisePropertyChanged("TargetTransitionId");
        }
    }

    /// <summary>
    /// Holds the library's target index as of the metabolite selection; setting it raises no change
    /// notice.
    /// </summary>
    public int DefaultTargetTransitionId
    {
        get { return m_DefaultTargetTransitionId; }
        set
        {
            m_DefaultTargetTransitionId = value;
        }
    }

    public ObservableCollection<string> ReferenceFileCollection
    {
        get { return m_ReferenceFileCollection; }
        set
        {
            if (m_ReferenceFileCollection == value) return;
            m_ReferenceFileCollection = value;
            RaisePropertyChanged("ReferenceFileCollection");
        }
    }
    

    /// <summary>
    /// Replacing the bean re-announces all forwarded settings through RenewUI, because they read
    /// from it. There is no equality check, so assigning the same bean still refreshes the view.
    /// </summary>
    public AnalysisParametersBean AnalysisParametersBean
    {
        get { return m_AnalysisParametersBean; }
        set
        {
            m_AnalysisParametersBean = value;
            RaisePropertyChanged("AnalysisParametersBean");
            RenewUI();
        }
    }

    public ObservableCollection<string> FileCollection
    {
        get { return m_FileCollection; }
        set
        {
            if (m_FileCollection == value) return;
            m_FileCollection = value;
            RaisePropertyChanged("FileCollection");
        }
    }

    public ObservableCollection<string> MetaboliteCollection
    {
        get { return m_MetaboliteCollection; }
        set
        {
            if (m_MetaboliteCollection == value) return;
            m_MetaboliteCollection = value;
            RaisePropertyChanged("MetaboliteCollection");
        }
    }

    /// <summary>
    /// The only property here with a validation attribute, so it is the only one for which the
    /// indexer can report a data-annotation error.
    /// </summary>
    [Required(ErrorMessage = "Enter a value.")]
    public SmoothingMethod SmoothingMethod
    {
        get { return m_AnalysisParametersBean.SmoothingMethod; }
        set
        {
            if (m_AnalysisParametersBean.SmoothingMethod == value) return;
            m_AnalysisParametersBean.SmoothingMethod = value;
            RaisePropertyChanged("SmoothingMethod");
        }
    }

    /// <summary>
    /// Like the other setting properties, this reads and writes the shared bean directly, so an
    /// edit reaches the bean at once even if the dialog is closed without OK.
    /// </summary>
    public double MinimumAmplitude
    {
        get { return m_AnalysisParametersBean.MinimumAmplitude; }
        set
        {
            if (m_AnalysisParametersBean.MinimumAmplitude == value) return;
            m_AnalysisParametersBean.MinimumAmplitude = value;
            RaisePropertyChanged("MinimumAmplitude");
        }
    }

    public int SmoothingLevel
    {
        get { return m_AnalysisParametersBean.SmoothingLevel; }
        set
        {
            if (m_AnalysisParametersBean.SmoothingLevel == value) return;
            m_AnalysisParametersBean.SmoothingLevel = value;
            RaisePropertyChanged("SmoothingLevel");
        }
    }

    public double AmplitudeNoiseFactor
    {
        get { return m_AnalysisParametersBean.AmplitudeNoiseFactor; }
        set
        {
            if (m_AnalysisParametersBean.AmplitudeNoiseFactor == value) return;
            m_AnalysisParametersBean.AmplitudeNoiseFactor = value;
            RaisePropertyChanged("AmplitudeNoiseFactor");
        }
    }

    public double SlopeNoiseFactor
    {
        get { return m_AnalysisParametersBean.SlopeNoiseFactor; }
        set
        {
            if (m_AnalysisParametersBean.SlopeNoiseFactor == value) return;
            m_AnalysisParametersBean.SlopeNoiseFactor = value;
            RaisePropertyChanged("SlopeNoiseFactor");
        }
    }

    public double MinimumDatapoints
    {
        get { return m_AnalysisParametersBean.MinimumDatapoints; }
        set
        {
            if (m_AnalysisParametersBean.MinimumDatapoints == value) return;
            m_AnalysisParametersBean.MinimumDatapoints = value;
            RaisePropertyChanged("MinimumDatapoints");
        }
    }

    public double PeaktopNoiseFactor
    {
        get { return m_AnalysisParametersBean.PeaktopNoiseFactor; }
        set
        {
            if (m_AnalysisParametersBean.PeaktopNoiseFactor == value) return;
            m_AnalysisParametersBean.PeaktopNoiseFactor = value;
            RaisePropertyChanged("PeaktopNoiseFactor");
        }
    }
    
    public double RtTolerance
    {
        get { return m_AnalysisParametersBean.RtTolerance; }
        set
        {
            if (m_AnalysisParametersBean.RtTolerance == value) return;
            m_AnalysisParametersBean.RtTolerance = value;
            RaisePropertyChanged("RtTolerance");
        }
    }

    public double AmplitudeTolerance
    {
        get { return m_AnalysisParametersBean.AmplitudeTolerance; }
        set
        {
            if (m_AnalysisParametersBean.AmplitudeTolerance == value) return;
            m_AnalysisParametersBean.AmplitudeTolerance = value;
            RaisePropertyChanged("AmplitudeTolerance");
        }
    }

    public double MinimumPosterior
    {
        get { return m_AnalysisParametersBean.MinimumPosterior; }
        set
        {
            if (m_AnalysisParametersBean.MinimumPosterior == value) return;
            m_AnalysisParametersBean.MinimumPosterior = value;
            RaisePropertyChanged("MinimumPosterior");
        }
    }


    #region For_Deconvolution
    /// <summary>
    /// When true, submit requires at least one QC file among the analysis files.
    /// </summary>
    public bool AdvancedMode
    {
        get { return m_AnalysisParametersBean.AdvancedMode; }
        set
        {
            if (m_AnalysisParametersBean.AdvancedMode == value) return;
            m_AnalysisParametersBean.AdvancedMode = value;
            RaisePropertyChanged("AdvancedMode");
        }
    }

    /// <summary>
    /// Position in ReferenceFileCollection: 0 becomes ReferenceFileID -1, and any other n becomes
    /// the analysis-file index stored under key n - 1.
    /// </summary>
    public int SelectedReferenceID
    {
        get { return m_SelectedReferenceId; }
        set
        {
            if (m_SelectedReferenceId == value) return;
            m_SelectedReferenceId = value;
            RaisePropertyChanged("SelectedReferenceID");
        }
    }

    public double SegmentParameter
    {
        get { return m_AnalysisParametersBean.SegmentParameter; }
        set
        {
            if (m_AnalysisParametersBean.SegmentParameter == value) return;
            m_AnalysisParametersBean.SegmentParameter = value;
            RaisePropertyChanged("SegmentParameter");
        }
    }

    public int MinSlackParameter
    {
        get { return m_AnalysisParametersBean.MinSlackParameter; }
        set
        {
            if (m_AnalysisParametersBean.MinSlackParameter == value) return;
            m_AnalysisParametersBean.MinSlackParameter = value;
            RaisePropertyChanged("MinSlackParameter");
        }
    }

    public int MaxSlackParameter
    {
        get { return m_AnalysisParametersBean.MaxSlackParameter; }
        set
        {
            if (m_AnalysisParametersBean.MaxSlackParameter == value) return;
            m_AnalysisParametersBean.MaxSlackParameter = value;
            RaisePropertyChanged("MaxSlackParameter");
        }
    }

    public BorderLimit BorderLimit
    {
        get { return m_AnalysisParametersBean.BorderLimit; }
        set
        {
            if (m_AnalysisParametersBean.BorderLimit == value) return;
            m_AnalysisParametersBean.BorderLimit = value;
            RaisePropertyChanged("BorderLimit");
        }
    }

    public bool BaselineCorrection
    {
        get { return m_AnalysisParametersBean.BaselineCorrection; }
        set
        {
            if (m_AnalysisParametersBean.BaselineCorrection == value) return;
            m_AnalysisParametersBean.BaselineCorrection = value;
            RaisePropertyChanged("BaselineCorrection");
        }
    }

    public bool Deconvolution
    {
        get { return m_AnalysisParametersBean.Deconvolution; }
        set
        {
            if (m_AnalysisParametersBean.Deconvolution == value) return;
            m_AnalysisParametersBean.Deconvolution = value;
            RaisePropertyChanged("Deconvolution");
        }
    }
    #endregion


    /// <summary>
    /// Path of the library already loaded. Offline submit parses a file only when
    /// NewLibraryFilePath differs from it; setting it raises no change notice.
    /// </summary>
    public string OriginalLibraryFilePath
    {
        get { return m_OriginalLibraryFilePath; }
        set
        {
            m_OriginalLibraryFilePath = value;
            
        }
    }
    /// <summary>
    /// Library path chosen in the dialog; an empty string keeps the current library.
    /// </summary>
    public string NewLibraryFilePath
    {
        get { return m_NewLibraryFilePath; }
        set
        {
            if (m_NewLibraryFilePath == value) return;
            m_NewLibraryFilePath = value;
            RaisePropertyChanged("NewLibraryFilePath");
        }
    }

    /// <summary>
    /// Used in offline mode only: true runs alignment alone, and false runs full peak processing.
    /// </summary>
    public bool ReIdentificationProcessOnly
    {
        get { return m_ReIdentificationProcessOnly; }
        set
        {
            m_ReIdentificationProcessOnly = value;

        }
    }

    #endregion


    #region OkCommand
    /// <summary>
    /// Created on first read and cached, so every binding gets the same command. It can run only
    /// while HasError is false.
    /// </summary>
    public ICommand OkCommand
    {

        get
        {
            if (m_OkCommand != null)
                return m_OkCommand;
            m_OkCommand = new RelayCommand(param => ProcessForSubmit(), param => CanSubmit());
            return m_OkCommand;
        }
    }

    private bool CanSubmit()
    {
        return !HasError;
    }

    /// <summary>
    /// Stores the reference choice in the bean, runs the analysis for the active mode and closes
    /// the window. A failed QC check returns before anything is written. A failed library load
    /// returns after ReferenceFileID is written. Both leave the window open.
    /// </summary>
    private void ProcessForSubmit()
    {
        // The QC requirement is checked only in advanced mode.
        if (AdvancedMode && !CheckReferenceFileIsIncluded(m_AnalysisFileBeanCollection))
        {
            return;
        }

        // Example with the map {0 → 1, 1 → 2}: ID 2 reads key 1 and stores file index 2.
        if (m_SelectedReferenceId == 0)
        {
            m_AnalysisParametersBean.ReferenceFileID = -1;
        }
        else
        {
            m_AnalysisParametersBean.ReferenceFileID = m_referenceSampleCollectionToAnalysisFileBeanCollection[m_SelectedReferenceId - 1];
        }

        if (AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSInspectTargetMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSExecuteTargetMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSExecuteAllMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSInspectAllMetabolites || AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedMRMPROBSReanalysis)
        {
            // The library is rewritten only when the user picked a target other than the
            // library's. The new target gets ratio 100, and every other ratio is scaled by the
            // same factor.
            if (m_TargetTransitionId != -1 && m_TargetTransitionId != m_DefaultTargetTransitionId)
            {

                // Stays 0 when the new target's ratio is not positive, which sets every other
                // ratio to 0.
                float coefficient = 0f;

                // The library object passed to the constructor is changed in place, so the new
                // target and ratios stay in it after the dialog closes.
                m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].TargetTransitionIndex = m_TargetTransitionId;
                if (m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].AmplitudeRatioCollection[m_TargetTransitionId] > 0f)
                {
                    // Example: ratios [100, 50, 25] with new target 1 give coefficient 2 and
                    // ratios [200, 100, 50].
                    coefficient = 100f / m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].AmplitudeRatioCollection[m_TargetTransitionId];
                }
                for (int cnt = 0; cnt < m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].AmplitudeRatioCollection.Count; cnt++)
                {
                    if (cnt == m_TargetTransitionId)
                    {
                        m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].AmplitudeRatioCollection[cnt] = 100f;
                    }
                    else
                    {
                        m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].AmplitudeRatioCollection[cnt] = m_LibraryPropertyBean.LibraryMetaboliteMrmTransitionsInformationCollection[m_SelectedMetaboliteId - 1].AmplitudeRatioCollection[cnt] * coefficient;
                    }
                }
            }
            // File and metabolite indexes are the selected IDs minus one, so a placeholder
            // selection passes -1.
            new ChromatogramExtractor2().StartChromatogramExtraction(AppHost.ApplicationState.MainWindow.ProjectFolderPath, m_SelectedFileId - 1, m_SelectedMetaboliteId - 1, m_AnalysisParametersBean, m_AnalysisFileBeanCollection, m_LibraryPropertyBean);
        }
        else if (AppHost.ApplicationState.GetInstance().GetParameterDialogProcess().IsUsedOfflineMRMPROBSProcess)
        {
            // Created for both offline paths; the library may still be swapped before the form
            // uses it.
            ChromatogramAnalysisForm analysisForm = new ChromatogramAnalysisForm();
            if (this.m_NewLibraryFilePath != string.Empty)
            {

                if (this.m_NewLibraryFilePath != this.m_OriginalLibraryFilePath)
                {
                    // If parsing fails, this second message follows the parser's own and the
                    // window stays open. If it succeeds, the new library replaces the one used for
                    // processing.
                    LibraryPropertyBean newLibraryProperty = CreateNewLibraryPropertyBean(this.m_NewLibraryFilePath);
                    if (newLibraryProperty == null)
                    {
                        System.Windows.MessageBox.Show("Library file assignment : Error.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                    this.m_LibraryPropertyBean = newLibraryProperty;
                }
            }

            
            // Both calls receive the possibly swapped library; only peak processing gets the
            // project folder and the metabolite index.
            if (this.m_ReIdentificationProcessOnly)
            {
                analysisForm.StartAlignment(m_AnalysisParametersBean, m_AnalysisFileBeanCollection, m_LibraryPropertyBean);
            }
            else
            {
                analysisForm.StartPeakProcessing(AppHost.ApplicationState.MainWindow.ProjectFolderPath, m_SelectedMetaboliteId - 1, m_AnalysisParametersBean, m_AnalysisFileBeanCollection, m_LibraryPropertyBean);
            }
            
        }
        // Reached in every mode that did not return early, including when no mode flag is set, in
        // which case nothing runs before the window closes.
        this.Window.Close();


    }


    #endregion



    #region IDataErrorInfo Members
    /// <summary>
    /// No object-level error is ever reported; all messages are per property.
    /// </summary>
    public string Error
    {
        get { return null; }
    }

    /// <summary>
    /// Bindings call this for each property. It reads the value by reflection, validates it against
    /// its data-annotation attributes, records or clears the first message in ErrorCollection, and
    /// returns the stored message or null. The name must match a public property of this class;
    /// otherwise GetProperty returns null and the GetValue call throws.
    /// </summary>
    public string this[string propertyName]
    {
        get
        {
            try
            {
                var results = new List<ValidationResult>();
                object value = this.GetType().GetProperty(propertyName).GetValue(this, null);

                var propertyContext = new ValidationContext(this, null, null);
                propertyContext.MemberName = propertyName;

                if (Validator.TryValidateProperty(value, propertyContext, results))
                {
                    if (IsTarget(propertyName))
                    {
                        ClearError(propertyName);
                    }
                }
                else
                {

                    if (IsTarget(propertyName))
                    {
                        SetError(propertyName, results.First().ErrorMessage);
                    }
                }

                // Returns the stored message rather than the fresh result, so an error recorded
                // through SetError is reported until it is cleared.
                if (ErrorCollection.ContainsKey(propertyName))
                {
                    return ErrorCollection[propertyName];
                }
                else
                {
                    return null;
                }

            }
            finally
            {
                // Runs even when validation throws, so WPF re-queries CanExecute and the OK button
                // follows the new HasError.
                CommandManager.InvalidateRequerySuggested();
            }
        }

    }

    /// <summary>
    /// Accepts every property name, so every validated property is tracked in ErrorCollection.
    /// </summary>
    private bool IsTarget(string propertyName)
    {
        return true;
    }

    /// <summary>
    /// Setting or clearing an error raises HasError so the view and the OK command can follow it.
    /// </summary>
    protected void SetError(string propertyName, string message)
    {
        ErrorCollection[propertyName] = message;
        RaisePropertyChanged("HasError");

    }

    protected void ClearError(string propertyName)
    {
        if (ErrorCollection.ContainsKey(propertyName))
        {
            ErrorCollection.Remove(propertyName);
            RaisePropertyChanged("HasError");

        }

    }

    protected void ClearErrors()
    {
        ErrorCollection.Clear();
        RaisePropertyChanged("HasError");

    }

    /// <summary>
    /// Counts toward HasError alongside ErrorCollection. A change raises both names so bindings on
    /// either refresh.
    /// </summary>
    public bool HasViewError
    {
        get { return m_HasViewError; }
        set
        {
            if (m_HasViewError == value) return;

            m_HasViewError = value;

            RaisePropertyChanged("HasViewError");
            RaisePropertyChanged("HasError");

        }
    }

    /// <summary>
    /// False only when no error is stored and there is no view error; CanSubmit returns its
    /// negation.
    /// </summary>
    public bool HasError
    {
        get { return (ErrorCollection.Count != 0) || HasViewError; }
    }

    #endregion



    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Copies the handler to a local first, so a subscriber removed between the null check and the
    /// call does not cause a null invocation.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        var handler = PropertyChanged;
        if (handler != null)
            handler(this, e);
    }
    #endregion

    
    #region Window
    /// <summary>
    /// The dialog window, closed at the end of a submit that did not return early.
    /// </summary>
    Window Window;
    #endregion


    #region Members

    #region Properties 

    private ObservableCollection<AnalysisFileBean> m_AnalysisFileBeanCollection;
    private AnalysisParametersBean m_AnalysisParametersBean;
    private ObservableCollection<string> m_FileCollection;
    private ObservableCollection<string> m_MetaboliteCollection;
    private LibraryPropertyBean m_LibraryPropertyBean;
    /// <summary>
    /// The key is a QC file's position among QC files, which is its ReferenceFileCollection
    /// position minus one; the value is its index in the analysis file collection.
    /// </summary>
    private Dictionary<int, int> m_referenceSampleCollectionToAnalysisFileBeanCollection;
    private int m_SelectedMetaboliteId;
    private int m_SelectedFileId;
    private ObservableCollection<string> m_MrmTransitions;
    private int m_TargetTransitionId;
    private int m_DefaultTargetTransitionId;
    private ObservableCollection<string> m_ReferenceFileCollection;
    private int m_SelectedReferenceId;

    #endregion

    #region File path
    private string m_OriginalLibraryFilePath;
    private string m_NewLibraryFilePath;
    #endregion

    private bool m_ReIdentificationProcessOnly;

    private bool m_HasViewError;
    /// <summary>
    /// Maps property name to its current validation message; its count drives HasError.
    /// </summary>
    private Dictionary<string, string> ErrorCollection = new Dictionary<string, string>();
    #endregion


    #region Buttons
    ICommand m_OkCommand = null;
    #endregion


}
