using System;
using System.Collections.Generic;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Correlation optimized warping (Nielsen et al. 1998) of a sample chromatogram onto a reference chromatogram, on the intensities (index 3)
    /// </summary>
    public sealed class Alignment
    {
        /// <summary>
        /// The reference is cut into segments of about segmentSize points (at least two, at most one segment less than either chromatogram allows);
        /// each sample segment has its proportional length changed by a slack in [minSlack, maxSlack] (zero always allowed, so the unwarped path exists).
        /// Dynamic programming picks the sample boundaries with the largest sum of Pearson correlations of the reference segments with the linearly
        /// interpolated sample segments. The first points always match; with BorderLimit.Fixed the last points match too, with BorderLimit.Free the last
        /// sample boundary may lie up to the larger absolute slack before the sample end.
        /// Returns one point per reference point: reference index, reference retention time, sample position (fractional index), warped sample intensity.
        /// </summary>
        public List<double[]> CorrelationOptimizedWarping(int minSlack, int maxSlack, int segmentSize, List<double[]> referenceChromatogram,
            List<double[]> sampleChromatogram, BorderLimit borderLimit)
        {
            var referenceCount = referenceChromatogram.Count;
            var sampleCount = sampleChromatogram.Count;
            var reference = new double[referenceCount];
            var sample = new double[sampleCount];
            for (var i = 0; i < referenceCount; i++)
            {
                reference[i] = referenceChromatogram[i][3];
            }
            for (var i = 0; i < sampleCount; i++)
            {
                sample[i] = sampleChromatogram[i][3];
            }
            minSlack = Math.Min(minSlack, 0);
            maxSlack = Math.Max(maxSlack, 0);
            var segmentCount = Math.Max(1, Math.Min(referenceCount - 1, sampleCount - 1) / Math.Max(segmentSize, 2));
            var referenceBorders = new int[segmentCount + 1];
            var sampleBorders = new int[segmentCount + 1];
            for (var k = 0; k <= segmentCount; k++)
            {
                referenceBorders[k] = (int)Math.Round(k * (referenceCount - 1) / (double)segmentCount);
                sampleBorders[k] = (int)Math.Round(k * (sampleCount - 1) / (double)segmentCount);
            }

            // benefits[k, x]: best sum of correlations of the first k segments when sample boundary k lies at x; previous[k, x]: boundary k - 1 on that path
            var benefits = new double[segmentCount + 1, sampleCount];
            var previous = new int[segmentCount + 1, sampleCount];
            for (var k = 0; k <= segmentCount; k++)
            {
                for (var x = 0; x < sampleCount; x++)
                {
                    benefits[k, x] = double.NegativeInfinity;
                }
            }
            benefits[0, 0] = 0.0;
            for (var k = 1; k <= segmentCount; k++)
            {
                var length = sampleBorders[k] - sampleBorders[k - 1];
                for (var x = 0; x < sampleCount; x++)
                {
                    if (double.IsNegativeInfinity(benefits[k - 1, x]))
                    {
                        continue;
                    }
                    for (var slack = minSlack; slack <= maxSlack; slack++)
                    {
                        var end = x + length + slack;
                        if (end <= x || end >= sampleCount)
                        {
                            continue;
                        }
                        var benefit = benefits[k - 1, x] + GetCorrelation(reference, referenceBorders[k - 1], referenceBorders[k], sample, x, end);
                        if (benefit > benefits[k, end])
                        {
                            benefits[k, end] = benefit;
                            previous[k, end] = x;
                        }
                    }
                }
            }

            var warpedBorders = new int[segmentCount + 1];
            warpedBorders[segmentCount] = sampleCount - 1;
            if (borderLimit == BorderLimit.Free)
            {
                for (var x = Math.Max(0, sampleCount - 1 - Math.Max(-minSlack, maxSlack)); x < sampleCount - 1; x++)
                {
                    if (benefits[segmentCount, x] > benefits[segmentCount, warpedBorders[segmentCount]])
                    {
                        warpedBorders[segmentCount] = x;
                    }
                }
            }
            for (var k = segmentCount; k > 0; k--)
            {
                warpedBorders[k - 1] = previous[k, warpedBorders[k]];
            }

            var alignedChromatogram = new List<double[]>();
            for (var k = 1; k <= segmentCount; k++)
            {
                var scale = (warpedBorders[k] - warpedBorders[k - 1]) / (double)(referenceBorders[k] - referenceBorders[k - 1]);
                for (var i = k == 1 ? 0 : referenceBorders[k - 1] + 1; i <= referenceBorders[k]; i++)
                {
                    var position = warpedBorders[k - 1] + (i - referenceBorders[k - 1]) * scale;
                    alignedChromatogram.Add(new double[] { i, referenceChromatogram[i][1], position, Interpolate(sample, position) });
                }
            }
            return alignedChromatogram;
        }

        /// <summary>
        /// Pearson correlation of the reference points start..end with the sample stretched linearly from sampleStart to sampleEnd, 0 for a flat segment
        /// </summary>
        private double GetCorrelation(double[] reference, int start, int end, double[] sample, int sampleStart, int sampleEnd)
        {
            var count = end - start + 1;
            var scale = (sampleEnd - sampleStart) / (double)(end - start);
            var warped = new double[count];
            var referenceMean = 0.0;
            var warpedMean = 0.0;
            for (var i = 0; i < count; i++)
            {
                warped[i] = Interpolate(sample, sampleStart + i * scale);
                referenceMean += reference[start + i] / count;
                warpedMean += warped[i] / count;
            }
            var covariance = 0.0;
            var referenceSquareSum = 0.0;
            var warpedSquareSum = 0.0;
            for (var i = 0; i < count; i++)
            {
                covariance += (reference[start + i] - referenceMean) * (warped[i] - warpedMean);
                referenceSquareSum += (reference[start + i] - referenceMean) * (reference[start + i] - referenceMean);
                warpedSquareSum += (warped[i] - warpedMean) * (warped[i] - warpedMean);
            }
            if (referenceSquareSum <= 0 || warpedSquareSum <= 0)
            {
                return 0.0;
            }
            return covariance / Math.Sqrt(referenceSquareSum * warpedSquareSum);
        }

        private double Interpolate(double[] values, double position)
        {
            var lower = (int)position;
            if (lower >= values.Length - 1)
            {
                return values[values.Length - 1];
            }
            return values[lower] + (position - lower) * (values[lower + 1] - values[lower]);
        }
    }
}
