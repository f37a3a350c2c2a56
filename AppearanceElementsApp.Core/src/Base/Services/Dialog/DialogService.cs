/*
 * Shows localized message boxes, yes/no questions, text prompts, error dialogs, modal windows and
 * a progress window, all owned by one parent window. Initialize supplies the version text, the
 * parent window and the dispatcher. Before Initialize is called, a default top-most centered
 * window is the owner and the dispatcher is null, so the message methods run on the calling
 * thread. Those methods go through DispatcherHelper, which blocks until the box closes, so a
 * result captured in a closure can be returned. Keys are resolved through the localization
 * service, falling back to an empty string or to the key itself.
 */
using AppearanceElementsApp.Core.Base.Windows.MessageBoxWindow;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using AppearanceElementsApp.Core.Base.Helpers;

namespace AppearanceElementsApp.Core.Base.Services.Dialog;

public class DialogService(ILocalizationService localizationService) : IDialogService
{
    private readonly ILocalizationService _localizationService = localizationService;
    /// <summary>
    /// This fallback owner is created when the service is constructed, so construction must happen
    /// on a thread that can create WPF windows.
    /// </summary>
    private Window _parentWindow = new()
    {
        WindowStartupLocation = WindowStartupLocation.CenterScreen,
        Topmost = true
    };
    private Dispatcher _dispatcher;
    private string _appVersion = "";

    public void Initialize(string appVersion, object parentWindow, object dispatcher)
    {
        _appVersion = appVersion;
        // A non-Window argument keeps the current owner. A non-Dispatcher argument falls back to
        // that owner's dispatcher.
        _parentWindow = parentWindow as Window ?? _parentWindow;
        _dispatcher = dispatcher as Dispatcher ?? _parentWindow.Dispatcher;
    }

    /// <summary>
    /// Exclamation shares the Warning image. A null or unmapped value returns null, so each caller
    /// picks its own default.
    /// </summary>
    private MessageBoxImage? GetMessageBoxImage(MessageIcons? icon)
    {
        return icon switch
        {
            MessageIcons.Error => MessageBoxImage.Error,
            MessageIcons.Warning => MessageBoxImage.Warning,
            MessageIcons.Exclamation => MessageBoxImage.Warning,
            MessageIcons.Question => MessageBoxImage.Question,
            MessageIcons.Information => MessageBoxImage.Information,
            _ => null
        };
    }

    public void ShowMessageBox(string titleKey, string messageKey, MessageIcons? icon = null)
    {
        // Missing localizations show as empty text here, whereas the yes/no and prompt methods
        // fall back to showing the raw key.
        var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Information;
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            CustomMessageBox.Show(_parentWindow, _localizationService.GetStringFromKey(messageKey) ?? string.Empty, _localizationService.GetStringFromKey(titleKey) ?? string.Empty,
                icon: msgBoxIcon);
        });
    }

    public void ShowMessageBox(string titleKey, string messageKey, object argument, MessageIcons? icon = null)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Information;
            CustomMessageBox.Show(_parentWindow, _localizationService.GetStringFromKey(messageKey, argument) ?? string.Empty, _localizationService.GetStringFromKey(titleKey) ?? string.Empty,
                icon: msgBoxIcon);
        });
    }

    public void ShowMessageBox(string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Information;
            CustomMessageBox.Show(_parentWindow, _localizationService.GetStringFromKey(messageKey, arguments) ?? string.Empty, _localizationService.GetStringFromKey(titleKey) ?? string.Empty,
                icon: msgBoxIcon);
        });
    }

    public void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object argument, MessageIcons? icon = null)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Error;
            // With errorCode 42, the message gains a line "Code: E42" and the title gains "
            // (E42)". Code 0 adds neither. The title always ends with " - " and the version, and a
            // missing localization concatenates as empty text.
            var errorMessage = _localizationService.GetStringFromKey(messageKey, argument) + (errorCode != 0 ? $"\nCode: E{errorCode}" : string.Empty);
            // The first info action opens the feedback window with the composed message and has
            // closeOnInfoAction1 set to false. The second info action runs ShowLogs.
            CustomMessageBox.Show(_parentWindow, errorMessage, _localizationService.GetStringFromKey(titleKey) + (errorCode != 0 ? $" (E{errorCode})" : string.Empty) + " - " + _appVersion,
                infoText1: "Report Error",
                infoAction1: () => OpenFeedbackWindow(errorMessage),
                closeOnInfoAction1: false,
                infoText2: _localizationService.GetStringFromKey("LOC_Log_Files"),
                infoAction2: ShowLogs,
                icon: msgBoxIcon);
        });
    }

    public void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null)
    {
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Error;
            var errorMessage = _localizationService.GetStringFromKey(messageKey, arguments) + (errorCode != 0 ? $"\nCode: E{errorCode}" : string.Empty);
            CustomMessageBox.Show(_parentWindow, errorMessage, _localizationService.GetStringFromKey(titleKey) + (errorCode != 0 ? $" (E{errorCode})" : string.Empty) + " - " + _appVersion,
                infoText1: "Report Error",
                infoAction1: () => OpenFeedbackWindow(errorMessage),
                closeOnInfoAction1: false,
                infoText2: _localizationService.GetStringFromKey("LOC_Log_Files"),
                infoAction2: ShowLogs,
                icon: msgBoxIcon);
        });
    }

    private void OpenErrorInfo(int errorCode) => ShellHelper.ExecuteFile($"https://id.errorinfo.example/E{errorCode}");

    private void ShowLogs()
    {
        var file = RLog.LogFilename;
        if (!string.IsNullOrEmpty(file))
        {
            // Explorer's /select switch opens the folder with the log file selected. Nothing
            // happens when the log file name is empty, and the started task is not awaited.
            AsyncHelper.RunAndForget(ShellHelper.StartProcess("explorer.exe", "/select,\"" + file + "\""));
        }
    }

    private void OpenFeedbackWindow(string errorContext)
    {
        try
        {
            // The feedback types are looked up by name in the entry assembly, so no compile-time
            // reference to them is needed. Each failure is logged, and the window simply does not
            // open.
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                RLog.Error("Failed to get entry assembly for feedback window.");
                return;
            }
            
            var feedbackWindowType = entryAssembly.GetType("AppearanceElementsApp.UI.Windows.FeedbackWindow.FeedbackWindow");
            var feedbackViewModelType = entryAssembly.GetType("AppearanceElementsApp.UI.Windows.FeedbackWindow.FeedbackWindowViewModel");

            if (feedbackWindowType == null || feedbackViewModelType == null)
            {
                RLog.Error("Failed to find FeedbackWindow or FeedbackWindowViewModel types.");
                return;
            }

            var window = Activator.CreateInstance(feedbackWindowType) as Window;

            if (window == null)
            {
                RLog.Error("Failed to create FeedbackWindow instance.");
                return;
            }

            // The view model needs a constructor taking the window and the error text in this
            // order. Otherwise CreateInstance throws, and the catch below logs the failure.
            var viewModel = Activator.CreateInstance(feedbackViewModelType, window, errorContext);
            window.DataContext = viewModel;

            window.Owner = _parentWindow;
            window.ShowDialog();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Failed to open feedback window from error dialog.");
        }
    }

    public bool ShowYesNoMessageBox(string titleKey, string messageKey, MessageIcons? icon = null)
    {
        // The result starts false, so any way of closing the box other than Yes counts as No. The
        // blocking dispatcher call ensures the result is set before it is returned.
        var result = false;
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Question;
            result = CustomMessageBox.Show(_parentWindow, _localizationService.GetStringFromKey(messageKey) ?? messageKey, _localizationService.GetStringFromKey(titleKey) ?? titleKey,
                buttons: MessageBoxButton.YesNo, icon: msgBoxIcon) == MessageBoxResult.Yes;
        });
        return result;
    }

    public bool ShowYesNoMessageBox(string titleKey, string messageKey, object argument, MessageIcons? icon = null)
    {
        var result = false;
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Question;
            result = CustomMessageBox.Show(_parentWindow, _localizationService.GetStringFromKey(messageKey, argument) ?? messageKey, _localizationService.GetStringFromKey(titleKey) ?? titleKey,
                                        buttons: MessageBoxButton.YesNo, icon: msgBoxIcon) == MessageBoxResult.Yes;
        });
        return result;
    }

    public bool ShowYesNoMessageBox(string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null)
    {
        var result = false;
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            var msgBoxIcon = GetMessageBoxImage(icon) ?? MessageBoxImage.Question;
            result = CustomMessageBox.Show(_parentWindow, _localizationService.GetStringFromKey(messageKey, arguments) ?? messageKey, _localizationService.GetStringFromKey(titleKey) ?? titleKey,
                                        buttons: MessageBoxButton.YesNo, icon: msgBoxIcon) == MessageBoxResult.Yes;
        });
        return result;
    }

    public string Prompt(string titleKey, string messageKey, string defaultValue = null, string customActionText = null, Action customAction = null, bool? closeOnCustomAction = false)
    {
        string result = null;
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            // customActionText is treated as a key and localized only when it is non-null, falling
            // back to the text itself.
            result = CustomMessageBox.Prompt(_parentWindow, _localizationService.GetStringFromKey(messageKey) ?? messageKey, _localizationService.GetStringFromKey(titleKey) ?? titleKey, defaultValue, customActionText == null ? null : _localizationService.GetStringFromKey(customActionText) ?? customActionText, customAction, closeOnCustomAction);
        });
        return result;
    }

    public bool? ShowDialog(object dialog)
    {
        // An object that is not a Window is not shown and yields null. Otherwise the result is the
        // dialog result from ShowDialog, and this runs on the calling thread without the
        // dispatcher.
        if (dialog is Window window)
        {
            window.Owner = _parentWindow;
            return window.ShowDialog();
        }
        return null;
    }

    public bool? ShowDialog<TDialog, TViewModel>() where TDialog : class where TViewModel : class
    {
        // TDialog needs a public parameterless constructor. Its DataContext is resolved from the
        // IoC container before the dialog is shown, and TViewModel is not checked for
        // compatibility.
        if (typeof(Window).IsAssignableFrom(typeof(TDialog)))
        {
            if (Activator.CreateInstance(typeof(TDialog)) is Window dialogWindow)
            {
                dialogWindow.Owner = _parentWindow;
                dialogWindow.DataContext = Ioc.Resolve<TViewModel>();
                return dialogWindow.ShowDialog();
            }
        }
        return null;
    }

    public IProcessProgressHandler ShowProgressWindow(string title, IEnumerable<string>? stepTitles)
    {
        IProcessProgressHandler? handler = null;
        DispatcherHelper.ExecuteWithDispatcher(_dispatcher, () =>
        {
            // The window is built on the dispatcher thread and shown without blocking, so this
            // call returns once the window is displayed rather than when the process finishes.
            var window = new Windows.ProcessProgressWindow.ProcessProgressWindow(_localizationService, _dispatcher)
            {
                Owner = _parentWindow
            };

            handler = window.GetHandler();
            if (stepTitles != null) handler.SetSteps(stepTitles);
            handler.SetTitle(title);

            window.Show();
        });
        return handler!; // Assume it's assigned synchronously by ExecuteWithDispatcher
    }
}
