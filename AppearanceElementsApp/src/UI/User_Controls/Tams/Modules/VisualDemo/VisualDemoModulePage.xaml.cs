/*
 * Code-behind for the demo module page; its only logic resets the zoom of the image view that
 * contains the clicked reset button.
 */
using System.Windows.Controls;
using AppearanceElementsApp.UI.Resources.Shared;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.VisualDemo
{
    /// <summary>
    /// Interaction logic for VisualDemoModulePage.xaml
    /// </summary>
    public partial class VisualDemoModulePage : UserControl
    {
        public VisualDemoModulePage()
        {
            InitializeComponent();
        }

        private void Btn_Reset_Image_View_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast throws if the handler is attached to anything other than a Button.
            var border = VisualTreeHelpers.FindParentOfType<Border>((Button)sender);
            List<ZoomBorderControl>? list = VisualTreeHelpers
                .FindVisualChildren<ZoomBorderControl>(border)
                .ToList();
            // Only the first zoom control found inside the enclosing border is reset; if there is
            // none, nothing happens.
            if (list != null && list.Count > 0)
            {
                list.First().Reset();
            }
        }
    }
}
