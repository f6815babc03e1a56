using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class StatisticsMathematics
    {
        public PrincipalComponentAnalysisResult PrincipalComponentAnalysis(double[,] dataMatrix, ObservableCollection<string> sampleNames,
            ObservableCollection<string> variableNames, ObservableCollection<SolidColorBrush> sampleBrushes, int componentCount, int normalizingMethod, int scalingMethod)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Scores, loadings and explained variance of a principal component analysis
    /// </summary>
    public sealed class PrincipalComponentAnalysisResult
    {
        public double[,] ScoreMatrix { get; set; }
        public double[,] LoadingMatrix { get; set; }
        public double[] ContributionCollection { get; set; }
        public ObservableCollection<string> SampleNameCollection { get; set; }
        public ObservableCollection<string> VariableNameCollection { get; set; }
        public ObservableCollection<SolidColorBrush> SampleBrushCollection { get; set; }
    }
}
