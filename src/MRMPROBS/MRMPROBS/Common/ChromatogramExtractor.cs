using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// The chromatogram file store of a project
    /// </summary>
    public sealed partial class ChromatogramExtractor
    {
        public void WriteChromatogramFile(ObservableCollection<MrmTransitionBean> transitions, string filePath, List<List<double[]>> chromatograms)
        {
            throw new NotImplementedException();
        }

        public void WriteChromatograms(ObservableCollection<MrmTransitionBean> transitions, string filePath, List<List<double[]>> chromatograms)
        {
            throw new NotImplementedException();
        }

        public List<List<double[]>> ReadChromatogramFile(string filePath)
        {
            throw new NotImplementedException();
        }

        public List<List<double[]>> ReadChromatograms(string filePath)
        {
            throw new NotImplementedException();
        }

        public List<List<double[]>> ReadSmoothedChromatogram(string filePath, AnalysisParametersBean analysisParameters)
        {
            throw new NotImplementedException();
        }

        public List<List<double[]>> ReadSmoothedChromatograms(string filePath, AnalysisParametersBean analysisParameters)
        {
            throw new NotImplementedException();
        }
    }
}
