/*
 * Code-behind for an image page. Its context-menu items copy an image to the clipboard or save it
 * to a file. Left-button presses and drags on an image are mapped from on-screen coordinates to
 * bitmap pixel coordinates and passed to the bound view model's indicator command. Buttons reset
 * zoom containers, and mouse-wheel events on the hooked element are swallowed. The handlers share
 * no state; each finds its targets through the sender, the visual tree or the named zoom border.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalsavo.SeltaVex.Helpers;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.UI.Resources.Shared;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.LowGloss;

/// <summary>
/// Interaction logic for LowGlossModulePage.xaml
/// </summary>
public partial class LowGlossModulePage : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LowGlossModulePage" /> class.
    /// </summary>

    public LowGlossModulePage()
    {
        InitializeComponent();
    }

    private void MI_Image_Context_Menu_Copy_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            // PlacementTarget is the element the context menu was opened on. Only a Grid target is
            // handled, and any other target ends the handler silently.
            Grid? grid = ((ContextMenu)menuItem.Parent).PlacementTarget as Grid;

            if (grid == null) return;

            // Only the first Image among the grid's visual descendants is used, so a grid holding
            // several images always copies the first one.
            Image? image = grid.FindVisualChildren<Image>().FirstOrDefault();

            if (image == null) return;

            ImageSource? source = image.Source;

            if (source == null) return;

            UiHelper.ToClipboard(source);
        }
    }

    private void MI_Image_Context_Menu_Save_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            Grid? grid = ((ContextMenu)menuItem.Parent).PlacementTarget as Grid;

            if (grid == null) return;

            Image? image = grid.FindVisualChildren<Image>().FirstOrDefault();

            if (image == null) return;

            ImageSource? source = image.Source;

            if (source == null) return;

            // The save task is handed to RunAndForget instead of being awaited, so the click
            // handler returns before saving finishes.
            AsyncHelper.RunAndForget(UiHelper.ToFile(source));
        }
    }

    private void Tams_Image_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // A press with left Ctrl held is ignored here and leaves the indicator where it is.
        if (e.LeftButton == MouseButtonState.Pressed && !Keyboard.IsKeyDown(Key.LeftCtrl))
        {
            Image image = (Image)sender;
            Point local = Mouse.GetPosition(sender as Image);
            // The position is scaled from displayed size to bitmap pixels and truncated to whole
            // pixels. For example, an image shown 400 wide over a 1600-pixel bitmap, clicked at
            // x=100, gives 100/400*1600 = 400. Source must be a BitmapSource to supply PixelWidth
            // and PixelHeight.
            Point point = new((int)((local.X / image.ActualWidth) * ((BitmapSource)image.Source).PixelWidth),
                (int)((local.Y / image.ActualHeight) * ((BitmapSource)image.Source).PixelHeight));

            ((ModuleAdaptingTableControlViewModel)image.DataContext).UpdateTamsIndicatorPositionCommand.Execute(point);
        }
    }
    private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
    {
        // Uses the same mapping as the mouse-down handler, so dragging with the left button keeps
        // moving the indicator under the pointer.
        if (e.LeftButton == MouseButtonState.Pressed && !Keyboard.IsKeyDown(Key.LeftCtrl))
        {
            Image image = (Image)sender;
            Point local = Mouse.GetPosition(sender as Image);
            Point point = new((int)((local.X / image.ActualWidth) * ((BitmapSource)image.Source).PixelWidth),
                (int)((local.Y / image.ActualHeight) * ((BitmapSource)image.Source).PixelHeight));

            ((ModuleAdaptingTableControlViewModel)image.DataContext).UpdateTamsIndicatorPositionCommand.Execute(point);
        }
    }

    private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
    {
        // Walks up to the button's nearest Border ancestor, then resets only the first
        // ZoomBorderControl inside it.
        var zoomBorders =
            ((Button)sender).FindParentOfType<Border>().FindVisualChildren<ZoomBorderControl>().ToList();
        if (zoomBorders != null && zoomBorders.Count > 0)
            zoomBorders.First().Reset();
    }

    /// <summary>
    /// Handles the MouseWheel event of the UIElement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
    private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Marking the wheel event handled stops it from bubbling to parent elements.
        e.Handled = true;
    }


    /// <summary>
    /// Handles the Click event of the BtnResetTamsImage control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void BtnResetTamsImageClick(object sender, RoutedEventArgs e)
    {
       
        // Resets the zoom border named in XAML, independent of which button was pressed.
        Zb_Tams_Image.Reset();
    }
}
