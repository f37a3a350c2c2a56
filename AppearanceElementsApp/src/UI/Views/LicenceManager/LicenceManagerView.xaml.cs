using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace AppearanceElementsApp.UI.Views.LicenceManager
{
    /// <summary>
    /// Interaction logic for LicenceManagerView.xaml
    /// </summary>
    public partial class LicenceManagerView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LicenceManagerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes the licences selected in the grid through the view model's remove command, which takes the
        /// selection as a collection of objects.
        /// </summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems is a non-generic list. It is copied so the command's argument no
            // longer follows the grid's selection. An empty selection sends nothing.
            var selected = new ObservableCollection<object>(PartDaGrdLicences.SelectedItems.Cast<object>());
            if (selected.Count > 0 && DataContext is LicenceManagerViewModel viewModel)
            {
                viewModel.RemoveKeysCommand.Execute(selected);
            }
        }
    }
}
