namespace Jalsavo.SeltaVex.Services.Dialog;

/// <summary>
/// The icon a message box shows. The upper-case names are other spellings of <see cref="Information"/> and
/// <see cref="Error"/>, kept because callers use both.
/// </summary>
public enum MessageIcons
{
    Information,
    Warning,
    Error,
    Question,
    Exclamation,
    Cancel,
    Alert,
    Critical,

    /// <summary>
    /// Aliases share values, so ToString may give either name for them.
    /// </summary>
    INFO = Information,
    ERROR = Error,
}
