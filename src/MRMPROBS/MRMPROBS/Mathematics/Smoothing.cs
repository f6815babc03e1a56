/*
 * Smooths the intensity column of chromatogram points with one of six filters built on two
 * engines. SimpleMovingAverage, LinearWeightedMovingAverage and BinomialFilter build a weight
 * vector for WeightedAverage. SavitzkyGolayFilter, LowessFilter and LoessFilter pass a degree and
 * a tricube flag to LocalRegression, which fills weighted normal equations per point and takes the
 * fitted centre value from SolveIntercept. Every output point comes from NewPoint, and the input
 * list is only read.
 */
using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Smoothing of the intensities (index 3) of a chromatogram; the level is the half window.
    /// Each filter returns new points { scan, rt, mz, smoothed intensity }; at the ends the window keeps only the points that exist.
    /// </summary>
    public sealed class Smoothing
    {
        public List<double[]> SimpleMovingAverage(List<double[]> chromatogram, int smoothingLevel)
        {
            // The window holds 2 * level + 1 equal weights, so level 0 returns each intensity
            // unchanged.
            var weights = new double[2 * smoothingLevel + 1];
            for (var j = 0; j < weights.Length; j++)
            {
                weights[j] = 1;
            }
            return WeightedAverage(chromatogram, smoothingLevel, weights);
        }

        public List<double[]> LinearWeightedMovingAverage(List<double[]> chromatogram, int smoothingLevel)
        {
            var weights = new double[2 * smoothingLevel + 1];
            for (var j = 0; j < weights.Length; j++)
            {
                // Triangular weights peak at the centre: level 2 gives {1, 2, 3, 2, 1}.
                weights[j] = smoothingLevel + 1 - Math.Abs(j - smoothingLevel);
            }
            return WeightedAverage(chromatogram, smoothingLevel, weights);
        }

        /// <summary>
        /// Quadratic least-squares fit over the window, evaluated at its centre
        /// </summary>
        public List<double[]> SavitzkyGolayFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            return LocalRegression(chromatogram, smoothingLevel, 2, false);
        }

        /// <summary>
        /// Weights of the binomial coefficients C(2 * level, k)
        /// </summary>
        public List<double[]> BinomialFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            var weights = new double[2 * smoothingLevel + 1];
            weights[0] = 1;
            for (var j = 1; j < weights.Length; j++)
            {
                // Pascal-row recurrence C(m, j) = C(m, j - 1) * (m - j + 1) / j with m =
                // weights.Length - 1. Level 2 gives {1, 4, 6, 4, 1}.
                weights[j] = weights[j - 1] * (weights.Length - j) / j;
            }
            return WeightedAverage(chromatogram, smoothingLevel, weights);
        }

        /// <summary>
        /// Locally weighted linear regression with tricube weights
        /// </summary>
        public List<double[]> LowessFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            return LocalRegression(chromatogram, smoothingLevel, 1, true);
        }

        /// <summary>
        /// Locally weighted quadratic regression with tricube weights
        /// </summary>
        public List<double[]> LoessFilter(List<double[]> chromatogram, int smoothingLevel)
        {
            return LocalRegression(chromatogram, smoothingLevel, 2, true);
        }

        private static List<double[]> WeightedAverage(List<double[]> chromatogram, int smoothingLevel, double[] weights)
        {
            var smoothed = new List<double[]>();
            for (var i = 0; i < chromatogram.Count; i++)
            {
                var sum = 0.0;
                var weightSum = 0.0;
                // The window is clipped to the list, and the sum is divided only by the weights
                // used, so edge points average fewer neighbours instead of padding. With
                // SimpleMovingAverage at level 2, the first point is the mean of points 0 to 2.
                for (var k = Math.Max(0, i - smoothingLevel); k <= Math.Min(chromatogram.Count - 1, i + smoothingLevel); k++)
                {
                    sum += weights[k - i + smoothingLevel] * chromatogram[k][3];
                    weightSum += weights[k - i + smoothingLevel];
                }
                smoothed.Add(NewPoint(chromatogram[i], sum / weightSum));
            }
            return smoothed;
        }

        /// <summary>
        /// Weighted least-squares polynomial over the window with the point index as x, evaluated at the centre;
        /// the degree drops when the window holds too few points
        /// </summary>
        private static List<double[]> LocalRegression(List<double[]> chromatogram, int smoothingLevel, int degree, bool tricube)
        {
            var smoothed = new List<double[]>();
            for (var i = 0; i < chromatogram.Count; i++)
            {
                var start = Math.Max(0, i - smoothingLevel);
                var end = Math.Min(chromatogram.Count - 1, i + smoothingLevel);
                // The degree is capped at the window's point count minus one. A two-point list at
                // level 2 fits a line, and a one-point list fits a constant.
                var size = Math.Min(degree, end - start) + 1;
                var matrix = new double[size, size + 1];
                for (var k = start; k <= end; k++)
                {
                    // x is the index offset from i, so the constant coefficient is the fitted
                    // value at i, and retention times play no part.
                    var x = (double)(k - i);
                    var weight = 1.0;
                    if (tricube)
                    {
                        // Scaling by level + 1 keeps the farthest window point above zero weight:
                        // at level 2 the ends get (1 - (2/3)^3)^3 ≈ 0.35, while the centre always
                        // gets 1.
                        var distance = Math.Abs(x) / (smoothingLevel + 1);
                        weight = Math.Pow(1 - distance * distance * distance, 3);
                    }
                    for (var r = 0; r < size; r++)
                    {
                        for (var c = 0; c < size; c++)
                        {
                            // This accumulates X^T W X in the first size columns and X^T W y in
                            // the last column of the augmented matrix.
                            matrix[r, c] += weight * Math.Pow(x, r + c);
                        }
                        matrix[r, size] += weight * Math.Pow(x, r) * chromatogram[k][3];
                    }
                }
                smoothed.Add(NewPoint(chromatogram[i], SolveIntercept(matrix, size)));
            }
            return smoothed;
        }

        /// <summary>
        /// Gaussian elimination with partial pivoting of the normal equations; returns the constant coefficient
        /// </summary>
        private static double SolveIntercept(double[,] matrix, int size)
        {
            for (var p = 0; p < size; p++)
            {
                // Partial pivoting picks the row with the largest entry in column p before
                // elimination, which limits rounding error from small pivots.
                var pivot = p;
                for (var r = p + 1; r < size; r++)
                {
                    if (Math.Abs(matrix[r, p]) > Math.Abs(matrix[pivot, p]))
                    {
                        pivot = r;
                    }
                }
                for (var c = 0; c <= size; c++)
                {
                    var swap = matrix[p, c];
                    matrix[p, c] = matrix[pivot, c];
                    matrix[pivot, c] = swap;
                }
                for (var r = p + 1; r < size; r++)
                {
                    var factor = matrix[r, p] / matrix[p, p];
                    for (var c = p; c <= size; c++)
                    {
                        matrix[r, c] -= factor * matrix[p, c];
                    }
                }
            }
            var coefficients = new double[size];
            // Back substitution runs from the last row. Only coefficient 0 is returned, because x
            // is 0 at the centre point.
            for (var r = size - 1; r >= 0; r--)
            {
                var value = matrix[r, size];
                for (var c = r + 1; c < size; c++)
                {
                    value -= matrix[r, c] * coefficients[c];
                }
                coefficients[r] = value / matrix[r, r];
            }
            return coefficients[0];
        }

        private static double[] NewPoint(double[] point, double intensity)
        {
            // Each point needs at least four entries, and anything beyond index 3 is not carried
            // over.
            return new double[] { point[0], point[1], point[2], intensity };
        }
    }
}
