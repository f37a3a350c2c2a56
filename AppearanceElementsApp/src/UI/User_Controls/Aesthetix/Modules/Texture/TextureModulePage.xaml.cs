/*
 * Code-behind for a texture module page. The context-menu handlers copy or save the first Image
 * inside the Grid the menu was opened on. The mouse handlers turn the cursor position over an
 * image into source-pixel coordinates and pass them to the view model's command that moves the
 * cell indicator. The button handlers reset zoom borders, and the wheel handler swallows scroll
 * input.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Jalsavo.SeltaVex.Helpers;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.UI.Resources.Shared;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Texture;

public partial class TextureModulePage : UserControl
{
  public TextureModulePage()
  {
    InitializeComponent();
  }

  /// <summary>
  /// Walks from the clicked menu item to its ContextMenu, then to the Grid it was opened on, then
  /// to the first Image below that Grid. Any missing link, or an image with no source, ends the
  /// handler silently.
  /// </summary>
  private void MI_Image_Context_Menu_Copy_Click(object sender, RoutedEventArgs e)
  {
    if (sender is not MenuItem item)
    {
      return;
    }

    if (item.Parent is not ContextMenu contextMenu)
    {
      return;
    }

    if (contextMenu.PlacementTarget is not Grid primaryGrid)
    {
      return;
    }

    if (primaryGrid.FindVisualChildren<Image>().FirstOrDefault() is not { } image)
    {
      return;
    }

    if (image.Source is not { } imageSource)
    {
      return;
    }

    imageSource.ToClipboard();
  }

  /// <summary>
  /// Uses the same lookup as the copy handler, then starts the save task without awaiting it, so
  /// the click returns at once.
  /// </summary>
  private void MI_Image_Context_Menu_Save_Click(object sender, RoutedEventArgs e)
  {
    if (sender is not MenuItem item)
    {
      return;
    }

    if (item.Parent is not ContextMenu contextMenu)
    {
      return;
    }

    if (contextMenu.PlacementTarget is not Grid primaryGrid)
    {
      return;
    }

    if (primaryGrid.FindVisualChildren<Image>().FirstOrDefault() is not { } image)
    {
      return;
    }

    if (image.Source is not { } imageSource)
    {
      return;
    }

    AsyncHelper.RunAndForget(imageSource.ToFile(true));
  }

  private void Cell_Image_MouseDown(object sender, MouseButtonEventArgs e)
  {
    if (e.LeftButton == MouseButtonState.Pressed)
    {
      // While V is held down, no position update is sent.
      if (Keyboard.IsKeyDown(Key.V) == false)
      {
        var image = (Image)sender;
        var positionOverControl = Mouse.GetPosition(sender as Image);
        // Scales the cursor position from displayed size to bitmap pixels and truncates it. For
        // example, X 150 over an ActualWidth of 300 with a PixelWidth of 1024 gives 512. The casts
        // throw unless the sender shows a BitmapSource and its DataContext is the table view
        // model.
        var relativePositionOverControl = new Point(
          (int)((positionOverControl.X / image.ActualWidth) * ((BitmapSource)(image.Source)).PixelWidth),
          (int)((positionOverControl.Y / image.ActualHeight) * ((BitmapSource)(image.Source)).PixelHeight)
        );
        ((ModuleAdaptingTableControlViewModel)(image.DataContext)).UpdateCellIndicatorPositionCommand.Execute(
          relativePositionOverControl);
      }
    }
  }

  /// <summary>
  /// Repeats the mouse-down logic on every move while the left button is held, so the indicator
  /// follows a drag.
  /// </summary>
  private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
  {
    if (e.LeftButton == MouseButtonState.Pressed)
    {
      if (Keyboard.IsKeyDown(Key.V) == false)
      {
        var image = (Image)sender;
        var positionOverControl = Mouse.GetPosition(sender as Image);
        var relativePositionOverControl = new Point(
          (int)((positionOverControl.X / image.ActualWidth) * ((BitmapSource)(image.Source)).PixelWidth),
          (int)((positionOverControl.Y / image.ActualHeight) * ((BitmapSource)(image.Source)).PixelHeight)
        );
        ((ModuleAdaptingTableControlViewModel)(image.DataContext)).UpdateCellIndicatorPositionCommand.Execute(
          relativePositionOverControl);
      }
    }
  }

  private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
  {
    // Resets the first ZoomBorderControl found under the button's nearest parent Grid, and does
    // nothing if there is none.
    var grid = (Grid)((Button)sender).FindParentOfType<Grid>();
    var list = grid.FindVisualChildren<ZoomBorderControl>().ToList();

    if (list != null && list.Count > 0)
    {
      var zb = list.First();
      zb.Reset();
    }
  }

  private void UIElement_OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
  {
    // disable scrolling
    e.Handled = true;
  }

  private void BtnResetAspecImageClick(object sender, RoutedEventArgs e)
  {
    // Resets the named zoom border directly, without searching the visual tree.
    Zb_AspecImage.Reset();
  }
}
