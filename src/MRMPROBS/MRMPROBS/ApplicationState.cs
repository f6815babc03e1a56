namespace AppHost
{
    /// <summary>
    /// State of the running program: its main window and the process the parameter dialog runs
    /// </summary>
    public sealed class ApplicationState
    {
        private static readonly ApplicationState instance = new ApplicationState();
        private readonly MSDecResultsToAnalysis resultsToAnalysis = new MSDecResultsToAnalysis();

        public static MainWindow MainWindow { get; set; }

        public static ApplicationState GetInstance()
        {
            return instance;
        }

        public string ProjectFolderPath
        {
            get { return MainWindow.ProjectFolderPath; }
        }

        public MSDecResultsToAnalysis GetMSDecResultsToAnalysis()
        {
            return resultsToAnalysis;
        }
    }

    /// <summary>
    /// Which process the analysis parameter dialog runs
    /// </summary>
    public sealed class MSDecResultsToAnalysis
    {
        public bool IsUsedMRMPROBSExecuteTargetMetabolites { get; set; }
        public bool IsUsedMRMPROBSInspectTargetMetabolites { get; set; }
        public bool IsUsedMRMPROBSExecuteAllMetabolites { get; set; }
        public bool IsUsedMRMPROBSInspectAllMetabolites { get; set; }
        public bool IsUsedMRMPROBSReanalysis { get; set; }
        public bool IsUsedOfflineMRMPROBSProcess { get; set; }

        public bool GetIsUsedMRMPROBSExecuteTargetMetabolites()
        {
            return IsUsedMRMPROBSExecuteTargetMetabolites;
        }

        public bool GetIsUsedMRMPROBSInspectTargetMetabolites()
        {
            return IsUsedMRMPROBSInspectTargetMetabolites;
        }

        public bool GetIsUsedMRMPROBSExecuteAllMetabolites()
        {
            return IsUsedMRMPROBSExecuteAllMetabolites;
        }

        public bool GetIsUsedMRMPROBSInspectAllMetabolites()
        {
            return IsUsedMRMPROBSInspectAllMetabolites;
        }

        public bool GetIsUsedMRMPROBSReanalysis()
        {
            return IsUsedMRMPROBSReanalysis;
        }

        public bool GetIsUsedOfflineMRMPROBSProcess()
        {
            return IsUsedOfflineMRMPROBSProcess;
        }
    }
}
