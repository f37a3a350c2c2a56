/*
 * Code-behind for an image page. Context-menu items copy or save the picture inside the grid the
 * menu opened on. Left-button presses and drags turn the pointer into bitmap pixel coordinates for
 * the data context's indicator command. Reset buttons restore zoom controls, and wheel events are
 * marked handled so they stop routing.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.UI.Resources.Shared;
using Jalsavo.SeltaVex.Helpers;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.HighGloss;

public partial class HighGlossModulePage : UserControl
{
   public HighGlossModulePage()
   {
      InitializeComponent();
   }

   private void MI_Image_Context_Menu_Copy_Click(object sender, RoutedEventArgs e)
   {
      if (sender is MenuItem item)
      {
         // The item's parent must be a ContextMenu, or the cast throws. The menu must have opened
         // on a Grid, otherwise the handler returns without doing anything.
         if (((ContextMenu)item.Parent).PlacementTarget is not Grid grid)
         {
            return;
         }

         // Only the first Image found among the grid's descendants is used. A missing image or
         // source ends the handler silently.
         Image? imageElement = grid.FindVisualChildren<Image>().FirstOrDefault();
         if (imageElement == null)
         {
            return;
         }

         var source = imageElement.Source;
         if (source == null)
         {
            return;
         }

         UiHelper.ToClipboard(source);
      }
   }

   private void MI_Image_Context_Menu_Save_Click(object sender, RoutedEventArgs e)
   {
      if (sender is MenuItem item)
      {
         if (((ContextMenu)item.Parent).PlacementTarget is not Grid grid)
         {
            return;
         }

         Image? imageElement = grid.FindVisualChildren<Image>().FirstOrDefault();
         if (imageElement == null)
         {
            return;
         }

         var source = imageElement.Source;
         if (source == null)
         {
            return;
         }

         // The save is started without awaiting, so the click handler returns at once.
         source.ToFile(true).RunAndForget();
      }
   }

   private void Tams_Image_MouseDown(object sender, MouseButtonEventArgs e)
   {
      // While V is held, clicks leave the indicator where it is.
      if (e.LeftButton == MouseButtonState.Pressed && !Keyboard.IsKeyDown(Key.V))
      {
         var img = (Image)sender;
         Point position = Mouse.GetPosition(sender as Image);
         // Scales the displayed position to bitmap pixels and truncates it. For example, X 150 on
         // an image 300 wide whose bitmap is 1000 pixels wide gives 150 / 300 * 1000 = 500. The
         // source must be a BitmapSource and the data context the table view model, or the casts
         // throw.
         Point coords = new((int)(position.X / img.ActualWidth * ((BitmapSource)img.Source).PixelWidth),
            (int)(position.Y / img.ActualHeight * ((BitmapSource)img.Source).PixelHeight));

         ((AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl.ModuleAdaptingTableControlViewModel)img.DataContext)
            .UpdateTamsIndicatorPositionCommand
            .Execute(coords);
      }
   }

   private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
   {
      // Repeats the press conversion on every move while the left button is down, so dragging
      // keeps updating the indicator.
      if (e.LeftButton == MouseButtonState.Pressed && !Keyboard.IsKeyDown(Key.V))
      {
         var img = (Image)sender;
         Point position = Mouse.GetPosition(sender as Image);
         Point coords = new((int)(position.X / img.ActualWidth * ((BitmapSource)img.Source).PixelWidth),
            (int)(position.Y / img.ActualHeight * ((BitmapSource)img.Source).PixelHeight));

         ((AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl.ModuleAdaptingTableControlViewModel)img.DataContext)
            .UpdateTamsIndicatorPositionCommand
            .Execute(coords);
      }
   }

   private void Btn_Reset_Image_View_Click(object sender, RoutedEventArgs e)
   {
      // Searches upward for the nearest Border and resets only the first ZoomBorderControl inside
      // it. If none is found, nothing changes.
      var borders = ((Button)sender).FindParentOfType<Border>().FindVisualChildren<ZoomBorderControl>().ToList();
      if (borders is { Count: > 0 })
      {
         borders.First().Reset();
      }
   }

   private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
   {
      e.Handled = true;
   }

   private void BtnResetTamsImageClick(object sender, RoutedEventArgs e)
   {
      Zb_Tams_Image.Reset();
   }
}
