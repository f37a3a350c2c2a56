/*
 * A content control with a string Header, empty by default, and an IsFoldable flag, false by
 * default. Neither property has a change callback, so the class itself never reacts to them and
 * any use is left to its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.User_Controls.Shared.Sections;

/// <summary>
/// A content section with a header that can be marked as foldable.
/// </summary>
public class FoldingSection : ContentControl
{
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(FoldingSection), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IsFoldableProperty =
        DependencyProperty.Register(nameof(IsFoldable), typeof(bool), typeof(FoldingSection), new PropertyMetadata(false));

    /// <summary>
    /// Overrides the default style key so the style keyed by FoldingSection is looked up instead of
    /// ContentControl's.
    /// </summary>
    static FoldingSection() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FoldingSection),
            new FrameworkPropertyMetadata(typeof(FoldingSection)));

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public bool IsFoldable
    {
        get => (bool)GetValue(IsFoldableProperty);
        set => SetValue(IsFoldableProperty, value);
    }
}
