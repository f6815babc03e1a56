using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Peak detection on the smoothed intensities (index 3) of a chromatogram; the scan numbers of a peak are indexes of the points.
    /// Areas are trapezoids over the retention time in intensity x seconds, the baseline is the straight line between the peak edges.
    /// The shape values lie in [0, 1] and are computed on the intensities above that baseline:
    /// Gaussian similarity: correlation with a Gaussian of the same top and half widths;
    /// symmetry: shorter over longer half width at half height;
    /// ideal slope: share of the steps that rise left of the top and fall right of it;
    /// sharpness: 1 - mean height over the peak / top height (a block gives 0, a spike nearly 1);
    /// purity: share of the top intensity that stands above the baseline;
    /// base peak value: top intensity / highest intensity of the chromatogram.
    /// </summary>
    public sealed class PeakDetection
    {
        /// <summary>
        /// The noise levels are the medians of the absolute steps of the intensities and of their first and second derivatives
        /// (five-point Savitzky-Golay); times the amplitude, slope and peak top factors they give the thresholds.
        /// A peak starts where two successive slopes exceed the slope threshold; its top is the highest point before the slope falls below minus the threshold;
        /// its edges are the nearest local minima outside the steep parts. It is kept when it has minimumDatapoints points, a height over the lower edge
        /// of at least minimumAmplitude and above the amplitude threshold, and a second derivative at the top below minus the peak top threshold.
        /// </summary>
        public ObservableCollection<DetectedPeakInformationBean> GetDetectedPeakInformationCollectionFromDifferentialBasedPeakDetectionAlgorithm(double minimumDatapoints,
            double minimumAmplitude, double amplitudeNoiseFactor, double slopeNoiseFactor, double peaktopNoiseFactor, List<double[]> chromatogram)
        {
            var peaks = new ObservableCollection<DetectedPeakInformationBean>();
            var count = chromatogram.Count;
            if (count < 5)
            {
                return peaks;
            }
            var intensities = new double[count];
            var maximumIntensity = double.MinValue;
            for (var i = 0; i < count; i++)
            {
                intensities[i] = chromatogram[i][3];
                maximumIntensity = Math.Max(maximumIntensity, intensities[i]);
            }
            var amplitudeDiffs = new double[count - 1];
            for (var i = 0; i < count - 1; i++)
            {
                amplitudeDiffs[i] = intensities[i + 1] - intensities[i];
            }
            var firstDiffs = new double[count];
            var secondDiffs = new double[count];
            for (var i = 2; i < count - 2; i++)
            {
                firstDiffs[i] = (-2.0 * intensities[i - 2] - intensities[i - 1] + intensities[i + 1] + 2.0 * intensities[i + 2]) / 10.0;
                secondDiffs[i] = (2.0 * intensities[i - 2] - intensities[i - 1] - 2.0 * intensities[i] - intensities[i + 1] + 2.0 * intensities[i + 2]) / 7.0;
            }
            var amplitudeThreshold = GetAbsoluteMedian(amplitudeDiffs, 0, count - 1) * amplitudeNoiseFactor;
            var slopeThreshold = GetAbsoluteMedian(firstDiffs, 2, count - 2) * slopeNoiseFactor;
            var peaktopThreshold = GetAbsoluteMedian(secondDiffs, 2, count - 2) * peaktopNoiseFactor;

            var lastRight = 0;
            var start = 2;
            while (start < count - 3)
            {
                if (firstDiffs[start] <= slopeThreshold || firstDiffs[start + 1] <= slopeThreshold)
                {
                    start++;
                    continue;
                }
                var left = start;
                while (left > lastRight && intensities[left - 1] < intensities[left])
                {
                    left--;
                }
                var top = start;
                var right = start;
                while (right < count - 1 && firstDiffs[right] >= -slopeThreshold)
                {
                    right++;
                    if (intensities[right] > intensities[top])
                    {
                        top = right;
                    }
                }
                while (right < count - 1 && (firstDiffs[right] < -slopeThreshold || intensities[right + 1] < intensities[right]))
                {
                    right++;
                }
                var height = intensities[top] - Math.Min(intensities[left], intensities[right]);
                if (right - left + 1 >= minimumDatapoints && height >= minimumAmplitude && height > amplitudeThreshold && secondDiffs[top] < -peaktopThreshold)
                {
                    peaks.Add(GetPeakInformation(chromatogram, intensities, left, top, right, maximumIntensity));
                }
                lastRight = right;
                start = right;
            }
            SetOrderValues(peaks);
            return peaks;
        }

        /// <summary>
        /// The sample's peaks at the reference peaks' places: the aligned chromatogram has one point per reference point,
        /// so the reference edges index it directly, the top is the highest point between them; intensities are the warped ones (index 3).
        /// </summary>
        public ObservableCollection<DetectedPeakInformationBean> DataDependendPeakDetection(ObservableCollection<DetectedPeakInformationBean> referencePeaks,
            List<double[]> alignedChromatogram)
        {
            var peaks = new ObservableCollection<DetectedPeakInformationBean>();
            for (var i = 0; i < referencePeaks.Count; i++)
            {
                peaks.Add(GetPeakInformation(alignedChromatogram, referencePeaks[i].ScanNumAtLeftPeakEdge, referencePeaks[i].ScanNumAtRightPeakEdge));
            }
            SetOrderValues(peaks);
            return peaks;
        }

        /// <summary>
        /// The peak between the given edges, its top the highest point between them, valued as detected peaks are
        /// </summary>
        public DetectedPeakInformationBean GetPeakInformation(List<double[]> chromatogram, int left, int right)
        {
            var intensities = new double[chromatogram.Count];
            var maximumIntensity = double.MinValue;
            var top = left;
            for (var i = 0; i < chromatogram.Count; i++)
            {
                intensities[i] = chromatogram[i][3];
                maximumIntensity = Math.Max(maximumIntensity, intensities[i]);
                if (i >= left && i <= right && intensities[i] > intensities[top])
                {
                    top = i;
                }
            }
            return GetPeakInformation(chromatogram, intensities, left, top, right, maximumIntensity);
        }

        private DetectedPeakInformationBean GetPeakInformation(List<double[]> chromatogram, double[] intensities, int left, int top, int right, double maximumIntensity)
        {
            var peak = new DetectedPeakInformationBean();
            peak.ScanNumAtLeftPeakEdge = left;
            peak.RtAtLeftPeakEdge = (float)chromatogram[left][1];
            peak.IntensityAtLeftPeakEdge = (int)Math.Round(intensities[left]);
            peak.ScanNumAtPeakTop = top;
            peak.RtAtPeakTop = (float)chromatogram[top][1];
            peak.IntensityAtPeakTop = (int)Math.Round(intensities[top]);
            peak.ScanNumAtRightPeakEdge = right;
            peak.RtAtRightPeakEdge = (float)chromatogram[right][1];
            peak.IntensityAtRightPeakEdge = (int)Math.Round(intensities[right]);

            var areaAboveZero = 0.0;
            for (var i = left; i < right; i++)
            {
                areaAboveZero += (intensities[i] + intensities[i + 1]) * (chromatogram[i + 1][1] - chromatogram[i][1]) * 0.5;
            }
            var baselineArea = (intensities[left] + intensities[right]) * (chromatogram[right][1] - chromatogram[left][1]) * 0.5;
            peak.AreaAboveZero = (int)Math.Round(areaAboveZero * 60.0);
            peak.AreaAboveBaseline = (int)Math.Round((areaAboveZero - baselineArea) * 60.0);
            peak.BasePeakValue = GetRatio(intensities[top], maximumIntensity);

            var heights = new double[right - left + 1];
            var heightSum = 0.0;
            for (var i = left; i <= right; i++)
            {
                heights[i - left] = intensities[i] - (intensities[left] + (intensities[right] - intensities[left]) * (i - left) / (right - left));
                heightSum += heights[i - left];
            }
            var topHeight = heights[top - left];
            if (topHeight <= 0)
            {
                return peak;
            }
            var leftHalfWidth = GetHalfWidth(heights, top - left, 0, -1);
            var rightHalfWidth = GetHalfWidth(heights, top - left, heights.Length - 1, 1);
            var sigma = (leftHalfWidth + rightHalfWidth) / (2.0 * Math.Sqrt(2.0 * Math.Log(2.0)));
            var gaussian = new double[heights.Length];
            var idealSteps = 0;
            for (var i = 0; i < heights.Length; i++)
            {
                gaussian[i] = Math.Exp(-0.5 * Math.Pow((i - top + left) / sigma, 2.0));
                if (i < heights.Length - 1 && (i < top - left ? heights[i + 1] >= heights[i] : heights[i + 1] <= heights[i]))
                {
                    idealSteps++;
                }
            }
            peak.PeakPureValue = GetRatio(topHeight, intensities[top]);
            peak.ShapnessValue = 1f - GetRatio(heightSum / heights.Length, topHeight);
            peak.GaussianSimilarityValue = (float)Math.Max(0.0, GetCorrelation(heights, gaussian));
            peak.IdealSlopeValue = GetRatio(idealSteps, heights.Length - 1);
            peak.SymmetryValue = GetRatio(Math.Min(leftHalfWidth, rightHalfWidth), Math.Max(leftHalfWidth, rightHalfWidth));
            return peak;
        }

        /// <summary>
        /// PeakID in the order of the list (by retention time), amplitude order (1 = highest top) and score (top / highest top)
        /// </summary>
        private void SetOrderValues(ObservableCollection<DetectedPeakInformationBean> peaks)
        {
            var maximumIntensity = 0;
            for (var i = 0; i < peaks.Count; i++)
            {
                maximumIntensity = Math.Max(maximumIntensity, peaks[i].IntensityAtPeakTop);
            }
            for (var i = 0; i < peaks.Count; i++)
            {
                var amplitudeOrder = 1;
                for (var j = 0; j < peaks.Count; j++)
                {
                    if (peaks[j].IntensityAtPeakTop > peaks[i].IntensityAtPeakTop)
                    {
                        amplitudeOrder++;
                    }
                }
                peaks[i].PeakID = i;
                peaks[i].AmplitudeOrderValue = amplitudeOrder;
                peaks[i].AmplitudeScoreValue = GetRatio(peaks[i].IntensityAtPeakTop, maximumIntensity);
            }
        }

        /// <summary>
        /// Distance from the top to where the heights fall below half the top height, linearly interpolated; the distance to the edge if they never do
        /// </summary>
        private double GetHalfWidth(double[] heights, int top, int edge, int step)
        {
            var half = heights[top] * 0.5;
            var i = top;
            while (i != edge && heights[i + step] >= half)
            {
                i += step;
            }
            if (i == edge)
            {
                return Math.Abs(edge - top);
            }
            return Math.Abs(i - top) + (heights[i] - half) / (heights[i] - heights[i + step]);
        }

        private double GetAbsoluteMedian(double[] values, int start, int end)
        {
            var absoluteValues = new double[end - start];
            for (var i = start; i < end; i++)
            {
                absoluteValues[i - start] = Math.Abs(values[i]);
            }
            Array.Sort(absoluteValues);
            return absoluteValues[absoluteValues.Length / 2];
        }

        private double GetCorrelation(double[] x, double[] y)
        {
            var xMean = 0.0;
            var yMean = 0.0;
            for (var i = 0; i < x.Length; i++)
            {
                xMean += x[i] / x.Length;
                yMean += y[i] / y.Length;
            }
            var covariance = 0.0;
            var xSquareSum = 0.0;
            var ySquareSum = 0.0;
            for (var i = 0; i < x.Length; i++)
            {
                covariance += (x[i] - xMean) * (y[i] - yMean);
                xSquareSum += (x[i] - xMean) * (x[i] - xMean);
                ySquareSum += (y[i] - yMean) * (y[i] - yMean);
            }
            if (xSquareSum <= 0 || ySquareSum <= 0)
            {
                return 0.0;
            }
            return covariance / Math.Sqrt(xSquareSum * ySquareSum);
        }

        /// <summary>
        /// numerator / denominator within [0, 1], 0 without a positive denominator
        /// </summary>
        private float GetRatio(double numerator, double denominator)
        {
            if (denominator <= 0)
            {
                return 0f;
            }
            return (float)Math.Min(1.0, Math.Max(0.0, numerator / denominator));
        }
    }
}
