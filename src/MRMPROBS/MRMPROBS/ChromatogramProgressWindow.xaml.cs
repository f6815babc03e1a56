using System.Windows;

namespace AppHost
{
    /// <summary>
    /// Progress of a chromatogram re-processing or of the library from one reference file; Stop asks the running worker to cancel
    /// </summary>
    public partial class ChromatogramProgressWindow : Window
    {
        public ChromatogramProgressWindow()
        {
            InitializeComponent();
            // Clears a stop left from an earlier run so the new worker does not cancel at once.
            ApplicationState.MainWindow.IsCancellationRequested = false;
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationState.MainWindow.IsCancellationRequested = true;
            // The flag stays set until the next progress window is made.
            StopButton.IsEnabled = false;
        }
    }
}
