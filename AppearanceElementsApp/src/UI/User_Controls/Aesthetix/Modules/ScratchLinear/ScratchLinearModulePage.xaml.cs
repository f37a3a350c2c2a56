/*
 * Code-behind for a module page: its buttons reset zoomable image views, and its wheel handler
 * stops mouse-wheel events from bubbling further.
 */
using AppearanceElementsApp.UI.Resources.Shared;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.ScratchLinear;

public partial class ScratchLinearModulePage : UserControl
{
    public ScratchLinearModulePage()
    {
        InitializeComponent();
    }
    
    private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
    {
        // Climbs from the clicked button to its nearest Border, then resets only the first
        // ZoomBorderControl found beneath it; finding none does nothing.
        var zoomBorder = VisualTreeHelpers.FindParentOfType<Border>((Button)sender);
        var zoomBorderControls = VisualTreeHelpers.FindVisualChildren<ZoomBorderControl>(zoomBorder).ToList();

        if (zoomBorderControls is not null && zoomBorderControls.Count > 0)
        {
            zoomBorderControls.First().Reset();
        }
    }

    private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Marking the event handled keeps ancestor elements from also reacting to the wheel.
        e.Handled = true;
    }

    private void BtnResetAspecImageClick(object sender, RoutedEventArgs e)
    {
        Zb_Aspec_Image.Reset();
    }
}
