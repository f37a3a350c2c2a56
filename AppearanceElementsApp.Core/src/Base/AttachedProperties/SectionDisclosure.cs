/*
 * Attached properties that turn any FrameworkElement into a collapsible section. Turning IsEnabled
 * on collapses the section, a left press on a header whose Toggles points at it flips IsOpen, and
 * a press elsewhere in the same window closes it. Outside presses are caught through the host
 * window's PreviewMouseDown, and that window is remembered in a private property. When there is no
 * window yet, or the section unloads, subscribing waits for Loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace AppearanceElementsApp.Core.Base.AttachedProperties;

public static class SectionDisclosure
{
    /// <summary>
    /// Each change clears all of a section's hooks before subscribing again, so repeated toggling
    /// leaves at most one subscription of each kind.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty    = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),             typeof(SectionDisclosure), new PropertyMetadata(false, OnIsEnabledChanged));
    /// <summary>
    /// Defaults to true, the same state forced when IsEnabled turns off.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty       = DependencyProperty.RegisterAttached("IsOpen",    typeof(bool),             typeof(SectionDisclosure), new PropertyMetadata(true));
    /// <summary>
    /// Set on a header element and pointing at the section it opens and closes; the press handler
    /// goes on the header.
    /// </summary>
    public static readonly DependencyProperty TogglesProperty      = DependencyProperty.RegisterAttached("Toggles",   typeof(FrameworkElement), typeof(SectionDisclosure), new PropertyMetadata(null!, OnTogglesChanged));
    /// <summary>
    /// Read per section at press time, so one section can opt out of closing on outside presses.
    /// </summary>
    public static readonly DependencyProperty ClosesOnPressOutsideProperty = DependencyProperty.RegisterAttached("ClosesOnPressOutside", typeof(bool), typeof(SectionDisclosure), new PropertyMetadata(true));
    /// <summary>
    /// Kept so DetachOutsideWatch can unsubscribe from the right window once Window.GetWindow no
    /// longer finds it.
    /// </summary>
    private static readonly DependencyProperty WatchedWindowProperty = DependencyProperty.RegisterAttached("WatchedWindow", typeof(Window), typeof(SectionDisclosure), new PropertyMetadata(null));

    public static void SetIsEnabled(DependencyObject element, bool value)            => element.SetValue(IsEnabledProperty, value);
    public static bool GetIsEnabled(DependencyObject element)                        => (bool)element.GetValue(IsEnabledProperty);

    public static void SetIsOpen(DependencyObject element, bool value)               => element.SetValue(IsOpenProperty, value);
    public static bool GetIsOpen(DependencyObject element)                           => (bool)element.GetValue(IsOpenProperty);

    public static void SetToggles(DependencyObject element, FrameworkElement? value) => element.SetValue(TogglesProperty, value);
    public static FrameworkElement? GetToggles(DependencyObject element)             => (FrameworkElement?)element.GetValue(TogglesProperty);

    public static void SetClosesOnPressOutside(DependencyObject element, bool value) => element.SetValue(ClosesOnPressOutsideProperty, value);
    public static bool GetClosesOnPressOutside(DependencyObject element)             => (bool)element.GetValue(ClosesOnPressOutsideProperty);

    private static void OnIsEnabledChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
    {
        if (element is not FrameworkElement section) return;

        section.Unloaded -= OnUnloaded;
        section.Loaded -= OnLoadedAttach;
        DetachOutsideWatch(section);
        if (args.NewValue is not true) { SetIsOpen(section, true); return; }   // feature off: always open

        // Unloaded removes the window watch and defers reattaching to the next Loaded.
        section.Unloaded += OnUnloaded;
        AttachOutsideWatch(section);
        SetIsOpen(section, false);                                              // feature on: start collapsed
    }

    private static void OnTogglesChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
    {
        if (element is not FrameworkElement section) return;

        // Removing first keeps one subscription when Toggles is reassigned; a null value leaves
        // the header unhooked.
        section.PreviewMouseLeftButtonDown -= OnHeaderPressed;
        if (args.NewValue is FrameworkElement) section.PreviewMouseLeftButtonDown += OnHeaderPressed;
    }

    private static void OnHeaderPressed(object sender, MouseButtonEventArgs args)
    {
        // The sender is the header, so its Toggles value yields the section; presses are ignored
        // while the section's feature is off.
        if (GetToggles((DependencyObject)sender) is not { } section || !GetIsEnabled(section)) return;

        bool willOpen = !GetIsOpen(section);
        // When closing, keyboard focus is cleared if it sits inside the section.
        if (!willOpen && section.IsKeyboardFocusWithin) Keyboard.ClearFocus();
        SetIsOpen(section, willOpen);
    }

    private static void OnUnloaded(object sender, RoutedEventArgs args)
    {
        FrameworkElement section = (FrameworkElement)sender;
        DetachOutsideWatch(section);
        section.Loaded -= OnLoadedAttach;
        // Removing before adding avoids a duplicate handler if Unloaded fires twice before Loaded.
        section.Loaded += OnLoadedAttach;
    }

    private static void AttachOutsideWatch(FrameworkElement section)
    {
        DetachOutsideWatch(section);
        // Window.GetWindow returns null before the section is in a window's tree, so subscribing
        // is deferred to Loaded.
        if (Window.GetWindow(section) is { } window) { window.PreviewMouseDown += OnWindowPressed; section.SetValue(WatchedWindowProperty, window); }
        else section.Loaded += OnLoadedAttach;
    }

    private static void OnLoadedAttach(object sender, RoutedEventArgs args)
    {
        FrameworkElement section = (FrameworkElement)sender;
        // One-shot: the handler removes itself and rechecks IsEnabled, which may have turned off
        // while waiting.
        section.Loaded -= OnLoadedAttach;
        if (GetIsEnabled(section)) AttachOutsideWatch(section);
    }

    private static void DetachOutsideWatch(FrameworkElement section)
    {
        // Unloaded comes after the section left its window, so the window it watches is remembered
        if (section.GetValue(WatchedWindowProperty) is Window window) window.PreviewMouseDown -= OnWindowPressed;
        section.ClearValue(WatchedWindowProperty);
    }

    private static void OnWindowPressed(object sender, MouseButtonEventArgs args)
    {
        // OriginalSource is the object actually hit. Example: with sections A and B open, a press
        // inside B closes only A.
        if (sender is not Window window || args.OriginalSource is not DependencyObject pressed) return;

        foreach (FrameworkElement section in OpenSections(window))
            if (GetClosesOnPressOutside(section) && !PressLandedInside(section, pressed))
            {
                if (section.IsKeyboardFocusWithin) Keyboard.ClearFocus();
                SetIsOpen(section, false);
            }
    }

    private static bool PressLandedInside(FrameworkElement section, DependencyObject pressedOn)
    {
        // Climbs from the hit object towards the root, using visual parents for visuals, falling
        // back to the logical parent when there is none, and logical parents for anything else.
        for (DependencyObject? current = pressedOn; current is not null; )
        {
            if (ReferenceEquals(current, section)) return true;
            if (current is Visual or Visual3D)
            {
                if (section.IsAncestorOf(current))return true;
                current = VisualTreeHelper.GetParent(current) ?? System.Windows.LogicalTreeHelper.GetParent(current);
            }
            else current = System.Windows.LogicalTreeHelper.GetParent(current);
        }

        return false;
    }

    private static List<FrameworkElement> OpenSections(Window window)
    {
        // Collected into a list first, so closing sections afterwards does not disturb the walk.
        List<FrameworkElement> found = [];
        Walk(window);
        return found;

        void Walk(DependencyObject node)
        {
            // Depth-first, parent before children; a nested open section is collected along with
            // its open ancestor.
            if (node is FrameworkElement section && GetIsEnabled(section) && GetIsOpen(section)) found.Add(section);
            for (int i = 0, n = VisualTreeHelper.GetChildrenCount(node); i < n; i++) Walk(VisualTreeHelper.GetChild(node, i));
        }
    }
}
