/*
 * Runs a principal component analysis on a copy of a samples-by-variables matrix. The copy may
 * first have each row divided by its sum. Each column is then centered and, if asked, scaled.
 * Components are taken one at a time by NIPALS power iteration, and each one is subtracted from
 * the working matrix before the next is sought. The result holds scores, loadings and each
 * component's share of the total sum of squares. The overload with names and brushes attaches
 * those collections for plotting and leaves the numbers unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class StatisticsMathematics
    {
        /// <summary>
        /// Principal component analysis of samples (rows) by variables (columns), with names and sample colors for the plot
        /// </summary>
        public PrincipalComponentAnalysisResult PrincipalComponentAnalysis(double[,] dataMatrix, ObservableCollection<string> sampleNames,
            ObservableCollection<string> variableNames, ObservableCollection<SolidColorBrush> sampleBrushes, int componentCount, int normalizingMethod, int scalingMethod)
        {
            // The numbers come from the core overload; the three collections are attached to the
            // result by reference, as given.
            var result = PrincipalComponentAnalysis(dataMatrix, componentCount, normalizingMethod, scalingMethod);
            result.SampleNameCollection = sampleNames;
            result.VariableNameCollection = variableNames;
            result.SampleBrushCollection = sampleBrushes;
            return result;
        }

        /// <summary>
        /// NIPALS principal component analysis.
        /// normalizingMethod: 0 none, 1 each sample divided by its sum; scalingMethod: 0 mean centering, 1 auto scaling, 2 Pareto scaling.
        /// The sign of each component makes its largest loading positive.
        /// </summary>
        public PrincipalComponentAnalysisResult PrincipalComponentAnalysis(double[,] dataMatrix, int componentCount, int normalizingMethod, int scalingMethod)
        {
            var rowCount = dataMatrix.GetLength(0);
            var columnCount = dataMatrix.GetLength(1);
            // Every later step changes the matrix in place, so working on a copy leaves the
            // caller's array untouched.
            var matrix = (double[,])dataMatrix.Clone();
            if (normalizingMethod == 1)
            {
                for (var i = 0; i < rowCount; i++)
                {
                    var sum = 0.0;
                    for (var j = 0; j < columnCount; j++)
                    {
                        sum += matrix[i, j];
                    }
                    // A row whose sum is zero is left as it is, which avoids division by zero; a
                    // row [2, 3, 5] with sum 10 becomes [0.2, 0.3, 0.5].
                    if (sum != 0.0)
                    {
                        for (var j = 0; j < columnCount; j++)
                        {
                            matrix[i, j] /= sum;
                        }
                    }
                }
            }
            var totalSquares = 0.0;
            for (var j = 0; j < columnCount; j++)
            {
                var mean = 0.0;
                for (var i = 0; i < rowCount; i++)
                {
                    mean += matrix[i, j] / rowCount;
                }
                var squares = 0.0;
                for (var i = 0; i < rowCount; i++)
                {
                    matrix[i, j] -= mean;
                    squares += matrix[i, j] * matrix[i, j];
                }
                // This is the sample standard deviation, dividing by n - 1; a single row gives 0.
                var deviation = rowCount > 1 ? Math.Sqrt(squares / (rowCount - 1)) : 0.0;
                var scale = 1.0;
                if (scalingMethod == 1)
                {
                    scale = deviation;
                }
                else if (scalingMethod == 2)
                {
                    // Pareto scaling divides by the square root of the deviation, so a deviation
                    // of 4 gives a divisor of 2.
                    scale = Math.Sqrt(deviation);
                }
                // The scale is zero only when the deviation is zero, and then the centered column
                // is already all zeros. So totalSquares still equals the sum of squares of the
                // whole prepared matrix.
                if (scale > 0.0)
                {
                    for (var i = 0; i < rowCount; i++)
                    {
                        matrix[i, j] /= scale;
                        totalSquares += matrix[i, j] * matrix[i, j];
                    }
                }
            }

            // The count is clamped to between 1 and min(rows, columns); 10 samples by 4 variables
            // with 6 requested gives 4.
            var maxCount = Math.Max(1, Math.Min(rowCount, columnCount));
            if (componentCount > maxCount)
            {
                componentCount = maxCount;
            }
            if (componentCount < 1)
            {
                componentCount = 1;
            }
            // These arrays are sized for the clamped count, so any component skipped by the early
            // break below stays all zeros.
            var scores = new double[rowCount, componentCount];
            var loadings = new double[columnCount, componentCount];
            var contributions = new double[componentCount];
            for (var component = 0; component < componentCount; component++)
            {
                // start from the column with the largest remaining sum of squares
                var startColumn = -1;
                var startSquares = 0.0;
                for (var j = 0; j < columnCount; j++)
                {
                    var squares = 0.0;
                    for (var i = 0; i < rowCount; i++)
                    {
                        squares += matrix[i, j] * matrix[i, j];
                    }
                    if (squares > startSquares)
                    {
                        startColumn = j;
                        startSquares = squares;
                    }
                }
                // Stops when no column has any residual left, or when the largest residual is
                // negligible against the original total.
                if (startColumn < 0 || startSquares <= 1e-20 * totalSquares)
                {
                    break;
                }
                var t = new double[rowCount];
                var p = new double[columnCount];
                for (var i = 0; i < rowCount; i++)
                {
                    t[i] = matrix[i, startColumn];
                }
                // Each round sets p to X^T t scaled to unit length, then t to X p. It stops once
                // the squared change in t is tiny relative to t's squared length, or after 1000
                // rounds.
                for (var iteration = 0; iteration < 1000; iteration++)
                {
                    var norm = 0.0;
                    for (var j = 0; j < columnCount; j++)
                    {
                        p[j] = 0.0;
                        for (var i = 0; i < rowCount; i++)
                        {
                            p[j] += matrix[i, j] * t[i];
                        }
                        norm += p[j] * p[j];
                    }
                    norm = Math.Sqrt(norm);
                    for (var j = 0; j < columnCount; j++)
                    {
                        p[j] /= norm;
                    }
                    var difference = 0.0;
                    var length = 0.0;
                    for (var i = 0; i < rowCount; i++)
                    {
                        var value = 0.0;
                        for (var j = 0; j < columnCount; j++)
                        {
                            value += matrix[i, j] * p[j];
                        }
                        difference += (value - t[i]) * (value - t[i]);
                        length += value * value;
                        t[i] = value;
                    }
                    if (difference <= 1e-20 * length)
                    {
                        break;
                    }
                }

                // Finds the loading with the largest absolute value, keeping the first one on
                // ties. If that loading is negative, scores and loadings are both flipped, so p =
                // [0.3, -0.8, 0.5] is stored as [-0.3, 0.8, -0.5].
                var largest = 0;
                for (var j = 1; j < columnCount; j++)
                {
                    if (Math.Abs(p[j]) > Math.Abs(p[largest]))
                    {
                        largest = j;
                    }
                }
                var sign = p[largest] < 0.0 ? -1.0 : 1.0;
                var scoreSquares = 0.0;
                for (var i = 0; i < rowCount; i++)
                {
                    scores[i, component] = sign * t[i];
                    // The unsigned t is used here because squaring makes the sign irrelevant.
                    scoreSquares += t[i] * t[i];
                    for (var j = 0; j < columnCount; j++)
                    {
                        // Deflation removes the rank-one part t p^T, with the signs as computed,
                        // so the next component is found in what remains.
                        matrix[i, j] -= t[i] * p[j];
                    }
                }
                for (var j = 0; j < columnCount; j++)
                {
                    loadings[j, component] = sign * p[j];
                }
                // The share is the component's score sum of squares as a percentage of the
                // prepared total; 30 out of 120 gives 25.
                contributions[component] = scoreSquares / totalSquares * 100.0;
            }

            var result = new PrincipalComponentAnalysisResult();
            result.ScoreMatrix = scores;
            result.LoadingMatrix = loadings;
            result.ContributionCollection = contributions;
            return result;
        }
    }

    /// <summary>
    /// Scores (samples x components), loadings (variables x components) and explained variance in percent of a principal component analysis
    /// </summary>
    public sealed class PrincipalComponentAnalysisResult
    {
        /// <summary>
        /// Rows follow the input rows, and columns follow the order in which components were
        /// extracted.
        /// </summary>
        public double[,] ScoreMatrix { get; set; }
        public double[,] LoadingMatrix { get; set; }
        public double[] ContributionCollection { get; set; }
        /// <summary>
        /// These three stay null unless the overload that takes names and brushes filled them in.
        /// </summary>
        public ObservableCollection<string> SampleNameCollection { get; set; }
        public ObservableCollection<string> VariableNameCollection { get; set; }
        public ObservableCollection<SolidColorBrush> SampleBrushCollection { get; set; }
    }
}
