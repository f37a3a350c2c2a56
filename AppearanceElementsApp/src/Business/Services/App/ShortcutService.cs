/*
 * Watches key presses and text input in every window of the application and turns them into
 * actions: F1 opens help, Ctrl+Q starts the screenshot tool, and other Ctrl combinations send
 * measurement and quick-select messages. It also tracks two hidden inputs: the key series in
 * _konamiSequence sets AppDeveloperPresent, and typing #features# opens the Insiders dialog.
 * Initialize must be called once to register the handlers, and progress on both inputs is shared
 * across all windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using AppearanceElementsApp.Business.Services.Help;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.Windows.FeatureFlagsWindow;
using AppearanceElementsApp.UI.Windows.MainWindow;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;

namespace AppearanceElementsApp.Business.Services.App;

public class ShortcutService : IShortcutService
{
    private readonly List<Key> _konamiSequence;
    private readonly List<Key> _enteredKonamiKeys;
    private const string _featuresSequence = "#features#";
    private readonly StringBuilder _typedChars;

    public void Initialize()
    {
        // Registering on the Window class with handledEventsToo set to true lets the handlers see
        // keys and text from every window, even after a focused control has already handled them.
        EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnKeyDown), true);
        EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(OnTextInput), true);
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F1)
        {
            IHelpService? helpService = Ioc.Resolve<IHelpService>();
            helpService.ShowHelp(HelpArticles.GetDocId(HelpArticleKey.Welcome));
        }
        else if (e.Key == Key.Q && Keyboard.Modifiers == ModifierKeys.Control)
        {
            // This branch needs exactly Control held; Ctrl+Shift+Q falls through to the next
            // branch and matches nothing there.
            IScreenshotService? screenshotService = Ioc.Resolve<IScreenshotService>();
            screenshotService.TakeScreenshot();
        }
        else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Alt) == 0)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && e.Key == Key.M)
            {
                StrongReferenceMessenger.Default.Send(new TakeMeasurementWithPreviewIntentMessage());
            }
            else if (e.Key == Key.M)
            {
                StrongReferenceMessenger.Default.Send(new TakeMeasurementIntentMessage());
            }
            else if (e.Key is >= Key.D1 and <= Key.D9)
            {
                // Top-row digits map to 1 through 9 by their offset from D1; for example, D3 gives
                // (D3 - D1) + 1 = 3.
                StrongReferenceMessenger.Default.Send(new QuickSelectIntentMessage((int)e.Key - (int)Key.D1 + 1));
            }
        }

        // This check runs for every key, whatever the branches above did; keys outside the
        // sequence are ignored and do not reset progress.
        if (_konamiSequence.Contains(e.Key))
        {
            _enteredKonamiKeys.Add(e.Key);
            List<Key> effectiveKeys = _konamiSequence.Slice(0, Math.Min(_enteredKonamiKeys.Count, _konamiSequence.Count));
            // Progress is valid only while the entered keys equal the sequence prefix of the same
            // length: after Up, Up, Down the first three match. A wrong key clears everything
            // entered so far, including that key itself.
            if (_enteredKonamiKeys.SequenceEqual(effectiveKeys))
            {
                if (_enteredKonamiKeys.Count == _konamiSequence.Count)
                {
                    // Complete Konami sequence detected
                    AppService.Instance.AppDeveloperPresent = true;
                    _enteredKonamiKeys.Clear();
                }
            }
            else
            {
                _enteredKonamiKeys.Clear();
            }
        }
    }
    private void OnTextInput(object sender, TextCompositionEventArgs e)
    {
        _typedChars.Append(e.Text);

        // Keep only the last N characters
        if (_typedChars.Length > _featuresSequence.Length)
        {
            // Trims the buffer to the length of #features#, ten characters; typing x#features#
            // drops the leading x, leaving exactly the sequence.
            _typedChars.Remove(0, _typedChars.Length - _featuresSequence.Length);
        }

        // The match ignores case, and the buffer is cleared afterwards, so the whole sequence must
        // be typed again to reopen the dialog.
        if (_typedChars.ToString().Equals(_featuresSequence, StringComparison.OrdinalIgnoreCase))
        {
            // The same dialog as the Insiders command: only the flags the licences allow
            (Application.Current.MainWindow?.DataContext as MainWindowViewModel)?.OpenInsidersDialogCommand.Execute(null);
            _typedChars.Clear();
        }
    }

    public ShortcutService()
    {
        _konamiSequence =
        [
            Key.Up,
            Key.Up,
            Key.Down,
            Key.Down,
            Key.Left,
            Key.Right,
            Key.Left,
            Key.Right,
            Key.B,
            Key.A
        ];
        _enteredKonamiKeys = [];
        _typedChars = new StringBuilder();
    }
}
