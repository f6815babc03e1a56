using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// How the chromatograms of the analysis files are found
    /// </summary>
    public sealed class ProjectPropertyBean
    {
        /// <summary>
        /// A new project sets these four flags from one combo-box index, so at most one is true;
        /// the targeted run falls back to the mzML spectrum or RDAM function path when none fits.
        /// </summary>
        public bool UseTransitionKeys { get; set; }
        public bool UseChromatogramIndexes { get; set; }
        public bool UseSpectrumData { get; set; }
        public bool UseMetaboliteNameKeys { get; set; }
        /// <summary>
        /// The window keeps this dictionary across projects only through this bean; a new project
        /// starts with an empty one.
        /// </summary>
        public Dictionary<int, SwathExperimentBean> SwathExperimentDictionary { get; set; } = new Dictionary<int, SwathExperimentBean>();
    }

    /// <summary>
    /// One experiment of the acquisition cycle of a spectrum file
    /// </summary>
    public sealed class SwathExperimentBean
    {
        public MsType MsType { get; set; }
        public float StartMz { get; set; }
        public float EndMz { get; set; }
    }

    /// <summary>
    /// Chromatograms and transitions of the mzML files of a project
    /// </summary>
    public sealed class MzmlPropertyBean
    {
        /// <summary>
        /// Both dictionaries start empty, so a lookup before the project is built finds nothing
        /// rather than failing on null.
        /// </summary>
        public Dictionary<string, int> MzmlFilePathDictionary { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> TransitionChromatogramIndexDictionary { get; set; } = new Dictionary<string, int>();
        public ObservableCollection<MzmlTransitionBean> MzMLPropertyBeanCollection { get; set; } = new ObservableCollection<MzmlTransitionBean>();
    }

    /// <summary>
    /// One chromatogram of the mzML files
    /// </summary>
    public sealed class MzmlTransitionBean
    {
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }
        public int ChromatogramIndex { get; set; }
    }

    /// <summary>
    /// Measurements and functions of the RDAM files of a project
    /// </summary>
    public sealed class RdamPropertyBean
    {
        public Dictionary<string, int> RdamFilePathDictionary { get; set; } = new Dictionary<string, int>();
        public ObservableCollection<RdamFileContentBean> RdamFileContentBeanCollection { get; set; } = new ObservableCollection<RdamFileContentBean>();
        public Dictionary<string, int> TransitionFunctionDictionary { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> MetaboliteTransitionFunctionDictionary { get; set; } = new Dictionary<string, int>();
        public ObservableCollection<RdamFunctionElementBean> RdamFunctionElementCollection { get; set; } = new ObservableCollection<RdamFunctionElementBean>();
    }

    /// <summary>
    /// The measurements of one RDAM file
    /// </summary>
    public sealed class RdamFileContentBean
    {
        /// <summary>
        /// One bean per RDAM file in the collection of RdamPropertyBean.
        /// </summary>
        public Dictionary<int, int> FileIdMeasurementIdDictionary { get; set; } = new Dictionary<int, int>();
    }

    /// <summary>
    /// One function (transition) of the RDAM files
    /// </summary>
    public sealed class RdamFunctionElementBean
    {
        public int FunctionId { get; set; }
        public float PrecursorMz { get; set; }
        public float ProductMz { get; set; }
    }
}
