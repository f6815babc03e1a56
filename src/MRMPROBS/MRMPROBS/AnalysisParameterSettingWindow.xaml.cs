/*
 * Builds the analysis parameter dialog from the main window's current project: its analysis files,
 * library and analysis parameters. The constructor fills the two option lists from their enums,
 * hands the project state to a view model and binds the dialog to it.
 */
using System;
using System.Windows;
using Zenronex.Altevio.RalsaBex;

namespace AppHost
{
    /// <summary>
    /// The analysis parameter dialog; its OK command re-runs the targeted or the offline pipeline
    /// </summary>
    public partial class AnalysisParameterSettingWindow : Window
    {
        public AnalysisParameterSettingWindow(MainWindow mainWindow)
        {
            // Must come first: the combo boxes named below exist only after the XAML has been
            // loaded.
            InitializeComponent();
            SmoothingMethodComboBox.ItemsSource = Enum.GetValues(typeof(SmoothingMethod));
            BorderLimitComboBox.ItemsSource = Enum.GetValues(typeof(BorderLimit));
            var viewModel = new AnalysisSettingsViewModel(mainWindow.AnalysisFileBeanCollection, mainWindow.CurrentLibraryProperty, mainWindow.CurrentAnalysisParameter, this);
            // A library with no file path gives an empty string here, so both path properties
            // start as the same non-null value.
            viewModel.OriginalLibraryFilePath = mainWindow.CurrentLibraryProperty.LibraryFilePath ?? string.Empty;
            viewModel.NewLibraryFilePath = viewModel.OriginalLibraryFilePath;
            DataContext = viewModel;
            // Makes the main window the owner, so the dialog stays in front of it.
            Owner = mainWindow;
        }
    }
}
