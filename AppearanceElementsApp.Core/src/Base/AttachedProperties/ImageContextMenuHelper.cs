using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppearanceElementsApp.Core.Base.Helpers;
using FontAwesome6;
using FontAwesome6.Svg;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.Core.Base.AttachedProperties;

/// <summary>
///     Provides a helper class that allows client content to enable an image context menu
/// </summary>
public static class ImageContextMenuHelper
{
    /// <summary>
    /// Attached flag, false by default. Only Image and Grid targets react to a change; setting it
    /// on any other element has no effect.
    /// </summary>
    public static readonly DependencyProperty EnableContextMenuProperty =
        DependencyProperty.RegisterAttached(
            "EnableContextMenu",
            typeof(bool),
            typeof(ImageContextMenuHelper),
            new PropertyMetadata(false, OnEnableContextMenuChanged));

    /// <summary>
    /// Resolved once, when the class is first touched, so the service must be registered before any
    /// element sets the flag.
    /// </summary>
    private static readonly ILocalizationService _localizationService =
        Ioc.Resolve<ILocalizationService>();

    /// <summary>
    ///     Gets a value that indicates whether images in the element should show a copy and save popup menu.
    /// </summary>
    public static bool GetEnableContextMenu(DependencyObject obj)
    {
        return (bool)obj.GetValue(EnableContextMenuProperty);
    }

    /// <summary>
    ///     Sets a value that indicates whether images in the element should show a copy and save popup menu.
    /// </summary>
    public static void SetEnableContextMenu(DependencyObject obj, bool value)
    {
        obj.SetValue(EnableContextMenuProperty, value);
    }

    /// <summary>
    ///     Handles changes to the EnableContextMenuProperty and adds menu to images.
    /// </summary>
    private static void OnEnableContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // images
        if (d is Image image)
        {
            if (e.NewValue is true)
            {
                CreateMenu(image);
                // Weak subscriptions keep these static handlers from holding the element alive.
                // The menu is rebuilt on every Loaded and dropped on every Unloaded.
                WeakEventManager<Image, RoutedEventArgs>.AddHandler(image, nameof(Image.Loaded), OnElementLoaded);
                WeakEventManager<Image, RoutedEventArgs>.AddHandler(image, nameof(Image.Unloaded), OnElementUnloaded);
            }
            else
            {
                RemoveMenu(image);
                WeakEventManager<Image, RoutedEventArgs>.RemoveHandler(image, nameof(Image.Loaded), OnElementLoaded);
                WeakEventManager<Image, RoutedEventArgs>.RemoveHandler(image, nameof(Image.Unloaded), OnElementUnloaded);
            }
        }

        // grids (e.g. image element)
        if (d is Grid grid)
        {
            if (e.NewValue is true)
            {
                CreateMenu(grid);
                WeakEventManager<Grid, RoutedEventArgs>.AddHandler(grid, nameof(Grid.Loaded), OnElementLoaded);
                WeakEventManager<Grid, RoutedEventArgs>.AddHandler(grid, nameof(Grid.Unloaded), OnElementUnloaded);
            }
            else
            {
                RemoveMenu(grid);
                WeakEventManager<Grid, RoutedEventArgs>.RemoveHandler(grid, nameof(Grid.Loaded), OnElementLoaded);
                WeakEventManager<Grid, RoutedEventArgs>.RemoveHandler(grid, nameof(Grid.Unloaded), OnElementUnloaded);
            }
        }
    }

    /// <summary>
    ///     Creates a context menu with copy and save options for the target element.
    /// </summary>
    private static void CreateMenu(FrameworkElement element)
    {
        // An image keeps its existing menu, so a repeated Loaded does not rebuild it. A grid's
        // menu is always rebuilt because its set of visible children may have changed.
        if (element.ContextMenu is not null && element is Image)
        {
            return;
        }

        if (element.ContextMenu is not null && element is Grid)
        {
            RemoveMenu(element);
        }

        try
        {
            ContextMenu menu = new();
            List<Image> targetImages = new();

            // find images from visual tree
            if (element is Image elementImage)
            {
                targetImages.Add(elementImage);
            }

            else if (element is Grid grid)
            {
                // Only direct children that are visible now are listed. An image shown later
                // appears only after the next rebuild. An image hidden later stays listed and is
                // filtered when the menu opens.
                foreach (UIElement child in grid.Children)
                {
                    if (child is Image { Visibility: Visibility.Visible } childImage)
                    {
                        targetImages.Add(childImage);
                    }
                }
            }

            // An empty grid also counts as not single. It gets merged items and separators with no
            // per-image entries, and the opening handler hides them because fewer than two copy
            // items are usable.
            bool singleImage = targetImages.Count == 1;

            // for multiple images add merged options
            if (!singleImage)
            {
                MenuItem copyMergedMenuItem = new()
                {
                    Header = _localizationService.GetStringFromKey("LOC_Copy_Merged_Image_To_Clipboard"),
                    Icon = CreateIcon("Regular_Copy"),
                    Tag = element,
                    Name = "CopyMerged"
                };

                copyMergedMenuItem.Click += OnCopyMergedMenuItemClick;
                menu.Items.Add(copyMergedMenuItem);

                MenuItem saveMergedMenuItem = new()
                {
                    Header = _localizationService.GetStringFromKey("LOC_Save_Merged_Image_To_File"),
                    Icon = CreateIcon("Regular_FloppyDisk"),
                    Tag = element,
                    Name = "SaveMerged"
                };

                saveMergedMenuItem.Click += OnSaveMergedMenuItemClick;
                menu.Items.Add(saveMergedMenuItem);

                menu.Items.Add(new Separator());
            }

            // add options for copy/save for each image
            int imageIndex = 0;
            foreach (Image image in targetImages)
            {
                // Numbering starts at 1 (Copy_1, Copy_2, ...). The opening handler finds these
                // items by the "Copy_" prefix, so the prefix must stay unique to per-image copy
                // items.
                imageIndex++;

                // create item for copy
                string? elementName = singleImage || string.IsNullOrEmpty(image.Name)
                    ? null
                    : Application.Current.TryFindResource($"LOC_Element_{image.Name}")?.ToString();

                MenuItem copyMenuItem = new()
                {
                    Header = string.IsNullOrEmpty(elementName)
                        ? _localizationService.GetStringFromKey("LOC_Copy_To_Clipboard")
                        : _localizationService.GetStringFromKey("LOC_Copy_To_Clipboard_With_Title", elementName),
                    Icon = CreateIcon("Regular_Copy"),
                    Tag = image,
                    Name = $"Copy_{imageIndex}"
                };

                copyMenuItem.Click += OnCopyMenuItemClick;
                menu.Items.Add(copyMenuItem);
            }

            if (!singleImage)
            {
                menu.Items.Add(new Separator());
            }

            // create item for save
            imageIndex = 0;
            // Save entries follow all copy entries, so the two actions stay grouped.
            foreach (Image image in targetImages)
            {
                // create item for save
                string? elementName = singleImage || string.IsNullOrEmpty(image.Name)
                    ? null
                    : Application.Current.TryFindResource($"LOC_Element_{image.Name}")?.ToString();

                MenuItem saveMenuItem = new()
                {
                    Header = string.IsNullOrEmpty(elementName)
                        ? _localizationService.GetStringFromKey("LOC_Save_Image_To_File")
                        : _localizationService.GetStringFromKey("LOC_Save_Image_To_File_With_Title", elementName),
                    Icon = CreateIcon("Regular_FloppyDisk"),
                    Tag = image,
                    Name = $"Save_{imageIndex}"
                };

                saveMenuItem.Click += OnSaveMenuItemClick;
                menu.Items.Add(saveMenuItem);
            }

            // assign context menu to element
            menu.Opened += ContextMenuOpening;
            element.ContextMenu = menu;
        }
        catch (Exception exception)
        {
            // On failure no new menu is assigned. A grid has already lost its previous menu at
            // this point.
            RLog.Error(exception, "Unable to create image context menu.");
        }
    }

    /// <summary>
    ///     Handles opening the context menu.
    /// </summary>
    private static void ContextMenuOpening(object sender, RoutedEventArgs routedEventArgs)
    {
        if (sender is not ContextMenu menu)
        {
            return;
        }

        // The count of copy items whose image is visible and has a source decides whether
        // separators and merged items show. The raw number of menu items does not.
        var copyItems = menu.Items.OfType<MenuItem>()
            .Where(item => item.Name.StartsWith("Copy_"))
            .Select(item => item.Tag as Image)
            .Where(image => image is { Visibility: Visibility.Visible, Source: not null })
            .ToArray();

        int availableItems = copyItems.Length;

        foreach (MenuItem item in menu.Items.OfType<MenuItem>())
        {
            // Merged items are tagged with the grid, so here they follow the grid's visibility.
            // The count-based checks below then override them.
            if (item.Tag is FrameworkElement { Visibility: Visibility.Visible })
            {
                item.Visibility = Visibility.Visible;
            }
            else
            {
                item.Visibility = Visibility.Collapsed;
            }
        }

        foreach (Separator separator in menu.Items.OfType<Separator>())
        {
            // With at most one usable image, merging is meaningless, so separators and merged
            // actions are collapsed.
            separator.Visibility = availableItems <= 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        // show/hide merged copy item
        MenuItem? copyMergedItem = menu.Items
            .OfType<MenuItem>()
            .FirstOrDefault(item => item.Name == "CopyMerged");

        if (copyMergedItem is not null)
        {
            copyMergedItem.Visibility = availableItems <= 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        // show/hide merged save item
        MenuItem? saveMergedMenuItem = menu.Items
            .OfType<MenuItem>()
            .FirstOrDefault(item => item.Name == "SaveMerged");

        if (saveMergedMenuItem is null)
        {
            return;
        }

        saveMergedMenuItem.Visibility = availableItems <= 1 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    ///     Removes the context menu and unsubscribes from events to prevent memory leaks.
    /// </summary>
    private static void RemoveMenu(FrameworkElement element)
    {
        try
        {
            // unsubscribe from context menu opening
            if (element.ContextMenu is not null)
            {
                element.ContextMenu.ContextMenuOpening -= ContextMenuOpening;

                foreach (MenuItem item in element.ContextMenu.Items.OfType<MenuItem>())
                {
                    item.Click -= OnCopyMenuItemClick;
                    item.Click -= OnSaveMenuItemClick;
                }

                // Clearing the property lets a later CreateMenu build a fresh menu instead of
                // returning early for an image.
                element.ContextMenu = null;
            }
        }
        catch (Exception exception)
        {
            RLog.Error(exception, "Unable to clean up image context menu.");
        }
    }

    /// <summary>
    ///     Creates a FontAwesome icon from the specified name.
    /// </summary>
    private static ImageAwesome CreateIcon(string iconName)
    {
        // Enum.Parse throws for an unknown icon name, which aborts the whole menu inside
        // CreateMenu's try. The colour is null if the NormalText resource is absent.
        return new ImageAwesome
        {
            Icon = Enum.Parse<EFontAwesomeIcon>(iconName),
            Width = 16,
            Height = 16,
            PrimaryColor = (Brush?)Application.Current.TryFindResource("NormalText")
        };
    }

    /// <summary>
    ///     Handles the Loaded event for elements with context menus.
    /// </summary>
    private static void OnElementLoaded(object? sender, RoutedEventArgs? e)
    {
        if (sender is FrameworkElement element)
        {
            CreateMenu(element);
        }
    }

    /// <summary>
    ///     Handles the Unloaded event for elements with context menus.
    /// </summary>
    private static void OnElementUnloaded(object? sender, RoutedEventArgs? e)
    {
        if (sender is FrameworkElement element)
        {
            RemoveMenu(element);
        }
    }

    /// <summary>
    ///     Handles the Copy menu item click.
    /// </summary>
    private static void OnCopyMenuItemClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem { Tag: Image image })
        {
            CopyImageToClipboard(image);
        }
    }

    /// <summary>
    ///     Handles the save menu item click.
    /// </summary>
    private static void OnSaveMenuItemClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem { Tag: Image image })
        {
            // The handler returns before the save finishes. Errors are logged inside
            // SaveImageToFile.
            SaveImageToFile(image).RunAndForget();
        }
    }

    /// <summary>
    ///     Handles the merged copy menu item click.
    /// </summary>
    private static void OnCopyMergedMenuItemClick(object sender, RoutedEventArgs e)
    {
        // Images are read from the grid at click time, so this can differ from the images listed
        // when the menu was built.
        List<ImageSource> images = GetImagesToMerge(sender);
        if (images.Count == 0)
        {
            return;
        }

        images.MergeToImageSource()
            .ToClipboard();
    }

    /// <summary>
    ///     Gets all visible image source objects from a FrameworkElement (Grid).
    /// </summary>
    private static List<ImageSource> GetImagesToMerge(object sender)
    {
        List<ImageSource> sources = new();

        // Anything other than a menu item tagged with a grid yields an empty list, which the
        // callers treat as nothing to do.
        if (sender is not MenuItem { Tag: Grid grid })
        {
            return sources;
        }

        foreach (UIElement child in grid.Children)
        {
            if (child is Image { Visibility: Visibility.Visible } image)
            {
                sources.Add(image.Source);
            }
        }

        return sources;
    }

    /// <summary>
    ///     Handles the merged save menu item click.
    /// </summary>
    private static void OnSaveMergedMenuItemClick(object sender, RoutedEventArgs e)
    {
        List<ImageSource> images = GetImagesToMerge(sender);
        if (images.Count == 0)
        {
            return;
        }

        // The handler returns before the file is written.
        images.MergeToImageSource()
            .ToFile(true)
            .RunAndForget();
    }

    /// <summary>
    ///     Copies the source of a given image element to the clipboard.
    /// </summary>
    private static void CopyImageToClipboard(Image image)
    {
        try
        {
            image.Source.ToClipboard();
        }
        catch (Exception exception)
        {
            RLog.Warning(exception, "Unable to copy image to clipboard.");
        }
    }

    /// <summary>
    ///     Saves the source of a given image element to a selected file.
    /// </summary>
    private static async Task SaveImageToFile(Image image)
    {
        try
        {
            await image.Source.ToFile(true);
        }
        catch (Exception exception)
        {
            RLog.Warning(exception, "Unable to save image to file.");
        }
    }
}
