/*
 * Keeps each analysis file's chromatograms in a compact binary file and reads them back,
 * optionally smoothed. WriteChromatogramFile and ReadChromatogramFile share one layout: a header
 * of every transition's point count, then all points in the same transition order. Points travel
 * as double arrays { scan, rt, unused, intensity }, so slot 3 the writer reads is the slot the
 * reader fills. ReadSmoothedChromatograms reads a file and passes each transition through the
 * method that AnalysisParametersBean selects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// The chromatogram file store of a project
    /// </summary>
    public sealed partial class ChromatogramExtractor
    {
        /// <summary>
        /// Writes int32 transition count; per transition float32 precursor m/z, float32 product m/z, int32 point count;
        /// then per transition its points as int32 scan, float32 retention time, int32 intensity
        /// </summary>
        public void WriteChromatogramFile(ObservableCollection<MrmTransitionBean> transitions, string filePath, List<List<double[]>> chromatograms)
        {
            // For a bare file name the folder is empty, and there is nothing to create.
            var folderPath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // File.Create overwrites an existing file of the same name.
            using (var writer = new BinaryWriter(File.Create(filePath)))
            {
                // Transitions and chromatograms are matched by position, so chromatograms needs an
                // entry for every transition index.
                writer.Write(transitions.Count);
                for (var i = 0; i < transitions.Count; i++)
                {
                    writer.Write(transitions[i].PrecursorMz);
                    writer.Write(transitions[i].ProductMz);
                    writer.Write(chromatograms[i].Count);
                }
                for (var i = 0; i < transitions.Count; i++)
                {
                    for (var j = 0; j < chromatograms[i].Count; j++)
                    {
                        // The scan is truncated and the intensity rounded (Math.Round rounds
                        // halves to even, so 1234.5 is stored as 1234). Slot 2 of a point is not
                        // written.
                        writer.Write((int)chromatograms[i][j][0]);
                        writer.Write((float)chromatograms[i][j][1]);
                        writer.Write((int)Math.Round(chromatograms[i][j][3]));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the points of each transition as { scan, rt, 0, intensity }; the m/z is not stored
        /// </summary>
        public List<List<double[]>> ReadChromatogramFile(string filePath)
        {
            var chromatograms = new List<List<double[]>>();
            using (var reader = new BinaryReader(File.OpenRead(filePath)))
            {
                // Fields must be read in the same order and widths that WriteChromatogramFile
                // writes them. A file that is too short makes BinaryReader throw.
                var transitionCount = reader.ReadInt32();
                var pointCounts = new int[transitionCount];
                for (var i = 0; i < transitionCount; i++)
                {
                    // The precursor and product m/z are skipped so the reader stays aligned with
                    // the per-transition point count that follows.
                    reader.ReadSingle();
                    reader.ReadSingle();
                    pointCounts[i] = reader.ReadInt32();
                }
                for (var i = 0; i < transitionCount; i++)
                {
                    var chromatogram = new List<double[]>();
                    for (var j = 0; j < pointCounts[i]; j++)
                    {
                        var scan = reader.ReadInt32();
                        var retentionTime = reader.ReadSingle();
                        var intensity = reader.ReadInt32();
                        // Slot 2 is filled with 0 so the intensity sits at index 3, where the
                        // writer and the smoothing code read it.
                        chromatogram.Add(new double[] { scan, retentionTime, 0, intensity });
                    }
                    chromatograms.Add(chromatogram);
                }
            }
            return chromatograms;
        }

        public List<List<double[]>> ReadSmoothedChromatograms(string filePath, AnalysisParametersBean analysisParameters)
        {
            var chromatograms = ReadChromatogramFile(filePath);
            for (var i = 0; i < chromatograms.Count; i++)
            {
                // Each transition is replaced in place by its smoothed list, so the list count and
                // order stay as read.
                chromatograms[i] = Smooth(chromatograms[i], analysisParameters.SmoothingMethod, analysisParameters.SmoothingLevel);
            }
            return chromatograms;
        }

        private static List<double[]> Smooth(List<double[]> chromatogram, SmoothingMethod smoothingMethod, int smoothingLevel)
        {
            var smoothing = new Smoothing();
            // The default branch serves LinearWeightedMovingAverage and any value not listed
            // above.
            switch (smoothingMethod)
            {
                case SmoothingMethod.SimpleMovingAverage:
                    return smoothing.SimpleMovingAverage(chromatogram, smoothingLevel);
                case SmoothingMethod.SavitzkyGolayFilter:
                    return smoothing.SavitzkyGolayFilter(chromatogram, smoothingLevel);
                case SmoothingMethod.BinomialFilter:
                    return smoothing.BinomialFilter(chromatogram, smoothingLevel);
                case SmoothingMethod.LowessFilter:
                    return smoothing.LowessFilter(chromatogram, smoothingLevel);
                case SmoothingMethod.LoessFilter:
                    return smoothing.LoessFilter(chromatogram, smoothingLevel);
                default:
                    return smoothing.LinearWeightedMovingAverage(chromatogram, smoothingLevel);
            }
        }
    }
}
