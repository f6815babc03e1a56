/*
 * Small numeric helpers over chromatogram points and plain value arrays: a weighted centre, the
 * extremes, the mean and a nearest-value lookup. Each is a single linear pass, and no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed class BasicMathmatics
    {
        /// <summary>
        /// Centre of the chromatogram weighted by the values at yIndex: sum(x * y) / sum(y); 0 when the values sum to 0
        /// </summary>
        public double Gravity(List<double[]> chromatogram, int xIndex, int yIndex)
        {
            var sum = 0.0;
            var weightedSum = 0.0;
            for (var i = 0; i < chromatogram.Count; i++)
            {
                sum += chromatogram[i][yIndex];
                weightedSum += chromatogram[i][xIndex] * chromatogram[i][yIndex];
            }
            // This guards the division. Weights that cancel to zero, such as +5 and -5, also
            // return 0 rather than a centre.
            if (sum == 0)
            {
                return 0;
            }
            return weightedSum / sum;
        }

        public double Max(double[] values)
        {
            // The first element seeds the maximum, so an empty array throws instead of returning a
            // value.
            var max = values[0];
            for (var i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                {
                    max = values[i];
                }
            }
            return max;
        }

        public double Min(double[] values)
        {
            // As in Max, an empty array throws here.
            var min = values[0];
            for (var i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                }
            }
            return min;
        }

        public double Mean(double[] values)
        {
            var sum = 0.0;
            for (var i = 0; i < values.Length; i++)
            {
                sum += values[i];
            }
            // An empty array gives 0.0 / 0, which is NaN in double arithmetic.
            return sum / values.Length;
        }

        /// <summary>
        /// Index of the value nearest to the target; the first one on a tie
        /// </summary>
        public int GetNearestIndex(double[] values, double target)
        {
            // The search starts at index 0, so an empty array returns 0. The strict less-than
            // keeps the earlier index on ties: values {1, 3} with target 2 give 0.
            var nearestIndex = 0;
            for (var i = 1; i < values.Length; i++)
            {
                if (Math.Abs(values[i] - target) < Math.Abs(values[nearestIndex] - target))
                {
                    nearestIndex = i;
                }
            }
            return nearestIndex;
        }
    }
}
