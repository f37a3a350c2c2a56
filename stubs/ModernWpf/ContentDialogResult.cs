// Stand-in for ModernWpf.Controls.ContentDialogResult: which button closed a content dialog.
namespace ModernWpf.Controls;

/// <summary>
/// The button a content dialog was closed with.
/// </summary>
public enum ContentDialogResult
{
    /// <summary>No button (closed or cancelled).</summary>
    None,

    /// <summary>The primary button (e.g. Yes).</summary>
    Primary,

    /// <summary>The secondary button (e.g. No).</summary>
    Secondary
}
