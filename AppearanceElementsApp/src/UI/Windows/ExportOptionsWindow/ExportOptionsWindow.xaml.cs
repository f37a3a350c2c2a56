/*
 * Shows a dialog of export options where the proceed button sets DialogResult to true before
 * closing, so a caller of ShowDialog sees true when the user proceeds. The paired view model
 * exposes the compression level and the file-inclusion flag as observable properties.
 */
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

using Jalsavo.Sdk.Porter.Business;

namespace AppearanceElementsApp.UI.Windows.ExportOptionsWindow
{
    /// <summary>
    /// Interaction logic for ExportOptionsWindow.xaml
    /// </summary>
    public partial class ExportOptionsWindow : Window
    {
        public ExportOptionsWindow()
        {
            InitializeComponent();
        }

        private void Btn_Proceed_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }

    public partial class ExportOptionsWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private ExportCompressionLevel _compressionLevel;

        [ObservableProperty]
        private bool _includeFiles;

        public ExportOptionsWindowViewModel(string type)
        {

        }
    }

}
