using System.Windows;

namespace AppHost
{
    /// <summary>
    /// Progress of a chromatogram re-processing or of the library from one reference file
    /// </summary>
    public partial class ChromatogramProgressWindow : Window
    {
        public ChromatogramProgressWindow()
        {
            InitializeComponent();
            ApplicationState.MainWindow.IsCancellationRequested = false;
        }
    }
}
