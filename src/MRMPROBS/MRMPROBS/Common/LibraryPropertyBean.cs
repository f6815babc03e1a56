/*
 * Holds the project's library: one entry per metabolite, each with per-transition collections.
 * ReadLibraryFile appends one item to the transition, amplitude ratio and filter collections for
 * each library line, so index j refers to the same transition in all three. CreateMzmlProject then
 * adds a chromatogram index for each transition, in the same order. The lookup tables behind the
 * get methods are private fields. The JSON project file stores only public properties, so these
 * tables are not saved with a project.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// The library of the project: its metabolites with their MRM transitions
    /// </summary>
    public sealed class LibraryPropertyBean
    {
        /// <summary>
        /// The getters return these live objects, so changes made by a caller are seen by every
        /// other caller.
        /// </summary>
        private List<string> subClasses = new List<string>();
        private Dictionary<int, string> classTags = new Dictionary<int, string>();
        private Dictionary<int, string> metaboliteIndex = new Dictionary<int, string>();
        private Dictionary<string, int> metaboliteId = new Dictionary<string, int>();

        public string LibraryFilePath { get; set; }
        public ObservableCollection<LibraryMetaboliteMrmTransitionsInformationBean> LibraryMetaboliteMrmTransitionsInformationCollection { get; set; } = new ObservableCollection<LibraryMetaboliteMrmTransitionsInformationBean>();

        /// <summary>
        /// The file whose chromatograms made the library (library from one reference file)
        /// </summary>
        public AnalysisFileBean ReferenceAnalysisFileBean { get; set; }
        public List<MolecularFormulaInformationBean> MolecularFormulaInformationBeanCollection { get; set; } = new List<MolecularFormulaInformationBean>();
        public bool ImaOption { get; set; }

        public List<string> getSubClasses()
        {
            return subClasses;
        }

        public Dictionary<int, string> getClassTags()
        {
            return classTags;
        }

        public Dictionary<int, string> getMetaboliteIndex()
        {
            return metaboliteIndex;
        }

        public Dictionary<string, int> getMetaboliteId()
        {
            return metaboliteId;
        }
    }

    public sealed class LibraryMetaboliteMrmTransitionsInformationBean
    {
        public string MetaboliteName { get; set; }
        /// <summary>
        /// ReadLibraryFile sets this to the metabolite's position in the collection when it is
        /// read.
        /// </summary>
        public int MetaboliteID { get; set; }
        public float RetentionTime { get; set; }
        /// <summary>
        /// Stays -1 until a transition with amplitude ratio 100 is read. ReadLibraryFile falls back
        /// to 0 if there is none.
        /// </summary>
        public int TargetTransitionIndex { get; set; } = -1;
        public string TargetTransition { get; set; }
        public ObservableCollection<MrmTransitionBean> MrmTransitionCollection { get; set; } = new ObservableCollection<MrmTransitionBean>();
        public ObservableCollection<MrmChromatogramFilterInformationBean> MrmChromatogramFilterInformationCollection { get; set; } = new ObservableCollection<MrmChromatogramFilterInformationBean>();

        /// <summary>
        /// Peak-top intensity of each transition in percent of the target transition
        /// </summary>
        public ObservableCollection<float> AmplitudeRatioCollection { get; set; } = new ObservableCollection<float>();
        /// <summary>
        /// For each transition, the index of the nearest mzML chromatogram, or -1 if the project
        /// had no chromatograms to match against.
        /// </summary>
        public ObservableCollection<int> ChromatogramIndexCollection { get; set; } = new ObservableCollection<int>();
        /// <summary>
        /// -1 means no internal standard. Otherwise it is the index of the standard's metabolite in
        /// the library collection.
        /// </summary>
        public int InternalStandardID { get; set; } = -1;
        public bool Included { get; set; } = true;
    }

    public sealed class MrmTransitionBean
    {
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }
    }

    /// <summary>
    /// Retention-time window, m/z tolerances and extraction type of a transition
    /// </summary>
    public sealed class MrmChromatogramFilterInformationBean
    {
        /// <summary>
        /// With the extreme float defaults, a transition whose library line gives no RT window is
        /// not limited by one.
        /// </summary>
        public float BorderMinimum { get; set; } = float.MinValue;
        public float BorderMaximum { get; set; } = float.MaxValue;
        /// <summary>
        /// When the library line leaves them out, both tolerances stay 0.
        /// </summary>
        public float Ms1Tolerance { get; set; }
        public float Ms2Tolerance { get; set; }

        /// <summary>
        /// 1: the precursor in the MS1 scan, 2: the product in the SWATH window of the precursor
        /// </summary>
        public int ExtractionType { get; set; }
        /// <summary>
        /// Null when the library line has no class column. Empty when the column is present but
        /// blank.
        /// </summary>
        public string MetaboliteClass { get; set; }
    }

    public sealed class MolecularFormulaInformationBean
    {
        public string MetaboliteName { get; set; }
        public string MolecularFormula { get; set; }
    }
}
