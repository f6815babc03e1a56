using System.Windows;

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

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationState.MainWindow.IsCancellationRequested = true;
            StopButton.IsEnabled = false;
        }
    }
}
