/*
 * Saves and loads a whole project as JSON, reads the tab-separated targeted library, and builds
 * analysis-file lists and lookup tables from mzML or RDAM data. SaveProjectFile gathers its state
 * from ApplicationState.MainWindow. ReadLibraryFile must run before CreateMzmlProject, which links
 * each library transition to the nearest chromatogram of the first mzML file. CreateRdamProject
 * instead records the functions of the first RDAM measurement under keys of rounded m/z. Both
 * creators give file IDs in the order the paths are passed, and both fill the project's SWATH
 * experiment table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Reifycs.RDAM;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// Everything a project file holds
    /// </summary>
    public sealed class ProjectFileBean
    {
        public ProjectPropertyBean ProjectProperty { get; set; }
        public MzmlPropertyBean MzmlProperty { get; set; }
        public RdamPropertyBean RdamProperty { get; set; }
        public ObservableCollection<AnalysisFileBean> AnalysisFiles { get; set; }
        public LibraryPropertyBean LibraryProperty { get; set; }
        public AnalysisParametersBean AnalysisParameters { get; set; }
    }

    /// <summary>
    /// Project file, targeted library file and the project properties read from the data files
    /// </summary>
    public sealed partial class ChromatogramExtractor
    {
        /// <summary>
        /// Without AllowNamedFloatingPointLiterals, System.Text.Json throws on NaN or infinity in a
        /// float or double property. With it, these are written and read as named strings.
        /// </summary>
        private static readonly JsonSerializerOptions projectFileOptions = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        /// <summary>
        /// Saves the project of the main window
        /// </summary>
        public void SaveProjectFile(string filePath)
        {
            // ApplicationState.MainWindow must already be set. The bean only refers to the main
            // window's objects, and they are serialized immediately.
            var mainWindow = AppHost.ApplicationState.MainWindow;
            var project = new ProjectFileBean();
            project.ProjectProperty = mainWindow.CurrentProjectProperty;
            project.MzmlProperty = mainWindow.CurrentMzmlProperty;
            project.RdamProperty = mainWindow.CurrentRdamProperty;
            project.AnalysisFiles = mainWindow.AnalysisFileBeanCollection;
            project.LibraryProperty = mainWindow.CurrentLibraryProperty;
            project.AnalysisParameters = mainWindow.CurrentAnalysisParameter;
            WriteProjectFile(filePath, project);
        }

        public void WriteProjectFile(string filePath, ProjectFileBean project)
        {
            // Overwrites any existing file at the path.
            File.WriteAllText(filePath, JsonSerializer.Serialize(project, projectFileOptions));
        }

        public ProjectFileBean ReadProjectFile(string filePath)
        {
            // Properties missing from the JSON keep the defaults of their beans' initializers.
            return JsonSerializer.Deserialize<ProjectFileBean>(File.ReadAllText(filePath), projectFileOptions);
        }

        /// <summary>
        /// Reads the targeted library: a header line, then one tab-separated line a transition, the lines of a metabolite together:
        /// name, precursor m/z, product m/z, retention time (min), amplitude ratio (percent of the target transition, 100 marks the target),
        /// and optionally RT begin, RT end, MS1 tolerance, MS2 tolerance, MS level (extraction type), class, internal standard (a metabolite name)
        /// </summary>
        public LibraryPropertyBean ReadLibraryFile(string filePath)
        {
            var libraryProperty = new LibraryPropertyBean();
            libraryProperty.LibraryFilePath = filePath;
            var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
            var internalStandardNames = new List<string>();
            var lines = File.ReadAllLines(filePath);
            // Starts at 1 to skip the header line.
            for (var i = 1; i < lines.Length; i++)
            {
                // ParseFloat and int.Parse throw on text that is not a number, which stops the
                // whole read. No partial library is returned.
                var columns = lines[i].Split('\t');
                // Lines with fewer than five columns, blank lines included, are ignored.
                if (columns.Length < 5)
                {
                    continue;
                }
                LibraryMetaboliteMrmTransitionsInformationBean metabolite;
                // Only the last metabolite is compared, so a metabolite's lines must be adjacent.
                // Names A, A, B, A give three metabolites, with the last A getting a new ID.
                if (metabolites.Count != 0 && metabolites[metabolites.Count - 1].MetaboliteName == columns[0])
                {
                    metabolite = metabolites[metabolites.Count - 1];
                }
                else
                {
                    metabolite = new LibraryMetaboliteMrmTransitionsInformationBean();
                    metabolite.MetaboliteName = columns[0];
                    metabolite.MetaboliteID = metabolites.Count;
                    // The retention time comes from the metabolite's first line. Column 3 of its
                    // later lines is ignored.
                    metabolite.RetentionTime = ParseFloat(columns[3]);
                    metabolites.Add(metabolite);
                    // The internal-standard name is also taken only from the first line. This list
                    // stays parallel to metabolites, so entry i belongs to metabolite i in the
                    // second pass.
                    internalStandardNames.Add(columns.Length > 11 ? columns[11] : string.Empty);
                }
                var transition = new MrmTransitionBean();
                transition.PrecursorMz = ParseFloat(columns[1]);
                transition.ProductMz = ParseFloat(columns[2]);
                var amplitudeRatio = ParseFloat(columns[4]);
                // Only the first ratio of exactly 100 sets the target. Ratios 45, 100, 100 make
                // transition 1 the target. The text form uses float.ToString() with the current
                // culture, while parsing uses the invariant culture.
                if (amplitudeRatio == 100f && metabolite.TargetTransitionIndex == -1)
                {
                    metabolite.TargetTransitionIndex = metabolite.MrmTransitionCollection.Count;
                    metabolite.TargetTransition = transition.PrecursorMz.ToString() + "/" + transition.ProductMz.ToString();
                }
                var filter = new MrmChromatogramFilterInformationBean();
                // Each optional column is read only if the line reaches it and it is not empty.
                // Otherwise the filter keeps its default, so short lines never index past the end.
                if (columns.Length > 5)
                {
                    filter.BorderMinimum = columns[5].Length != 0 ? ParseFloat(columns[5]) : filter.BorderMinimum;
                    filter.BorderMaximum = columns.Length > 6 && columns[6].Length != 0 ? ParseFloat(columns[6]) : filter.BorderMaximum;
                    filter.Ms1Tolerance = columns.Length > 7 && columns[7].Length != 0 ? ParseFloat(columns[7]) : filter.Ms1Tolerance;
                    filter.Ms2Tolerance = columns.Length > 8 && columns[8].Length != 0 ? ParseFloat(columns[8]) : filter.Ms2Tolerance;
                    filter.ExtractionType = columns.Length > 9 && columns[9].Length != 0 ? int.Parse(columns[9], CultureInfo.InvariantCulture) : filter.ExtractionType;
                    // Unlike the numeric columns, a present but empty class column is stored as an
                    // empty string.
                    filter.MetaboliteClass = columns.Length > 10 ? columns[10] : filter.MetaboliteClass;
                }
                // All three collections are appended together, so they keep equal length and share
                // the transition index.
                metabolite.MrmTransitionCollection.Add(transition);
                metabolite.AmplitudeRatioCollection.Add(amplitudeRatio);
                metabolite.MrmChromatogramFilterInformationCollection.Add(filter);
            }
            // A second pass is needed because an internal standard may name a metabolite that
            // appears later in the file.
            for (var i = 0; i < metabolites.Count; i++)
            {
                if (metabolites[i].TargetTransitionIndex == -1)
                {
                    metabolites[i].TargetTransitionIndex = 0;
                }
                // The loop does not stop at the first match, so if two metabolites share the
                // standard's name, the later one's index is kept.
                for (var j = 0; j < metabolites.Count; j++)
                {
                    if (metabolites[j].MetaboliteName == internalStandardNames[i])
                    {
                        metabolites[i].InternalStandardID = j;
                    }
                }
            }
            return libraryProperty;
        }

        /// <summary>
        /// Makes one analysis file of each mzML file, the chromatogram keys and indexes of the first file, and its acquisition cycle
        /// </summary>
        public ObservableCollection<AnalysisFileBean> CreateMzmlProject(string[] filePaths, ProjectPropertyBean projectProperty, MzmlPropertyBean mzmlProperty,
            LibraryPropertyBean libraryProperty)
        {
            var analysisFiles = new ObservableCollection<AnalysisFileBean>();
            // A file's ID is its position in filePaths. A path given twice maps to its later index
            // in MzmlFilePathDictionary.
            for (var i = 0; i < filePaths.Length; i++)
            {
                analysisFiles.Add(CreateAnalysisFile(Path.GetFileNameWithoutExtension(filePaths[i]), i, filePaths[i]));
                mzmlProperty.MzmlFilePathDictionary[filePaths[i]] = i;
            }
            // The chromatogram table comes only from the first file. An empty filePaths throws
            // here.
            using (var dataAccess = new MZML_DataAccess(filePaths[0]))
            {
                var chromatograms = dataAccess.GetAllMZML_Chromatogram();
                for (var i = 0; i < chromatograms.Count; i++)
                {
                    // Chromatograms with both m/z equal to 0 get no key and no transition entry.
                    if (chromatograms[i].PrecursorMz == 0f && chromatograms[i].ProductMz == 0f)
                    {
                        continue;
                    }
                    // The key joins both m/z values, rounded to whole numbers. Pairs that round
                    // alike, such as 300.4/150.6 and 299.6/151.2, share one key, and the later
                    // chromatogram index replaces the earlier.
                    mzmlProperty.TransitionChromatogramIndexDictionary[GetTransitionKey(chromatograms[i].PrecursorMz, chromatograms[i].ProductMz)] = i;
                    var transition = new MzmlTransitionBean();
                    transition.PrecursorMz = chromatograms[i].PrecursorMz;
                    transition.ProductMz = chromatograms[i].ProductMz;
                    // This keeps the chromatogram's position in the file's full list, skipped
                    // entries included, so indexes need not be consecutive.
                    transition.ChromatogramIndex = i;
                    mzmlProperty.MzMLPropertyBeanCollection.Add(transition);
                }
                var metabolites = libraryProperty.LibraryMetaboliteMrmTransitionsInformationCollection;
                for (var i = 0; i < metabolites.Count; i++)
                {
                    // Cleared first, so building the project again does not append a second set of
                    // indexes.
                    metabolites[i].ChromatogramIndexCollection.Clear();
                    for (var j = 0; j < metabolites[i].MrmTransitionCollection.Count; j++)
                    {
                        // Each transition gets a chromatogram, however far its m/z is; there is no
                        // tolerance.
                        metabolites[i].ChromatogramIndexCollection.Add(GetNearestChromatogramIndex(mzmlProperty.MzMLPropertyBeanCollection, metabolites[i].MrmTransitionCollection[j]));
                    }
                }
                // Without spectrum data, the existing SWATH experiment table is left unchanged.
                if (projectProperty.UseSpectrumData)
                {
                    SetSwathExperiments(dataAccess.GetAllMZML_Spectrum(), projectProperty);
                }
            }
            return analysisFiles;
        }

        /// <summary>
        /// Makes one analysis file of each measurement of the RDAM files, and the function keys of the first measurement
        /// </summary>
        public ObservableCollection<AnalysisFileBean> CreateRdamProject(string[] filePaths, ProjectPropertyBean projectProperty, RdamPropertyBean rdamProperty)
        {
            var analysisFiles = new ObservableCollection<AnalysisFileBean>();
            for (var i = 0; i < filePaths.Length; i++)
            {
                using (var dataAccess = new RDAMfileDataAccess(filePaths[i]))
                {
                    var fileContent = new RdamFileContentBean();
                    for (var j = 0; j < dataAccess.Measurements.Count; j++)
                    {
                        // IDs run on across all files. If the first file has 2 measurements and
                        // the second has 3, IDs 2, 3 and 4 map to measurements 0, 1 and 2 of the
                        // second file.
                        fileContent.FileIdMeasurementIdDictionary[analysisFiles.Count] = j;
                        analysisFiles.Add(CreateAnalysisFile(dataAccess.Measurements[j].Name, analysisFiles.Count, filePaths[i]));
                    }
                    rdamProperty.RdamFilePathDictionary[filePaths[i]] = rdamProperty.RdamFileContentBeanCollection.Count;
                    rdamProperty.RdamFileContentBeanCollection.Add(fileContent);
                    // Function keys are built only from the first measurement of the first file.
                    // Later files still add their measurements and content bean above.
                    if (i != 0)
                    {
                        continue;
                    }
                    var functions = dataAccess.Measurements[0].Functions;
                    for (var j = 0; j < functions.Count; j++)
                    {
                        // A rounded double such as 300 prints as "300", so these keys take the
                        // same form as GetTransitionKey. A later function with the same rounded
                        // pair replaces the earlier ID.
                        var key = Math.Round((double)functions[j].PrecursorMz, 0).ToString() + StringTable.GetString(-421171400) + Math.Round((double)functions[j].ProductMz, 0).ToString();
                        rdamProperty.TransitionFunctionDictionary[key] = functions[j].FunctionId;
                        // Prefixing the function name keeps functions apart when their rounded m/z
                        // pairs collide.
                        rdamProperty.MetaboliteTransitionFunctionDictionary[functions[j].Name + StringTable.GetString(-421171400) + key] = functions[j].FunctionId;
                        var function = new RdamFunctionElementBean();
                        function.FunctionId = functions[j].FunctionId;
                        function.PrecursorMz = functions[j].PrecursorMz;
                        function.ProductMz = functions[j].ProductMz;
                        rdamProperty.RdamFunctionElementCollection.Add(function);
                    }
                }
            }
            var experiment = new SwathExperimentBean();
            experiment.MsType = MsType.SCAN;
            // RDAM projects get a single scan experiment at key 0. Other keys in the table are not
            // cleared.
            projectProperty.SwathExperimentDictionary[0] = experiment;
            return analysisFiles;
        }

        private AnalysisFileBean CreateAnalysisFile(string fileName, int fileId, string filePath)
        {
            var analysisFile = new AnalysisFileBean();
            analysisFile.Information.AnalysisFileName = fileName;
            analysisFile.Information.AnalysisFileID = fileId;
            analysisFile.Information.AnalysisFilePath = filePath;
            analysisFile.Information.AnalysisFileType = AnalysisFileType.Sample;
            analysisFile.Information.AnalysisFileClass = AnalysisFileType.Sample.ToString();
            // The analytical order is 1-based: file ID 0 has order 1.
            analysisFile.Information.AnalysisFileAnalyticalOrder = fileId + 1;
            return analysisFile;
        }

        private string GetTransitionKey(float precursorMz, float productMz)
        {
            return ((int)Math.Round(precursorMz, 0)).ToString() + StringTable.GetString(-421171400) + ((int)Math.Round(productMz, 0)).ToString();
        }

        private int GetNearestChromatogramIndex(ObservableCollection<MzmlTransitionBean> chromatograms, MrmTransitionBean transition)
        {
            // Stays -1 only when the chromatogram list is empty. Because the comparison is strict,
            // the first of two equally near chromatograms is kept.
            var nearestIndex = -1;
            var minimumDifference = double.MaxValue;
            for (var i = 0; i < chromatograms.Count; i++)
            {
                // The distance is the sum of both absolute m/z differences. For a 300.1/150.2
                // transition, 300/150 gives 0.3 and wins over 300/151, which gives 0.9.
                var difference = Math.Abs(chromatograms[i].PrecursorMz - transition.PrecursorMz) + Math.Abs(chromatograms[i].ProductMz - transition.ProductMz);
                if (difference < minimumDifference)
                {
                    minimumDifference = difference;
                    nearestIndex = chromatograms[i].ChromatogramIndex;
                }
            }
            return nearestIndex;
        }

        /// <summary>
        /// The experiments of one acquisition cycle: the spectra up to the first that repeats the first spectrum's MS level and window
        /// </summary>
        private void SetSwathExperiments(List<MZML_Spectrum> spectra, ProjectPropertyBean projectProperty)
        {
            // The table is rebuilt from scratch, keyed by each spectrum's position within the
            // cycle.
            projectProperty.SwathExperimentDictionary.Clear();
            for (var i = 0; i < spectra.Count; i++)
            {
                // A cycle ends at the first later spectrum that repeats the first one's MS level
                // and isolation window. MS1, SWATH 400–425, SWATH 425–450, MS1 gives three
                // experiments. If no spectrum repeats, every spectrum becomes an experiment.
                if (i > 0 && spectra[i].MsLevel == spectra[0].MsLevel && spectra[i].IsolationWindowLowerMz == spectra[0].IsolationWindowLowerMz &&
                    spectra[i].IsolationWindowUpperMz == spectra[0].IsolationWindowUpperMz)
                {
                    break;
                }
                var experiment = new SwathExperimentBean();
                // MS level 1 is a scan; any other level counts as SWATH.
                experiment.MsType = spectra[i].MsLevel == 1 ? MsType.SCAN : MsType.SWATH;
                experiment.StartMz = spectra[i].IsolationWindowLowerMz;
                experiment.EndMz = spectra[i].IsolationWindowUpperMz;
                projectProperty.SwathExperimentDictionary[i] = experiment;
            }
        }

        private float ParseFloat(string text)
        {
            // Parsing with the invariant culture reads "300.5" the same way on every machine.
            // Empty or non-numeric text throws a FormatException, which is why the optional
            // library columns check for empty text first.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
