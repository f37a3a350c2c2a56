/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.MeasurementResultsPanel
{
    public partial class MeasurementResultsPanel : UserControl
    {
        public MeasurementResultsPanel()
        {
            InitializeComponent();
        }
    }
}
