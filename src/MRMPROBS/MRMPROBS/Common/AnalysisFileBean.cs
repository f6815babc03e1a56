using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// An analysis file of the project with its results
    /// </summary>
    public sealed class AnalysisFileBean
    {
        public AnalysisFilePropertyBean Information { get; set; } = new AnalysisFilePropertyBean();

        /// <summary>
        /// Targeted results, one per library metabolite
        /// </summary>
        public ObservableCollection<ChromatogramQuantitativeInformationBean> AnalysisResult { get; set; } = new ObservableCollection<ChromatogramQuantitativeInformationBean>();

        /// <summary>
        /// Offline results, one per transition
        /// </summary>
        public ObservableCollection<DifferencialAnalysisQuantitativeInformationBean> AnalysisFileIncludedChromatogram { get; set; } = new ObservableCollection<DifferencialAnalysisQuantitativeInformationBean>();
    }

    public sealed class AnalysisFilePropertyBean
    {
        public string AnalysisFileName { get; set; }
        public int AnalysisFileID { get; set; }
        public string AnalysisFilePath { get; set; }
        public AnalysisFileType AnalysisFileType { get; set; }
        public string AnalysisFileClass { get; set; }
        /// <summary>
        /// One-based: CreateAnalysisFile sets it to the file ID plus one, so file 0 has order 1.
        /// </summary>
        public int AnalysisFileAnalyticalOrder { get; set; }
        /// <summary>
        /// A new file takes part in the analysis until it is excluded.
        /// </summary>
        public bool AnalysisFileIncluded { get; set; } = true;
    }
}
