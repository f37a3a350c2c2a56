using System;
using System.Windows;

namespace AppearanceElementsApp.Core.Base.Windows.MessageBoxWindow;

public static class CustomMessageBox
{
    /// <summary>
    /// Displays a message box.
    /// </summary>
    /// <remarks>A max. of two info buttons are available.</remarks>
    /// <param name="owner"></param>
    /// <param name="message">The message.</param>
    /// <param name="title">The title.</param>
    /// <param name="buttons">The buttons.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="infoText1">The text for the first info button.</param>
    /// <param name="infoAction1">The action to be executed by clicking the first info button.</param>
    /// <param name="closeOnInfoAction1">Closes the message box after clicking the <b>first</b> info button.</param>
    /// <param name="infoText2">The text for the second info button.</param>
    /// <param name="infoAction2">The action to be executed by clicking the second info button.</param>
    /// <param name="closeOnInfoAction2">Closes the message box after clicking the <b>second</b> info button.</param>
    public static MessageBoxResult Show(Window owner,
                                        string message,
                                        string title,
                                        MessageBoxButton buttons = MessageBoxButton.OK,
                                        MessageBoxImage icon = MessageBoxImage.None,
                                        string? infoText1 = null,
                                        Action? infoAction1 = null,
                                        bool? closeOnInfoAction1 = false,
                                        string? infoText2 = null,
                                        Action? infoAction2 = null,
                                        bool? closeOnInfoAction2 = false)
    {
        // Turns each literal backslash-n pair in the text into a real line break, so messages
        // given with escaped newlines still show on separate lines.
        var msgBox = new CustomMessageBoxWindow(message.Replace("\\n", Environment.NewLine), title, buttons, icon, infoText1, infoAction1, closeOnInfoAction1, infoText2, infoAction2, closeOnInfoAction2)
        {
            Owner = owner,
        };
        msgBox.ShowDialog();
        // ShowDialog blocks until the window closes, so Result holds the button the user chose.
        return msgBox.Result;
    }

    /// <summary>
    /// Shows an OK/Cancel input box with at most one info button and the text field pre-filled with
    /// defaultValue.
    /// </summary>
    public static string? Prompt(Window owner,
        string message,
        string title,
        string? defaultValue = null,
        string? infoText1 = null,
        Action? infoAction1 = null,
        bool? closeOnInfoAction1 = false)
    {
        var msgBox = new CustomMessageBoxWindow(message.Replace("\\n", Environment.NewLine), title, MessageBoxButton.OKCancel,
            MessageBoxImage.None, infoText1, infoAction1, closeOnInfoAction1, null, null, false, true, defaultValue)
        {
            Owner = owner,
        };

        msgBox.ShowDialog();

        // Null means the box was not confirmed with OK, as opposed to an empty entry.
        return msgBox.Result == MessageBoxResult.OK ? msgBox.InputText : null;
    }
}
