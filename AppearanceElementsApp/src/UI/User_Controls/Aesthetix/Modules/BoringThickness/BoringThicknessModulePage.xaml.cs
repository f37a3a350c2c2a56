using AppearanceElementsApp.UI.Resources.Shared;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness
{
    public partial class BoringThicknessModulePage : UserControl
    {
        public BoringThicknessModulePage()
        {
            InitializeComponent();
        }

        private void Btn_Reset_Image_View_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var btn = (System.Windows.Controls.Button)sender;
            // Searches only the button's nearest enclosing Grid, so each reset button resets its
            // own image. Only the first zoom border found is reset, and none found does nothing.
            var border = btn.FindParentOfType<Grid>();
            var zoomBorders = border.FindVisualChildren<ZoomBorderControl>().ToList();
            if (zoomBorders != null && zoomBorders.Count > 0)
            {
                zoomBorders.First().Reset();
            }
        }

        private void BtnResetAspecImageClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Zb_Aspec_Image.Reset();
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Check if DataContext is BoringThicknessModuleViewModel
            if (DataContext is not BoringThicknessModuleViewModel viewModel)
                return;

            // Check that the sender is a Canvas
            if (sender is not Canvas canvas)
                return;

            // Get mouse position relative to the Canvas
            var position = e.GetPosition(canvas);

            // Set the cursor based on the mouse position
            Mouse.OverrideCursor = viewModel.GetHoverCursor(position);
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, not just this canvas, so without
        /// clearing it here the hover cursor would stay everywhere.
        /// </summary>
        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // Reset the cursor when the mouse leaves the Canvas
            Mouse.OverrideCursor = null;
        }


    }
}
