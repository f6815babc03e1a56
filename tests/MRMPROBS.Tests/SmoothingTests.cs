/*
 * Tests the chromatogram smoothing filters and a few numeric helpers on small hand-made inputs
 * whose results can be worked out by hand. Each smoothing test builds rows with Chromatogram, runs
 * a filter with a half-width and compares only column 3 through Intensities. The last smoothing
 * test checks every filter at once: columns 0 to 2 must survive, new row arrays must come back,
 * the input must stay untouched, and short input must pass through unchanged.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public sealed class SmoothingTests
    {
        private readonly Smoothing smoothing = new Smoothing();

        /// <summary>
        /// Builds one four-value row per intensity: the index, 0.5 + 0.1·index, a constant 300 and
        /// the intensity in column 3, so smoothing should change only column 3.
        /// </summary>
        private static List<double[]> Chromatogram(params double[] intensities)
        {
            var chromatogram = new List<double[]>();
            for (var i = 0; i < intensities.Length; i++)
            {
                chromatogram.Add(new double[] { i, 0.5 + 0.1 * i, 300, intensities[i] });
            }
            return chromatogram;
        }

        /// <summary>
        /// Rounding to 9 decimals lets exact array equality hold despite floating-point error in
        /// the filters' sums.
        /// </summary>
        private static double[] Intensities(List<double[]> chromatogram)
        {
            var intensities = new double[chromatogram.Count];
            for (var i = 0; i < chromatogram.Count; i++)
            {
                intensities[i] = Math.Round(chromatogram[i][3], 9);
            }
            return intensities;
        }

        [Fact]
        public void SimpleMovingAverageSpreadsASpikeOverTheWindow()
        {
            // With half-width 1 the spike 9 is shared over three points, giving 3 at indices 2 to
            // 4; at the ends only existing points count, so index 0 is (6 + 0) / 2 = 3 and index 1
            // is (6 + 0 + 0) / 3 = 2.
            Assert.Equal(new double[] { 0, 0, 3, 3, 3, 0, 0 }, Intensities(smoothing.SimpleMovingAverage(Chromatogram(0, 0, 0, 9, 0, 0, 0), 1)));
            Assert.Equal(new double[] { 3, 2, 0 }, Intensities(smoothing.SimpleMovingAverage(Chromatogram(6, 0, 0), 1)));
        }

        [Fact]
        public void LinearWeightedMovingAverageWeighsTheCentreMost()
        {
            // Weights 1, 2, 1 summing to 4 turn the centre 8 into 8·2/4 = 4 and each neighbour
            // into 8·1/4 = 2.
            Assert.Equal(new double[] { 0, 2, 4, 2, 0 }, Intensities(smoothing.LinearWeightedMovingAverage(Chromatogram(0, 0, 8, 0, 0), 1)));
        }

        [Fact]
        public void BinomialFilterUsesBinomialWeights()
        {
            // Half-width 2 gives weights 1, 4, 6, 4, 1 summing to 16, so a spike of 16 comes out
            // as the weights themselves.
            Assert.Equal(new double[] { 0, 0, 1, 4, 6, 4, 1, 0, 0 }, Intensities(smoothing.BinomialFilter(Chromatogram(0, 0, 0, 0, 16, 0, 0, 0, 0), 2)));
        }

        [Fact]
        public void SavitzkyGolayKeepsAStraightLineToTheEndsAndLowersAPeak()
        {
            Assert.Equal(new double[] { 2, 5, 8, 11, 14, 17 }, Intensities(smoothing.SavitzkyGolayFilter(Chromatogram(2, 5, 8, 11, 14, 17), 2)));
            // 17 is 35 times the five-point quadratic centre weight 17/35.
            Assert.Equal(17, smoothing.SavitzkyGolayFilter(Chromatogram(0, 0, 35, 0, 0), 2)[2][3], 9);
        }

        [Fact]
        public void LoessKeepsAParabolaWhereLowessSmoothsIt()
        {
            var parabola = Chromatogram(16, 9, 4, 1, 0, 1, 4, 9, 16);
            Assert.Equal(new double[] { 16, 9, 4, 1, 0, 1, 4, 9, 16 }, Intensities(smoothing.LoessFilter(parabola, 2)));
            Assert.Equal(18.75775, smoothing.LoessFilter(Chromatogram(0, 0, 35, 0, 0), 2)[2][3], 5);
            var lowess = smoothing.LowessFilter(parabola, 2);
            Assert.True(lowess[4][3] > 0.5 && lowess[4][3] < 2);
            Assert.Equal(new double[] { 2, 5, 8, 11, 14 }, Intensities(smoothing.LowessFilter(Chromatogram(2, 5, 8, 11, 14), 2)));
        }

        [Fact]
        public void EveryFilterKeepsPointsAndInputAndCopesWithShortInput()
        {
            var filters = new List<Func<List<double[]>, int, List<double[]>>>
            {
                smoothing.SimpleMovingAverage, smoothing.LinearWeightedMovingAverage, smoothing.SavitzkyGolayFilter,
                smoothing.BinomialFilter, smoothing.LowessFilter, smoothing.LoessFilter
            };
            foreach (var filter in filters)
            {
                var input = Chromatogram(1, 7, 2, 9, 4);
                var smoothed = filter(input, 2);
                Assert.Equal(5, smoothed.Count);
                // Row 3 must still hold index 3, 0.5 + 0.1·3 = 0.8 (rounded, since that sum is not
                // exact in binary) and 300.
                Assert.Equal(new double[] { 3, 0.8, 300 }, new[] { smoothed[3][0], Math.Round(smoothed[3][1], 9), smoothed[3][2] });
                Assert.NotSame(input[3], smoothed[3]);
                Assert.Equal(9, input[3][3]);
                // Half-width 0 must be the identity, and one or two points with half-width 3 must
                // come back unchanged rather than fail.
                Assert.Equal(new double[] { 1, 7, 2, 9, 4 }, Intensities(filter(input, 0)));
                Assert.Equal(new double[] { 6 }, Intensities(filter(Chromatogram(6), 3)));
                Assert.Equal(new double[] { 5, 5 }, Intensities(filter(Chromatogram(5, 5), 3)));
            }
        }
    }

    public sealed class BasicMathmaticsTests
    {
        private readonly BasicMathmatics mathematics = new BasicMathmatics();

        [Fact]
        public void GravityIsTheIntensityWeightedCentre()
        {
            var chromatogram = new List<double[]> { new double[] { 0, 1, 0, 1 }, new double[] { 1, 2, 0, 3 }, new double[] { 2, 4, 0, 0 } };
            // 1.75 is column 1 weighted by column 3: (1·1 + 2·3 + 4·0) / (1 + 3 + 0) = 7/4.
            Assert.Equal(1.75, mathematics.Gravity(chromatogram, 1, 3), 9);
        }

        [Fact]
        public void GravityOfAnAllZeroChromatogramIsZero()
        {
            // With every weight zero, Gravity must return 0 instead of the NaN a plain division
            // would give.
            Assert.Equal(0, mathematics.Gravity(new List<double[]> { new double[] { 0, 5, 0, 0 }, new double[] { 1, 6, 0, 0 } }, 1, 3));
        }

        [Fact]
        public void NearestIndexAndExtremes()
        {
            var values = new[] { 4.0, 9.0, 1.0, 6.5 };
            // Distances to 6.0 are 2, 3, 5 and 0.5, so index 3 is nearest; the mean is 20.5 / 4 =
            // 5.125.
            Assert.Equal(3, mathematics.GetNearestIndex(values, 6.0));
            Assert.Equal(9.0, mathematics.Max(values));
            Assert.Equal(1.0, mathematics.Min(values));
            Assert.Equal(5.125, mathematics.Mean(values));
        }
    }
}
