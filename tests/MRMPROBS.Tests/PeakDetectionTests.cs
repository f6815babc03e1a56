/*
 * Exercises the differential-based peak detection on synthetic chromatograms whose peaks, baseline
 * and noise are known. It checks tops, edges, areas, shape scores and amplitude ranking, and it
 * checks that flat noise, a low peak and a peak with too few points all give no result. The
 * alignment tests also use MakeChromatogram and rely on its noise being tied to the point index
 * minus the shift.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public class PeakDetectionTests
    {
        /// <summary>
        /// Gaussian peaks (sigma 4 points) on a baseline of 1000 with uniform noise of +-noise, one point each 0.01 min; the noise follows the point index minus the shift
        /// </summary>
        internal static List<double[]> MakeChromatogram(int count, int shift, double noise, int[] tops, double[] heights)
        {
            var chromatogram = new List<double[]>();
            for (var i = 0; i < count; i++)
            {
                // Integer hash of the point index minus the shift, so the noise is pseudo-random
                // yet the same on every run, and a shifted chromatogram carries the same noise at
                // the shifted point.
                var hash = (uint)(i - shift + 1000) * 0x9E3779B9u;
                hash ^= hash >> 16;
                hash *= 0x85EBCA6Bu;
                hash ^= hash >> 13;
                // The hash lies in 0 to 2^32 - 1, so hash / 2^31 - 1 lies in -1 to 1 and scales to
                // +-noise around the baseline of 1000.
                var intensity = 1000.0 + noise * (hash / 2147483648.0 - 1.0);
                for (var j = 0; j < tops.Length; j++)
                {
                    intensity += heights[j] * Math.Exp(-0.5 * Math.Pow((i - shift - tops[j]) / 4.0, 2.0));
                }
                // Column 1 is the retention time at 0.01 min a point; column 2, the m/z, stays 0.
                chromatogram.Add(new double[] { i, i * 0.01, 0.0, intensity });
            }
            return chromatogram;
        }

        private static List<DetectedPeakInformationBean> Detect(double minimumDatapoints, double minimumAmplitude, List<double[]> chromatogram)
        {
            var peaks = new PeakDetection().GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(minimumDatapoints, minimumAmplitude,
                4, 2, 2, chromatogram);
            // A null result is turned into an empty list, so the tests can assert on Count or
            // Empty.
            return peaks == null ? new List<DetectedPeakInformationBean>() : new List<DetectedPeakInformationBean>(peaks);
        }

        [Fact]
        public void TwoGaussianPeaksOnNoiseAreFoundWithTopsEdgesAreasAndAmplitudes()
        {
            var peaks = Detect(5, 1000, MakeChromatogram(200, 0, 50, new[] { 60, 140 }, new[] { 6000.0, 10000.0 }));

            Assert.Equal(2, peaks.Count);
            var tops = new[] { 60, 140 };
            var heights = new[] { 6000.0, 10000.0 };
            for (var i = 0; i < 2; i++)
            {
                Assert.Equal(i, peaks[i].PeakID);
                Assert.Equal(tops[i], peaks[i].ScanNumAtPeakTop);
                Assert.Equal(tops[i] * 0.01f, peaks[i].RtAtPeakTop, 4);
                // Noise of +-50 bounds the top intensity to 1000 + height +- 50.
                Assert.InRange(peaks[i].IntensityAtPeakTop, 1000 + heights[i] - 50, 1000 + heights[i] + 50);
                Assert.InRange(peaks[i].ScanNumAtLeftPeakEdge, tops[i] - 20, tops[i] - 10);
                Assert.InRange(peaks[i].ScanNumAtRightPeakEdge, tops[i] + 10, tops[i] + 20);
                Assert.InRange(peaks[i].IntensityAtLeftPeakEdge, 900, 1150);
                // height x sigma x sqrt(2 pi) x 0.6 s a point
                var area = heights[i] * 4.0 * Math.Sqrt(2.0 * Math.PI) * 0.6;
                Assert.InRange(peaks[i].AreaAboveBaseline, area * 0.95, area * 1.05);
                var width = (peaks[i].RtAtRightPeakEdge - peaks[i].RtAtLeftPeakEdge) * 60.0;
                // Area above zero minus area above baseline is the baseline strip under the peak:
                // about 1000 times the edge-to-edge width, taken in seconds as minutes x 60.
                Assert.InRange(peaks[i].AreaAboveZero - peaks[i].AreaAboveBaseline, 900 * width, 1100 * width);
                Assert.True(peaks[i].GaussianSimilarityValue > 0.95f && peaks[i].SymmetryValue > 0.8f && peaks[i].IdealSlopeValue > 0.8f);
            }
            // Order 1 goes to the tallest peak, here the 10000 one, and each peak's score is its
            // top intensity over the tallest top.
            Assert.Equal(2f, peaks[0].AmplitudeOrderValue);
            Assert.Equal(1f, peaks[1].AmplitudeOrderValue);
            Assert.Equal((float)peaks[0].IntensityAtPeakTop / peaks[1].IntensityAtPeakTop, peaks[0].AmplitudeScoreValue, 5);
            Assert.Equal(1f, peaks[1].AmplitudeScoreValue);
        }

        [Fact]
        public void FlatNoiseGivesNoPeak()
        {
            // With noise of +-500 and a minimum amplitude of 0, only the noise could form peaks,
            // and none may be found.
            Assert.Empty(Detect(5, 0, MakeChromatogram(200, 0, 500, new int[0], new double[0])));
        }

        [Fact]
        public void PeakBelowMinimumAmplitudeIsDropped()
        {
            // A 6000 peak under a minimum amplitude of 7000.
            Assert.Empty(Detect(5, 7000, MakeChromatogram(200, 0, 50, new[] { 100 }, new[] { 6000.0 })));
        }

        [Fact]
        public void PeakWithFewerThanMinimumDatapointsIsDropped()
        {
            // In the first test the edges lie within 20 points of the top, so a sigma-4 peak spans
            // about 40 points, fewer than the minimum of 60.
            Assert.Empty(Detect(60, 1000, MakeChromatogram(200, 0, 50, new[] { 100 }, new[] { 6000.0 })));
        }
    }
}
