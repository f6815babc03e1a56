/*
 * Round-trips transition chromatograms through the extractor's binary chromatogram file. Writing
 * takes the transitions for their m/z pair, together with the chromatograms in the same order.
 * Reading gives back one list of { scan, retention time, 0, intensity } points for each
 * transition, and the smoothed read applies the parameter's smoothing method on top of that. Each
 * test writes into a fresh temporary folder that is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public sealed class ChromatogramStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// folder name.
        /// </summary>
        private readonly string folderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly ChromatogramExtractor extractor = new ChromatogramExtractor();

        private readonly ObservableCollection<MrmTransitionBean> transitions = new ObservableCollection<MrmTransitionBean>
        {
            new MrmTransitionBean { PrecursorMz = 180.5f, ProductMz = 90.25f },
            new MrmTransitionBean { PrecursorMz = 200f, ProductMz = 100f }
        };

        private readonly List<List<double[]>> chromatograms = new List<List<double[]>>
        {
            new List<double[]> { new double[] { 0, 1.5, 180.5, 10.6 }, new double[] { 1, 1.75, 180.5, 99 } },
            new List<double[]> { new double[] { 0, 2.0, 200, 0 }, new double[] { 1, 2.25, 200, 9 }, new double[] { 2, 2.5, 200, 0 } }
        };

        public ChromatogramStoreTests()
        {
            Directory.CreateDirectory(folderPath);
        }

        public void Dispose()
        {
            Directory.Delete(folderPath, true);
        }

        [Fact]
        public void WrittenFileReadsBackWithRoundedIntensityAndNoMz()
        {
            var filePath = Path.Combine(folderPath, "sample_raw");
            extractor.WriteChromatogramFile(transitions, filePath, chromatograms);
            var read = extractor.ReadChromatogramFile(filePath);
            Assert.Equal(2, read.Count);
            Assert.Equal(new double[] { 0, 1.5, 0, 11 }, read[0][0]);
            Assert.Equal(new double[] { 1, 1.75, 0, 99 }, read[0][1]);
            Assert.Equal(3, read[1].Count);
            Assert.Equal(new double[] { 1, 2.25, 0, 9 }, read[1][1]);
        }

        [Fact]
        public void WrittenFileHasTheFixedLayout()
        {
            var filePath = Path.Combine(folderPath, "sample_raw");
            extractor.WriteChromatogramFile(transitions, filePath, chromatograms);
            var bytes = File.ReadAllBytes(filePath);
            // Layout is a 4-byte transition count, then 12 bytes for each transition (precursor
            // float, product float, point count int), then 12 bytes for each point (scan int,
            // retention time float, intensity int): 4 + 2 x 12 + 5 x 12 = 88.
            Assert.Equal(4 + 2 * 12 + 5 * 12, bytes.Length);
            Assert.Equal(2, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(180.5f, BitConverter.ToSingle(bytes, 4));
            Assert.Equal(90.25f, BitConverter.ToSingle(bytes, 8));
            Assert.Equal(2, BitConverter.ToInt32(bytes, 12));
            Assert.Equal(3, BitConverter.ToInt32(bytes, 24));
            // Points start at 4 + 24 = 28, so the second point of the first transition is at 40,
            // its time at 44 and its intensity at 48.
            Assert.Equal(1, BitConverter.ToInt32(bytes, 40));
            Assert.Equal(1.75f, BitConverter.ToSingle(bytes, 44));
            Assert.Equal(99, BitConverter.ToInt32(bytes, 48));
            // The second transition's points begin after the first transition's two points, at 28
            // + 2 x 12; its point 1 is at 28 + 3 x 12, and its intensity lies 8 bytes further in.
            Assert.Equal(9, BitConverter.ToInt32(bytes, 28 + 3 * 12 + 8));
        }

        [Fact]
        public void WriteCreatesTheMissingFolder()
        {
            // Neither processed nor 180_90_0 exists under the test folder, so writing has to
            // create the folders before the file.
            var filePath = Path.Combine(folderPath, "processed", "180_90_0", "proc\\a_1_processed");
            extractor.WriteChromatogramFile(transitions, filePath, chromatograms);
            Assert.Equal(2, extractor.ReadChromatogramFile(filePath).Count);
        }

        [Fact]
        public void ReadSmoothedAppliesTheParameterMethodToEachTransition()
        {
            var filePath = Path.Combine(folderPath, "sample_raw");
            extractor.WriteChromatogramFile(transitions, filePath, chromatograms);
            var parameters = new AnalysisParametersBean { SmoothingMethod = SmoothingMethod.SimpleMovingAverage, SmoothingLevel = 1 };
            var smoothed = extractor.ReadSmoothedChromatograms(filePath, parameters);
            // Smoothing runs on the rounded intensities. Level 1 averages each point with one
            // neighbour on each side where one exists, so the first point gives (11 + 99) / 2 =
            // 55; the unrounded 10.6 would give 54.8.
            Assert.Equal(55, smoothed[0][0][3]);
            // The intensities 0, 9, 0 give (0 + 9) / 2 = 4.5 at both ends and (0 + 9 + 0) / 3 = 3
            // in the middle.
            Assert.Equal(new[] { 4.5, 3, 4.5 }, new[] { smoothed[1][0][3], smoothed[1][1][3], smoothed[1][2][3] });
        }
    }
}
