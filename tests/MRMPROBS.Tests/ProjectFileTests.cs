/*
 * Covers how the extractor builds and stores a project. This includes reading a tab-separated
 * library into metabolites grouped by name, creating a project from mzML files or from an RDAM
 * file, and writing and reading back the project file. The project builders fill the property
 * beans passed to them. CreateMzmlProject also writes chromatogram indices into the library read
 * beforehand, so the library is one of its inputs. Each test works in its own temporary folder.
 */
using System;
using System.IO;
using Reifycs.RDAM;
using Xunit;
using Zenronex.Altevio.RalsaBex;

namespace MRMPROBS.Tests
{
    public sealed class ProjectFileTests : IDisposable
    {
        /// <summary>
        /// GetRandomFileName gives a name only; the constructor creates the folder and Dispose
        /// deletes it with its contents.
        /// </summary>
        private readonly string folderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProjectFileTests()
        {
            Directory.CreateDirectory(folderPath);
        }

        public void Dispose()
        {
            Directory.Delete(folderPath, true);
        }

        [Fact]
        public void LibraryGroupsTransitionsByMetaboliteWithTargetWindowAndInternalStandard()
        {
            var libraryPath = WriteLibrary();
            var metabolites = new ChromatogramExtractor().ReadLibraryFile(libraryPath).LibraryMetaboliteMrmTransitionsInformationCollection;
            Assert.Equal(3, metabolites.Count);
            Assert.Equal("Alanine", metabolites[0].MetaboliteName);
            Assert.Equal(2, metabolites[0].MrmTransitionCollection.Count);
            // Alanine's two rows have ratios 35 and 100, and the target index 1 points at the
            // second row, the one with ratio 100.
            Assert.Equal(1, metabolites[0].TargetTransitionIndex);
            Assert.Equal(new float[] { 35f, 100f }, metabolites[0].AmplitudeRatioCollection);
            Assert.Equal(2.5f, metabolites[0].RetentionTime);
            // The internal standard named in the last column resolves to the index of the
            // metabolite with that name, so Alanine-d3 is metabolite 1; Alanine-d3 names none and
            // gets -1.
            Assert.Equal(1, metabolites[0].InternalStandardID);
            Assert.Equal(-1, metabolites[1].InternalStandardID);
            var filter = metabolites[0].MrmChromatogramFilterInformationCollection[1];
            // A transition's filter holds its row's RT window and tolerances, and ExtractionType
            // takes the MS level column, here 2.
            Assert.Equal(new float[] { 1.5f, 3.5f, 0.5f, 0.25f }, new float[] { filter.BorderMinimum, filter.BorderMaximum, filter.Ms1Tolerance, filter.Ms2Tolerance });
            Assert.Equal(2, filter.ExtractionType);
            Assert.Equal(new float[] { 2f, 3f }, new float[] { metabolites[1].MrmChromatogramFilterInformationCollection[0].BorderMinimum,
                metabolites[1].MrmChromatogramFilterInformationCollection[0].BorderMaximum });
            // Glycine leaves those columns empty, so its window is unbounded, from float.MinValue
            // to float.MaxValue, yet it still resolves its internal standard.
            Assert.Equal(float.MinValue, metabolites[2].MrmChromatogramFilterInformationCollection[0].BorderMinimum);
            Assert.Equal(1, metabolites[2].InternalStandardID);
            Assert.Equal(float.MaxValue, metabolites[2].MrmChromatogramFilterInformationCollection[0].BorderMaximum);
        }

        [Fact]
        public void MzmlProjectKeysChromatogramsIndexesTransitionsAndFindsTheCycle()
        {
            var times = new double[] { 1, 2, 3 };
            // The four spectra are level 1, level 2, level 2, then level 1 again; the repeated
            // level 1 spectrum closes a cycle of three experiments.
            var spectra = TestFiles.Spectrum(0, 1, 1.0, 0, new[] { 90.0 }, new[] { 5.0 }) + TestFiles.Spectrum(1, 2, 1.01, 100, new[] { 44.0 }, new[] { 3.0 })
                + TestFiles.Spectrum(2, 2, 1.02, 200, new[] { 44.0 }, new[] { 3.0 }) + TestFiles.Spectrum(3, 1, 1.03, 0, new[] { 90.0 }, new[] { 5.0 });
            // Chromatogram 0 has no transition m/z, while chromatograms 1 and 2 match the two
            // Alanine library rows, 120.2/60.1 and 90.1/44.
            var chromatograms = TestFiles.Chromatogram(0, 0, 0, times, times) + TestFiles.Chromatogram(1, 120.2, 60.1, times, times)
                + TestFiles.Chromatogram(2, 90.1, 44.0, times, times);
            var filePaths = new string[] { Path.Combine(folderPath, "QC1.mzML"), Path.Combine(folderPath, "S1.mzML") };
            File.WriteAllText(filePaths[0], TestFiles.Mzml(spectra, chromatograms));
            File.WriteAllText(filePaths[1], TestFiles.Mzml(spectra, chromatograms));
            var projectProperty = new ProjectPropertyBean();
            projectProperty.UseSpectrumData = true;
            var mzmlProperty = new MzmlPropertyBean();
            var libraryProperty = new ChromatogramExtractor().ReadLibraryFile(WriteLibrary());

            var analysisFiles = new ChromatogramExtractor().CreateMzmlProject(filePaths, projectProperty, mzmlProperty, libraryProperty);

            Assert.Equal(2, analysisFiles.Count);
            // File names lose their extension, and file IDs follow the order of the paths.
            Assert.Equal("S1", analysisFiles[1].Information.AnalysisFileName);
            Assert.Equal(1, analysisFiles[1].Information.AnalysisFileID);
            Assert.Equal(1, mzmlProperty.MzmlFilePathDictionary[filePaths[1]]);
            // Keys drop the fractional part of both m/z values: 90.1 and 44.0 give 90_44, which is
            // found at chromatogram 2.
            Assert.Equal(2, mzmlProperty.TransitionChromatogramIndexDictionary["90_44"]);
            Assert.Equal(2, mzmlProperty.MzMLPropertyBeanCollection.Count);
            // Each library transition receives the index of its matching chromatogram, here 1 and
            // 2 in row order.
            Assert.Equal(new int[] { 1, 2 }, libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[0].ChromatogramIndexCollection);
            Assert.Equal(3, projectProperty.SwathExperimentDictionary.Count);
            Assert.Equal(MsType.SCAN, projectProperty.SwathExperimentDictionary[0].MsType);
            // Experiment 0 is the level 1 scan, and the level 2 spectra become SWATH windows; the
            // third spectrum's value of 200 is expected back as 190 to 210.
            Assert.Equal(MsType.SWATH, projectProperty.SwathExperimentDictionary[2].MsType);
            Assert.Equal(190f, projectProperty.SwathExperimentDictionary[2].StartMz);
            Assert.Equal(210f, projectProperty.SwathExperimentDictionary[2].EndMz);
        }

        [Fact]
        public void RdamProjectMakesAFileOfEachMeasurementAndKeysTheFunctions()
        {
            var filePath = Path.Combine(folderPath, "batch.rdam");
            // Two measurements in one file, each with function 4 for the same transition but with
            // different points, intensities 10 and 12.
            File.WriteAllText(filePath, "MEASUREMENT QC 01\nFUNCTION 4 Alanine 90.05 44.05\nPOINT 1 10\nMEASUREMENT Sample 02\nFUNCTION 4 Alanine 90.05 44.05\nPOINT 1 12\n");
            var projectProperty = new ProjectPropertyBean();
            var rdamProperty = new RdamPropertyBean();

            var analysisFiles = new ChromatogramExtractor().CreateRdamProject(new string[] { filePath }, projectProperty, rdamProperty);

            // Each measurement becomes its own analysis file, named after the measurement.
            Assert.Equal(2, analysisFiles.Count);
            Assert.Equal("Sample 02", analysisFiles[1].Information.AnalysisFileName);
            // The path maps to the file's content entry, which maps analysis file 1 to measurement
            // 1.
            var content = rdamProperty.RdamFileContentBeanCollection[rdamProperty.RdamFilePathDictionary[filePath]];
            Assert.Equal(1, content.FileIdMeasurementIdDictionary[1]);
            // Both the transition key and the metabolite key give function ID 4, not a position in
            // the function list.
            Assert.Equal(4, rdamProperty.TransitionFunctionDictionary["90_44"]);
            Assert.Equal(4, rdamProperty.MetaboliteTransitionFunctionDictionary["Alanine_90_44"]);
            using (var dataAccess = new RDAMfileDataAccess(filePath))
            {
                // Reopening the file and following the mapping reaches the second measurement,
                // whose first point has intensity 12.
                Assert.Equal(12, dataAccess.Measurements[content.FileIdMeasurementIdDictionary[1]].GetFunction(4).Get_BPC()[0][3]);
            }
        }

        [Fact]
        public void ProjectFileReadsBackFilesResultsLibraryAndParameters()
        {
            // Each part gets a single distinctive value, so each can be checked after the round
            // trip.
            var project = new ProjectFileBean();
            project.ProjectProperty = new ProjectPropertyBean();
            project.ProjectProperty.SwathExperimentDictionary[1] = new SwathExperimentBean() { MsType = MsType.SWATH, StartMz = 100f };
            project.MzmlProperty = new MzmlPropertyBean();
            project.MzmlProperty.TransitionChromatogramIndexDictionary["90_44"] = 2;
            project.RdamProperty = new RdamPropertyBean();
            project.LibraryProperty = new ChromatogramExtractor().ReadLibraryFile(WriteLibrary());
            project.AnalysisParameters = new AnalysisParametersBean();
            project.AnalysisParameters.ReferenceFileID = 3;
            var analysisFile = new AnalysisFileBean();
            analysisFile.Information.AnalysisFileType = AnalysisFileType.QC;
            var result = new ChromatogramQuantitativeInformationBean();
            result.SelectedPeakIndex = 0;
            // A TotalScore of NaN checks that NaN survives writing and reading.
            result.PeakAreaBeanCollection.Add(new PeakAreaBean() { RtAtPeakTop = 2.5f, TotalScore = float.NaN });
            analysisFile.AnalysisResult.Add(result);
            project.AnalysisFiles = new System.Collections.ObjectModel.ObservableCollection<AnalysisFileBean>() { analysisFile };
            var filePath = Path.Combine(folderPath, "project.mrmprobs");

            new ChromatogramExtractor().WriteProjectFile(filePath, project);
            var read = new ChromatogramExtractor().ReadProjectFile(filePath);

            Assert.Equal(100f, read.ProjectProperty.SwathExperimentDictionary[1].StartMz);
            Assert.Equal(2, read.MzmlProperty.TransitionChromatogramIndexDictionary["90_44"]);
            Assert.Equal(3, read.AnalysisParameters.ReferenceFileID);
            // The library's resolved internal standard ID survives the round trip.
            Assert.Equal(1, read.LibraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection[0].InternalStandardID);
            Assert.Equal(AnalysisFileType.QC, read.AnalysisFiles[0].Information.AnalysisFileType);
            Assert.Equal(2.5f, read.AnalysisFiles[0].AnalysisResult[0].PeakAreaBeanCollection[0].RtAtPeakTop);
            Assert.True(float.IsNaN(read.AnalysisFiles[0].AnalysisResult[0].PeakAreaBeanCollection[0].TotalScore));
        }

        private string WriteLibrary()
        {
            var libraryPath = Path.Combine(folderPath, "library.txt");
            // A header, then four rows. Alanine-d3 stops after the RT window, so its tolerances,
            // level, class and internal standard are missing. Glycine leaves those columns empty
            // but names Alanine-d3.
            File.WriteAllText(libraryPath, "Name\tPrecursor\tProduct\tRT\tRatio\tRT begin\tRT end\tMS1 tolerance\tMS2 tolerance\tMS level\tClass\tInternal standard\n"
                + "Alanine\t120.2\t60.1\t2.5\t35\t1.5\t3.5\t0.5\t0.25\t2\tAmino acid\tAlanine-d3\n"
                + "Alanine\t90.1\t44\t2.5\t100\t1.5\t3.5\t0.5\t0.25\t2\tAmino acid\tAlanine-d3\n"
                + "Alanine-d3\t93.1\t47\t2.5\t100\t2\t3\n"
                + "Glycine\t76\t30\t3\t100\t\t\t\t\t\t\tAlanine-d3\n");
            return libraryPath;
        }
    }
}
