namespace Jalsavo.SeltaVex.Services.Dialog;

/// <summary>
/// Shows the app's message boxes, prompts, dialogs and progress windows. Titles and messages are
/// localisation keys (LOC_*); arguments are formatted into the localised message.
/// </summary>
public interface IDialogService
{
    #region Setup

    /// <summary>Sets the version shown in error titles, the owner window (a WPF Window) and its dispatcher.</summary>
    void Initialize(string appVersion, object parentWindow, object dispatcher);

    #endregion

    #region Message boxes

    /// <summary>
    /// The overloads differ only in the message arguments: none, one object, or an array.
    /// </summary>
    void ShowMessageBox(string titleKey, string messageKey, MessageIcons? icon = null);
    void ShowMessageBox(string titleKey, string messageKey, object argument, MessageIcons? icon = null);
    /// <summary>
    /// An object[] argument binds to this overload rather than the single-object one.
    /// </summary>
    void ShowMessageBox(string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null);

    /// <summary>Shows an error with its code (E{code}) and buttons to report it and to open the log files.</summary>
    void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object argument, MessageIcons? icon = null);
    /// <summary>
    /// Same as above with several arguments; errorCode 42 appears as E42.
    /// </summary>
    void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null);

    /// <summary>Asks a yes/no question; true for yes.</summary>
    bool ShowYesNoMessageBox(string titleKey, string messageKey, MessageIcons? icon = null);
    bool ShowYesNoMessageBox(string titleKey, string messageKey, object argument, MessageIcons? icon = null);
    bool ShowYesNoMessageBox(string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null);

    /// <summary>
    /// Asks for a text (the title and message are localisation keys); null when cancelled. An optional extra
    /// button runs <paramref name="customAction"/> and may close the prompt.
    /// </summary>
    string? Prompt(string window_title, string message, string? defaultValue = null, string? customActionText = null,
        Action? customAction = null, bool? closeOnCustomAction = false);

    #endregion

    #region Dialogs

    /// <summary>Shows a dialog window modally over the parent window; null if it is not a window.</summary>
    bool? ShowDialog(object dialog);

    /// <summary>Creates a <typeparamref name="TDialog"/> window with a resolved <typeparamref name="TViewModel"/> and shows it modally.</summary>
    bool? ShowDialog<TDialog, TViewModel>() where TDialog : class where TViewModel : class;

    /// <summary>Opens a progress window with optional steps and returns its handler.</summary>
    IProcessProgressHandler ShowProgressWindow(string title, IEnumerable<string>? stepTitles = null);

    #endregion
}
