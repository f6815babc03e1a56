using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Zenronex.Altevio.RalsaBex;

namespace AppHost
{
    /// <summary>
    /// The main window: the project, its analysis files and results, and the menus that start each process
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool isProcessing;
        private ChromatogramResultSet currentChromatogramResultSet;
        private AnalysisFileBean libraryReferenceFile;

        public MainWindow()
        {
            InitializeComponent();
            ApplicationState.MainWindow = this;
            MolecularProperty = new MolecularPropertyBean(Path.Combine(AppContext.BaseDirectory, "Resources", "ElementIsotopes.tsv"));
            ClearProject();
        }

        public string ProjectFolderPath { get; set; }
        public string ProjectFilePath { get; set; }
        public ProjectPropertyBean CurrentProjectProperty { get; set; }
        public ProjectPropertyBean AnalyzedProjectProperty { get; set; }
        public MzmlPropertyBean CurrentMzmlProperty { get; set; }
        public RdamPropertyBean CurrentRdamProperty { get; set; }
        public ObservableCollection<AnalysisFileBean> AnalysisFileBeanCollection { get; set; }
        public LibraryPropertyBean CurrentLibraryProperty { get; set; }
        public AnalysisParametersBean CurrentAnalysisParameter { get; set; }
        public MolecularPropertyBean MolecularProperty { get; set; }
        public DataTable QuantitativeResultTable { get; set; }
        public DataTable NormalizedResultTable { get; set; }
        public PrincipalComponentAnalysisResult PrincipalComponentAnalysisResult { get; set; }
        public bool IsProjectUpdatedFlag { get; set; }
        public bool IsLibraryUpdatedFlag { get; set; }
        public bool IsProjectAnalyzed { get; set; }
        public bool IsCancellationRequested { get; set; }

        public ObservableCollection<AnalysisFileBean> AnalysisFileCollection
        {
            get { return AnalysisFileBeanCollection; }
        }

        public PrincipalComponentAnalysisResult ImagingMsStatisticsAnalysisViewModelCollection
        {
            get { return PrincipalComponentAnalysisResult; }
            set { PrincipalComponentAnalysisResult = value; }
        }

        public ChromatogramResultSet CurrentChromatogramResultSet
        {
            get { return currentChromatogramResultSet; }
            set { currentChromatogramResultSet = value; }
        }

        public ChromatogramResultSet DisplayedChromatogramResultSet
        {
            get { return CurrentChromatogramResultSet; }
            set { CurrentChromatogramResultSet = value; }
        }

        public bool IsProcessing
        {
            get { return isProcessing; }
            set
            {
                isProcessing = value;
                Cursor = value ? Cursors.Wait : null;
            }
        }

        /// <summary>
        /// The analysis files the file navigator lists
        /// </summary>
        public IEnumerable FileNavigatorSource
        {
            get { return AnalysisFileBeanCollection; }
        }

        public IEnumerable FileNavigatorItems
        {
            get { return AnalysisFileDataGrid.ItemsSource; }
            set { AnalysisFileDataGrid.ItemsSource = value; }
        }

        public bool IsCancelRequest()
        {
            return IsCancellationRequested;
        }

        public void ProgressBehaviorOnTheWindow(bool processing)
        {
            IsProcessing = processing;
        }

        public void DataPreprocessingBehaviorWhenAnalysingIsCancelled()
        {
            ClearProjectResults();
        }

        /// <summary>
        /// Removes the results of both pipelines from every analysis file
        /// </summary>
        public void ClearProjectResults()
        {
            for (var i = 0; i < AnalysisFileBeanCollection.Count; i++)
            {
                AnalysisFileBeanCollection[i].AnalysisResult.Clear();
                AnalysisFileBeanCollection[i].AnalysisFileIncludedChromatogram.Clear();
            }
            IsProjectAnalyzed = false;
            QuantitativeResultTable = null;
            NormalizedResultTable = null;
            QuantitativeResultDataGrid.ItemsSource = null;
            NormalizedResultDataGrid.ItemsSource = null;
            CurrentChromatogramResultSet = null;
            RefreshAnalysisFileView();
        }

        /// <summary>
        /// Saves the project when it has a project file, and shows the files again
        /// </summary>
        public void UpdateProjectFiles()
        {
            if (!string.IsNullOrEmpty(ProjectFilePath))
            {
                new ChromatogramExtractor().SaveProjectFile(ProjectFilePath);
                IsProjectUpdatedFlag = false;
                IsLibraryUpdatedFlag = false;
            }
            RefreshAnalysisFileView();
        }

        /// <summary>
        /// Makes the file of the last library run the reference file of the library
        /// </summary>
        public void UpdateLibraryProperty()
        {
            CurrentLibraryProperty.ReferenceAnalysisFileBean = libraryReferenceFile;
        }

        public void RefreshAnalysisFileView()
        {
            AnalysisFileDataGrid.ItemsSource = null;
            AnalysisFileDataGrid.ItemsSource = FileNavigatorSource;
        }

        public void RefreshChromatogramViewer()
        {
        }

        public void RefreshChromatogramView()
        {
            RefreshChromatogramViewer();
        }

        private void ClearProject()
        {
            ProjectFolderPath = null;
            ProjectFilePath = null;
            CurrentProjectProperty = new ProjectPropertyBean();
            CurrentMzmlProperty = new MzmlPropertyBean();
            CurrentRdamProperty = new RdamPropertyBean();
            AnalysisFileBeanCollection = new ObservableCollection<AnalysisFileBean>();
            CurrentLibraryProperty = new LibraryPropertyBean();
            CurrentAnalysisParameter = new AnalysisParametersBean();
            ClearProjectResults();
        }
    }
}
