/*
 * Code-behind for the effect-finish module view. Its reset buttons restore a zoom control's
 * default view. It swallows mouse-wheel events. When the circular Aspec area is resized, it asks
 * the view model to rebuild its arcs to fit the new size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppearanceElementsApp.UI.Resources.Shared;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.EffectFinish;

/// <summary>
/// Interaction logic for EffectFinishModulePage.xaml
/// </summary>
public partial class EffectFinishModulePage : UserControl
{
    public EffectFinishModulePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Walks up from the clicked button to its enclosing Border and resets only the first
    /// ZoomBorderControl found below it. If the Border holds none, nothing happens.
    /// </summary>
    private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
    {
        var zoomboxes = ((Button)sender).FindParentOfType<Border>().FindVisualChildren<ZoomBorderControl>().ToList();
        if (zoomboxes != null && zoomboxes.Count > 0)
        {
            zoomboxes.First().Reset();
        }
    }

    private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Marking the event handled stops the wheel from reaching controls further up the tree.
        e.Handled = true;
    }

    /// <summary>
    /// Runs only when the DataContext is the expected view model. Otherwise the resize is ignored.
    /// </summary>
    private void PartAspecCircle_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is EffectFinishModuleViewModel vm)
        {
            double w = e.NewSize.Width;
            double h = e.NewSize.Height;

            // Center
            double cx = w / 2.0;
            double cy = h / 2.0;

            // Radius
            double r = w / 2.0;

            // Arc length divider for the desired arc length
            double arcLengthToDivider = 36000.0 / (2.0 * Math.PI * r);

            // For example, a width of 200 gives a radius of 100 and a circumference of about
            // 628.3, so the divider is 36000 / 628.3 ≈ 57.3.
            vm.GenerateAspecArcs(cx, cy, r, 6, arcLengthToDivider);
        }
    }

    private void BtnResetAspecImageClick(object sender, RoutedEventArgs e)
    {
        this.Zb_AspecImage.Reset();
    }
}
