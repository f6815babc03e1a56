/*
 * Plain data holders that carry chromatograms to a view, with no logic beyond copying constructor
 * arguments into settable properties. A ChromatogramBean is one drawable trace: visibility, brush,
 * thickness, the precursor and product m/z pair, its points as double arrays and its peaks.
 * ChromatogramMrmViewModel groups such beans with display modes and metabolite and file
 * identifiers. ChromatogramDifferencialAnalysisViewModel pairs one target bean with a collection
 * of other beans and a string-to-brush map. ChromatogramResultSet carries the analysis mode and
 * chromatogram kind with either a collection of the first view model type or a single instance of
 * the second.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// One chromatogram line of the chromatogram view
    /// </summary>
    public sealed class ChromatogramBean
    {
        /// <summary>
        /// Sets the display settings, the m/z pair and both collections; FileName stays null and
        /// FileId 0, so the longer overload is needed when the trace must be tied to a file.
        /// </summary>
        public ChromatogramBean(bool isVisible, SolidColorBrush displayBrush, double lineThickness, float precursorMz, float productMz,
            ObservableCollection<double[]> chromatogramDataPointCollection, ObservableCollection<PeakAreaBean> peakAreaBeanCollection)
        {
            IsVisible = isVisible;
            DisplayBrush = displayBrush;
            LineThickness = lineThickness;
            PrecursorMz = precursorMz;
            ProductMz = productMz;
            ChromatogramDataPointCollection = chromatogramDataPointCollection;
            PeakAreaBeanCollection = peakAreaBeanCollection;
        }

        /// <summary>
        /// Runs the shorter constructor first, then adds the file name and id; the collections
        /// passed in are kept by reference, not copied.
        /// </summary>
        public ChromatogramBean(bool isVisible, SolidColorBrush displayBrush, double lineThickness, float precursorMz, float productMz, string fileName, int fileId,
            ObservableCollection<double[]> chromatogramDataPointCollection, ObservableCollection<PeakAreaBean> peakAreaBeanCollection)
            : this(isVisible, displayBrush, lineThickness, precursorMz, productMz, chromatogramDataPointCollection, peakAreaBeanCollection)
        {
            FileName = fileName;
            FileId = fileId;
        }

        public bool IsVisible { get; set; }
        public SolidColorBrush DisplayBrush { get; set; }
        public double LineThickness { get; set; }
        /// <summary>
        /// Both m/z values are held as float, so a double must be cast to be assigned, which rounds
        /// it to single precision.
        /// </summary>
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }
        public string FileName { get; set; }
        public int FileId { get; set; }

        /// <summary>
        /// Points { scan, retention time, m/z, intensity }
        /// </summary>
        public ObservableCollection<double[]> ChromatogramDataPointCollection { get; set; }
        /// <summary>
        /// Peaks of this trace; the bean keeps the caller's collection, so changes made through
        /// either reference are seen by both.
        /// </summary>
        public ObservableCollection<PeakAreaBean> PeakAreaBeanCollection { get; set; }
    }

    /// <summary>
    /// What the chromatogram view shows: targeted view models or one offline view model
    /// </summary>
    public sealed class ChromatogramResultSet
    {
        public AnalysisMode AnalysisMode { get; set; }
        public ChromatogramKind ChromatogramKind { get; set; }
        /// <summary>
        /// Starts as an empty collection so it can be added to without a null check; ViewModel
        /// below has no default and stays null until set.
        /// </summary>
        public ObservableCollection<ChromatogramMrmViewModel> ChromatogramViewModelCollection { get; set; } = new ObservableCollection<ChromatogramMrmViewModel>();
        public ChromatogramDifferencialAnalysisViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// The transitions of one metabolite in one analysis file
    /// </summary>
    public sealed class ChromatogramMrmViewModel
    {
        /// <summary>
        /// Copies all nineteen arguments to the properties without checks; TargetTransitionIndex
        /// and SelectedPeakIndex are not compared with the size of chromatogramBeanCollection, and
        /// both collections are stored by reference.
        /// </summary>
        public ChromatogramMrmViewModel(ObservableCollection<ChromatogramBean> chromatogramBeanCollection, ChromatogramEditMode editMode, ChromatogramDisplayLabel displayLabel,
            ChromatogramQuantitativeMode quantitativeMode, ChromatogramIntensityMode intensityMode, int targetTransitionIndex, int selectedPeakIndex, string graphTitle,
            int graphId, string fileType, string fileClass, string fileName, string metaboliteName, int fileId, int metaboliteId, float retentionTime,
            ObservableCollection<float> amplitudeRatioCollection, float rtTolerance, float amplitudeTolerance)
        {
            ChromatogramBeanCollection = chromatogramBeanCollection;
            EditMode = editMode;
            DisplayLabel = displayLabel;
            QuantitativeMode = quantitativeMode;
            IntensityMode = intensityMode;
            TargetTransitionIndex = targetTransitionIndex;
            SelectedPeakIndex = selectedPeakIndex;
            GraphTitle = graphTitle;
            GraphId = graphId;
            FileType = fileType;
            FileClass = fileClass;
            FileName = fileName;
            MetaboliteName = metaboliteName;
            FileId = fileId;
            MetaboliteId = metaboliteId;
            RetentionTime = retentionTime;
            AmplitudeRatioCollection = amplitudeRatioCollection;
            RtTolerance = rtTolerance;
            AmplitudeTolerance = amplitudeTolerance;
        }

        public ObservableCollection<ChromatogramBean> ChromatogramBeanCollection { get; set; }
        public ChromatogramEditMode EditMode { get; set; }
        public ChromatogramDisplayLabel DisplayLabel { get; set; }
        public ChromatogramQuantitativeMode QuantitativeMode { get; set; }
        public ChromatogramIntensityMode IntensityMode { get; set; }
        public int TargetTransitionIndex { get; set; }
        public int SelectedPeakIndex { get; set; }
        public string GraphTitle { get; set; }
        public int GraphId { get; set; }
        public string FileType { get; set; }
        public string FileClass { get; set; }
        public string FileName { get; set; }
        public string MetaboliteName { get; set; }
        public int FileId { get; set; }
        public int MetaboliteId { get; set; }
        public float RetentionTime { get; set; }
        /// <summary>
        /// Kept by reference as passed; nothing here ties its length to the number of beans in
        /// ChromatogramBeanCollection.
        /// </summary>
        public ObservableCollection<float> AmplitudeRatioCollection { get; set; }
        public float RtTolerance { get; set; }
        public float AmplitudeTolerance { get; set; }
    }

    /// <summary>
    /// One transition of the offline results: the chromatogram of the reference file and those of the other files
    /// </summary>
    public sealed class ChromatogramDifferencialAnalysisViewModel
    {
        /// <summary>
        /// Copies the fifteen arguments unchanged; the single target bean is kept apart from the
        /// collection of other beans, and the brush dictionary is the caller's object rather than a
        /// copy.
        /// </summary>
        public ChromatogramDifferencialAnalysisViewModel(ChromatogramBean targetChromatogramBean, ObservableCollection<ChromatogramBean> referenceChromatogramBeanCollection,
            Dictionary<string, SolidColorBrush> classBrushDictionary, ChromatogramEditMode editMode, ChromatogramDisplayLabel displayLabel, string graphTitle,
            ChromatogramIntensityMode intensityMode, int selectedPeakIndex, string targetKind, string transitionName, string fileName, int transitionId, int fileId,
            float retentionTime, float rtTolerance)
        {
            TargetChromatogramBean = targetChromatogramBean;
            ReferenceChromatogramBeanCollection = referenceChromatogramBeanCollection;
            ClassBrushDictionary = classBrushDictionary;
            EditMode = editMode;
            DisplayLabel = displayLabel;
            GraphTitle = graphTitle;
            IntensityMode = intensityMode;
            SelectedPeakIndex = selectedPeakIndex;
            TargetKind = targetKind;
            TransitionName = transitionName;
            FileName = fileName;
            TransitionId = transitionId;
            FileId = fileId;
            RetentionTime = retentionTime;
            RtTolerance = rtTolerance;
        }

        public ChromatogramBean TargetChromatogramBean { get; set; }
        public ObservableCollection<ChromatogramBean> ReferenceChromatogramBeanCollection { get; set; }
        /// <summary>
        /// Keyed by string; because the dictionary object is shared with the caller, entries added
        /// elsewhere also show up here.
        /// </summary>
        public Dictionary<string, SolidColorBrush> ClassBrushDictionary { get; set; }
        public ChromatogramEditMode EditMode { get; set; }
        public ChromatogramDisplayLabel DisplayLabel { get; set; }
        public string GraphTitle { get; set; }
        public ChromatogramIntensityMode IntensityMode { get; set; }
        /// <summary>
        /// Kept as given; nothing here checks it against the peak count of TargetChromatogramBean.
        /// </summary>
        public int SelectedPeakIndex { get; set; }
        public string TargetKind { get; set; }
        public string TransitionName { get; set; }
        public string FileName { get; set; }
        public int TransitionId { get; set; }
        public int FileId { get; set; }
        public float RetentionTime { get; set; }
        public float RtTolerance { get; set; }
    }
}
