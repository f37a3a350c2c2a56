/*
 * Code-behind for the polishing quality page that only adjusts view state: it resets image zoom
 * from buttons and stops mouse-wheel events from travelling further up the element tree.
 */
using AppearanceElementsApp.UI.Resources.Shared;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppearanceElementsApp.UI.Stores;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.PolishingQuality
{
    /// <summary>
    /// Interaction logic for PolishingQualityModulePage.xaml
    /// </summary>
    public partial class PolishingQualityModulePage
    {
        #region Constructors
        public PolishingQualityModulePage()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods

        /// <summary>
        /// The button sits inside a Border that also holds the image's zoom control. The handler
        /// walks up from the clicked button to the nearest Border, then searches that Border's
        /// visual descendants.
        /// </summary>
        private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
        {
            var zoomBorders =
                VisualTreeHelpers
                    .FindParentOfType<Border>((Button)sender)
                    .FindVisualChildren<ZoomBorderControl>().ToList();
            
            // When that Border contains no zoom control, nothing is reset. When it contains
            // several, only the first one found is reset.
            if (zoomBorders != null && zoomBorders.Count > 0)
            {
                zoomBorders.First().Reset();
            }
        }
        private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the routed wheel event handled stops it bubbling to ancestors, so handlers
            // higher up that ignore handled events never see it.
            e.Handled = true;
        }

        private void BtnResetAspecImageClick(object sender, RoutedEventArgs e)
        {
            Zb_Aspec_Image.Reset();
        }
        #endregion
    }
}
