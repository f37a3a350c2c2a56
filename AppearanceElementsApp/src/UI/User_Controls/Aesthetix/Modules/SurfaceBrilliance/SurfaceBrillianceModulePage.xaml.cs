/*
 * Code-behind for the surface brilliance page that connects mouse, menu and button events to its
 * view models and zoom controls. The copy and save context-menu items find the first Image inside
 * the Grid that the menu opened on and send that image's source to the clipboard or to a file.
 * Pressing or dragging with the left button on the gloss image turns the cursor position into
 * bitmap pixel coordinates and passes them to the image's table view model to move the gloss
 * indicator. A list selection switches between measurement and table views, and the reset buttons
 * restore zoom controls.
 */
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;
using Jalsavo.SeltaVex.Helpers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.UI.Resources.Shared;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using Jalsavo.SeltaVex.Services.Ioc;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.SurfaceBrilliance;

public partial class SurfaceBrillianceModulePage
{
    public SurfaceBrillianceModulePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The menu's PlacementTarget is the Grid the context menu was opened on, so the image comes
    /// from that Grid and not from the menu item; any link missing in the chain ends the handler
    /// quietly.
    /// </summary>
    private void MI_Image_Context_Menu_Copy_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem clickedMenuItem) return;
        if (clickedMenuItem.Parent is not ContextMenu contextMenu) return;
        if (contextMenu.PlacementTarget is not Grid parentGrid) return;

        Image? img = parentGrid.FindVisualChildren<Image>().FirstOrDefault();
        if (img is null) return;

        ImageSource? imgSource = img.Source;
        if (imgSource is null)
            return;

        imgSource.ToClipboard();
    }

    /// <summary>
    /// Finds its image the same way as the copy handler; the file write is started without being
    /// awaited.
    /// </summary>
    private void MI_Image_Context_Menu_Save_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem clickedMenuItem) return;
        if (clickedMenuItem.Parent is not ContextMenu contextMenu) return;
        if (contextMenu.PlacementTarget is not Grid parentGrid) return;

        Image? img = parentGrid.FindVisualChildren<Image>().FirstOrDefault();
        if (img is null) return;

        ImageSource? imgSource = img.Source;
        if (imgSource is null)
            return;
        
        imgSource.ToFile(true).RunAndForget();
    }

    /// <summary>
    /// Holding V suppresses the indicator update, so a press with V down leaves the gloss indicator
    /// where it is.
    /// </summary>
    private void Gloss_Image_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed
        && !Keyboard.IsKeyDown(Key.V))
        {
            // Both casts throw if the sender is not an Image or its Source is not a BitmapSource.
            Image imageSender = (Image)sender;
            Point relativePoint = Mouse.GetPosition(sender as Image);
            // Calculate the relative position of the click on the image
            Point imageRelativeMousePosition = new Point(
                (int)((relativePoint.X / imageSender.ActualWidth) * ((BitmapSource)imageSender.Source).PixelWidth),
                (int)((relativePoint.Y / imageSender.ActualHeight) * ((BitmapSource)imageSender.Source).PixelHeight)
            );
            // The image's DataContext must be the table control view model, which owns the command
            // that moves the indicator.
            ModuleAdaptingTableControlViewModel vm = (ModuleAdaptingTableControlViewModel)imageSender.DataContext;
            vm.UpdateGlossIndicatorPositionCommand.Execute(imageRelativeMousePosition);
        }
    }

    /// <summary>
    /// Repeats the press logic while the left button is held, so dragging keeps moving the
    /// indicator; plain mouse moves with no button down do nothing.
    /// </summary>
    private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed
            && !Keyboard.IsKeyDown(Key.V))
        {
            Image imageSender = (Image)sender;
            Point relativePoint = Mouse.GetPosition(sender as Image);
            // Calculate the relative position of the click on the image
            Point imageRelativeMousePosition = new Point(
                (int)((relativePoint.X / imageSender.ActualWidth) * ((BitmapSource)imageSender.Source).PixelWidth),
                (int)((relativePoint.Y / imageSender.ActualHeight) * ((BitmapSource)imageSender.Source).PixelHeight)
            );

            ModuleAdaptingTableControlViewModel vm = (ModuleAdaptingTableControlViewModel)imageSender.DataContext;
            vm.UpdateGlossIndicatorPositionCommand.Execute(imageRelativeMousePosition);
        }
    }

    /// <summary>
    /// Walks up to the nearest Border around the button and resets only the first ZoomBorderControl
    /// found beneath it.
    /// </summary>
    private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
    {
        var imgZoomBorders =
            ((Button)sender).FindParentOfType<Border>()
            .FindVisualChildren<ZoomBorderControl>().ToList();
        if (imgZoomBorders is not null && imgZoomBorders.Count > 0)
        {
            imgZoomBorders.First().Reset();
        }
    }

    /// <summary>
    /// Only the first newly selected item is read, and its Tag picks the view; any other Tag, or a
    /// DataContext of another type, changes nothing.
    /// </summary>
    private void MainViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is SurfaceBrillianceModuleViewModel viewModel && e.AddedItems.Count > 0)
        {
            var selectedItem = e.AddedItems[0] as ListViewItem;
            var selectedView = selectedItem?.Tag as string;

            switch (selectedView)
            {
                case "Measure":
                    viewModel.NavigateToMeasurementViewCommand.Execute(null);
                    break;
                case "Table":
                    viewModel.NavigateToTableViewCommand.Execute(null);
                    break;
            }
        }
    }

    /// <summary>
    /// Marking the event handled stops it from reaching the controls that would otherwise zoom on
    /// the wheel.
    /// </summary>
    private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Disable mouse wheel zooming
        e.Handled = true;
    }

    private void BtnResetSpecImageClick(object sender, RoutedEventArgs e)
    {
        Zb_SpecImage.Reset();
    }

    private void BtnResetAspecImageClick(object sender, RoutedEventArgs e)
    {
        Zb_AspecImage.Reset();
    }
}
