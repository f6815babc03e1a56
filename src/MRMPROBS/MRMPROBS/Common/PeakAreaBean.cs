/*
 * Property-only records for chromatogram peaks and per-file quantitative results; nothing here
 * computes, so every value comes from the code that fills them. PeakAreaBean keeps a peak's left
 * edge, top and right edge as scan, retention time and integer intensity, plus integer areas,
 * shape scores, normalized and aligned values, isotope links and names.
 * DetectedPeakInformationBean carries the same edge, area and score set up to SymmetryValue under
 * partly different property names. The two quantitative beans bind a file and a metabolite or
 * transition to transition data, parameters and a peak collection, and InternalStandardEntry links
 * a peak name to two ids.
 */
using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// A peak of a chromatogram with its scores and its normalized values
    /// </summary>
    public sealed class PeakAreaBean
    {
        public int PeakID { get; set; }
        public int ScanNumberAtLeftPeakEdge { get; set; }
        public float RtAtLeftPeakEdge { get; set; }
        /// <summary>
        /// Intensities at the edges and top are int, so a reading with a fraction has to be rounded
        /// or cut before it is stored.
        /// </summary>
        public int IntensityAtLeftPeakEdge { get; set; }
        public int ScanNumberAtPeakTop { get; set; }
        public float RtAtPeakTop { get; set; }
        public int IntensityAtPeakTop { get; set; }
        public int ScanNumberAtRightPeakEdge { get; set; }
        public float RtAtRightPeakEdge { get; set; }
        public int IntensityAtRightPeakEdge { get; set; }
        /// <summary>
        /// Both areas are int as well, so a sum above int.MaxValue cannot be held.
        /// </summary>
        public int AreaAboveZero { get; set; }
        public int AreaAboveBaseline { get; set; }
        public float AmplitudeOrderValue { get; set; }
        public float AmplitudeScoreValue { get; set; }
        public float PeakPureValue { get; set; }
        public float ShapenessValue { get; set; }
        public float GaussianSimilarityValue { get; set; }
        public float IdealSlopeValue { get; set; }
        public float BasePeakValue { get; set; }
        public float SymmetryValue { get; set; }
        /// <summary>
        /// Normalized and aligned values default to 0 until set, so a 0 here does not by itself
        /// mean a computed result.
        /// </summary>
        public float NormalizedAreaAboveBaseline { get; set; }
        public float NormalizedAreaAboveZero { get; set; }
        public float NormalizedIntensity { get; set; }
        public float AlignedRetentionTime { get; set; }
        public float RtSimilarityValue { get; set; }
        public float AmplitudeRatioSimilatiryValue { get; set; }
        public float PeakShapeSimilarityValue { get; set; }
        public float PeakTopDifferencialValue { get; set; }
        public float TotalScore { get; set; }
        public int IsotopeWeightNumber { get; set; }
        public float IsotopeCorrectedValue { get; set; }
        /// <summary>
        /// Isotope links default to 0 like any int property, the same value a real id of 0 would
        /// have.
        /// </summary>
        public int IsotopeParentPeakId { get; set; }
        public int IsotopeParentTransitionId { get; set; }
        public int IsotopicPeakPercentage { get; set; }
        public string AnnotatedName { get; set; }
        public string IsotopicName { get; set; }
        public bool InternalStandardChecker { get; set; }
    }

    /// <summary>
    /// A peak as peak detection finds it
    /// </summary>
    public sealed class DetectedPeakInformationBean
    {
        /// <summary>
        /// Matches PeakAreaBean up to SymmetryValue, but scan numbers are named ScanNum rather than
        /// ScanNumber and the shape score is ShapnessValue rather than ShapenessValue, so copying
        /// between the two classes has to map these names one by one.
        /// </summary>
        public int PeakID { get; set; }
        public int ScanNumAtLeftPeakEdge { get; set; }
        public float RtAtLeftPeakEdge { get; set; }
        public int IntensityAtLeftPeakEdge { get; set; }
        public int ScanNumAtPeakTop { get; set; }
        public float RtAtPeakTop { get; set; }
        public int IntensityAtPeakTop { get; set; }
        public int ScanNumAtRightPeakEdge { get; set; }
        public float RtAtRightPeakEdge { get; set; }
        public int IntensityAtRightPeakEdge { get; set; }
        public int AreaAboveZero { get; set; }
        public int AreaAboveBaseline { get; set; }
        public float AmplitudeOrderValue { get; set; }
        public float AmplitudeScoreValue { get; set; }
        public float PeakPureValue { get; set; }
        public float ShapnessValue { get; set; }
        public float GaussianSimilarityValue { get; set; }
        public float IdealSlopeValue { get; set; }
        public float BasePeakValue { get; set; }
        public float SymmetryValue { get; set; }
    }

    /// <summary>
    /// Targeted result of one metabolite in one analysis file
    /// </summary>
    public sealed class ChromatogramQuantitativeInformationBean
    {
        public string FileName { get; set; }
        public int FileId { get; set; }
        public string MetaboliteName { get; set; }
        public int MetaboliteID { get; set; }
        /// <summary>
        /// Starts empty, as does PeakAreaBeanCollection, so both can be added to at once;
        /// TargetTransitionIndex has no default other than 0.
        /// </summary>
        public ObservableCollection<MrmTransitionBean> MrmrTransitionCollection { get; set; } = new ObservableCollection<MrmTransitionBean>();
        public int TargetTransitionIndex { get; set; }
        public ChromatogramQuantitativeMode ChromatogramQuantificationMode { get; set; }
        public AnalysisParametersBean AnalysisParametersBean { get; set; }
        public ObservableCollection<PeakAreaBean> PeakAreaBeanCollection { get; set; } = new ObservableCollection<PeakAreaBean>();
        /// <summary>
        /// Both default to -1, a value no list index can take; indexing PeakAreaBeanCollection with
        /// it would throw, so readers have to test for it first.
        /// </summary>
        public int SelectedPeakIndex { get; set; } = -1;
        public int QuantificationValue { get; set; } = -1;
        /// <summary>
        /// FinalRawValue is int while NormalizedValue is double; both start at 0.
        /// </summary>
        public int FinalRawValue { get; set; }
        public double NormalizedValue { get; set; }
    }

    /// <summary>
    /// Offline result of one transition in one analysis file
    /// </summary>
    public sealed class DifferencialAnalysisQuantitativeInformationBean
    {
        public string AnalysisFileName { get; set; }
        public int AnalysisFileId { get; set; }
        public string TransitionName { get; set; }
        public int TransitionId { get; set; }
        public MrmTransitionBean MrmTransitionBean { get; set; }
        public ChromatogramQuantitativeMode AnalysisFileChromatogramQuantitativeMode { get; set; }
        public AnalysisParametersBean AnalysisParameterElemnet { get; set; }
        public ObservableCollection<PeakAreaBean> PeakAreaBeanCollection { get; set; } = new ObservableCollection<PeakAreaBean>();

        /// <summary>
        /// Analysis file whose peaks the others were aligned to
        /// </summary>
        public int AnalysisFileQuantitativeMethod { get; set; }
    }

    /// <summary>
    /// The internal standard peak chosen for one peak of the offline results
    /// </summary>
    public sealed class InternalStandardEntry
    {
        public string PeakName { get; set; }
        /// <summary>
        /// Both ids start at -1, outside any list index, and are set independently; nothing here
        /// checks that they are filled together.
        /// </summary>
        public int InternalStandardQuantitativeBeanId { get; set; } = -1;
        public int InternalStandardPeakAreaBeanId { get; set; } = -1;
    }
}
