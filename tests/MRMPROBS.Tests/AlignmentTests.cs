/*
 * Checks correlation optimized warping on synthetic chromatograms. In the first test, a sample
 * that is the reference moved by six points must be warped back onto the reference point for
 * point. In the second, peaks detected on the reference are found again in the warped sample by
 * data-dependent detection, which keeps the reference edges and takes the top from the sample.
 */
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public class AlignmentTests
    {
        [Fact]
        public void ShiftedCopyIsWarpedBackOntoTheReference()
        {
            var reference = PeakDetectionTests.MakeChromatogram(200, 0, 50, new[] { 60, 140 }, new[] { 6000.0, 10000.0 });
            // With shift 6 and 206 points, the sample peaks land at 66 and 146, and sample point i
            // + 6 carries exactly the noise and intensity of reference point i, so a perfect warp
            // reproduces the reference.
            var sample = PeakDetectionTests.MakeChromatogram(206, 6, 50, new[] { 60, 140 }, new[] { 6000.0, 10000.0 });

            var aligned = new Alignment().CorrelationOptimizedWarping(-10, 10, 20, reference, sample, BorderLimit.Fixed);

            Assert.Equal(reference.Count, aligned.Count);
            // Column 2 of the warped data holds the sample position each point was taken from:
            // reference point 199 maps to 199 + 6 = 205, the last sample point.
            Assert.Equal(205.0, aligned[199][2]);
            // Only points 40 to 159 are checked, and they hold both peaks; columns 0 and 1 must
            // equal the reference and column 3 the reference intensity.
            for (var i = 40; i < 160; i++)
            {
                Assert.Equal(i, aligned[i][0]);
                Assert.Equal(reference[i][1], aligned[i][1]);
                Assert.Equal(i + 6.0, aligned[i][2], 6);
                Assert.Equal(reference[i][3], aligned[i][3], 6);
            }
        }

        [Fact]
        public void DataDependentPeaksAreTheSamplePeaksBetweenTheReferenceEdges()
        {
            var reference = PeakDetectionTests.MakeChromatogram(200, 0, 50, new[] { 60, 140 }, new[] { 6000.0, 10000.0 });
            // the first sample peak lies 5 points off the common shift, so the warped sample keeps its top off the reference top
            var sample = PeakDetectionTests.MakeChromatogram(200, 6, 50, new[] { 65, 140 }, new[] { 9000.0, 3000.0 });
            var peakDetection = new PeakDetection();
            var referencePeaks = peakDetection.GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(5, 1000, 4, 2, 2, reference);
            var aligned = new Alignment().CorrelationOptimizedWarping(-10, 10, 50, reference, sample, BorderLimit.Free);

            var peaks = peakDetection.DataDependendPeakDetection(referencePeaks, aligned);

            Assert.Equal(2, peaks.Count);
            // The first sample peak sits at 65 + 6 = 71, which the common shift of 6 maps to 65
            // rather than the reference top of 60, so the detected top must differ while the edges
            // still equal the reference edges.
            Assert.NotEqual(referencePeaks[0].ScanNumAtPeakTop, peaks[0].ScanNumAtPeakTop);
            var heights = new[] { 9000.0, 3000.0 };
            for (var i = 0; i < 2; i++)
            {
                var top = peaks[i].ScanNumAtPeakTop;
                Assert.Equal(referencePeaks[i].ScanNumAtLeftPeakEdge, peaks[i].ScanNumAtLeftPeakEdge);
                Assert.Equal(referencePeaks[i].ScanNumAtRightPeakEdge, peaks[i].ScanNumAtRightPeakEdge);
                Assert.Equal(reference[top][1], peaks[i].RtAtPeakTop, 4);
                Assert.InRange(peaks[i].IntensityAtPeakTop, 1000 + heights[i] - 200, 1000 + heights[i] + 200);
            }
            // The 9000 peak is the taller of the two, so it gets amplitude order 1 and amplitude
            // score 1.
            Assert.Equal(1f, peaks[0].AmplitudeOrderValue);
            Assert.Equal(2f, peaks[1].AmplitudeOrderValue);
            Assert.Equal(1f, peaks[0].AmplitudeScoreValue);
        }
    }
}
