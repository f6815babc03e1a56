using System;
using System.ComponentModel;
using System.Linq;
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
            InitializeComponent();
            SmoothingMethodComboBox.ItemsSource = Enum.GetValues(typeof(SmoothingMethod)).Cast<SmoothingMethod>().Distinct();
            BorderLimitComboBox.ItemsSource = Enum.GetValues(typeof(BorderLimit));
            var viewModel = new AnalysisSettingsViewModel(mainWindow.AnalysisFileBeanCollection, mainWindow.CurrentLibraryProperty, mainWindow.CurrentAnalysisParameter, this);
            viewModel.OriginalLibraryFilePath = mainWindow.CurrentLibraryProperty.LibraryFilePath ?? string.Empty;
            viewModel.NewLibraryFilePath = viewModel.OriginalLibraryFilePath;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            DataContext = viewModel;
            Owner = mainWindow;
        }

        /// <summary>
        /// Sets the parameter bean again on a new metabolite choice, so that the view model lists its transitions and target transition
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedMetaboliteID")
            {
                var viewModel = (AnalysisSettingsViewModel)sender;
                viewModel.AnalysisParametersBean = viewModel.AnalysisParametersBean;
            }
        }
    }
}
