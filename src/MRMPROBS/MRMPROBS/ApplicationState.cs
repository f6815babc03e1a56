namespace AppHost
{
    /// <summary>
    /// State of the running program: its main window and the process the parameter dialog runs
    /// </summary>
    public sealed class ApplicationState
    {
        /// <summary>
        /// Built once when the class is first used; GetInstance always returns this same object.
        /// </summary>
        private static readonly ApplicationState instance = new ApplicationState();
        private readonly ParameterDialogProcess parameterDialogProcess = new ParameterDialogProcess();

        /// <summary>
        /// Static and separate from the instance; it must be set before a progress window opens or
        /// a project is saved, since both read it.
        /// </summary>
        public static MainWindow MainWindow { get; set; }

        public static ApplicationState GetInstance()
        {
            return instance;
        }

        public ParameterDialogProcess GetParameterDialogProcess()
        {
            return parameterDialogProcess;
        }
    }

    /// <summary>
    /// Which process the analysis parameter dialog runs
    /// </summary>
    public sealed class ParameterDialogProcess
    {
        /// <summary>
        /// These flags are independent; nothing here keeps just one of them set.
        /// </summary>
        public bool IsUsedMRMPROBSExecuteTargetMetabolites { get; set; }
        public bool IsUsedMRMPROBSInspectTargetMetabolites { get; set; }
        public bool IsUsedMRMPROBSExecuteAllMetabolites { get; set; }
        public bool IsUsedMRMPROBSInspectAllMetabolites { get; set; }
        public bool IsUsedMRMPROBSReanalysis { get; set; }
        public bool IsUsedOfflineMRMPROBSProcess { get; set; }
    }
}
