using System.Windows;
using System.Windows.Controls;

namespace AppHost
{
    /// <summary>
    /// Progress of a pipeline run; Stop asks the running worker to cancel
    /// </summary>
    public partial class ProcessProgressWindow : Window
    {
        public ProcessProgressWindow()
        {
            InitializeComponent();
            ApplicationState.MainWindow.IsCancellationRequested = false;
        }

        public ProgressBar MainProgressBar
        {
            get { return MsAcquisitionProgressBar; }
        }

        public ProgressBar SubProgressBar
        {
            get { return AnalysisProgressBar; }
        }

        public Button CancelButton
        {
            get { return StopButton; }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationState.MainWindow.IsCancellationRequested = true;
            StopButton.IsEnabled = false;
        }
    }
}
