/*
 * Declares a WPF dialog contract covering message boxes, error messages, yes/no questions, a text
 * prompt, modal windows and a progress window. Initialize takes the parent Window and a Dispatcher
 * that implementations are given for showing these dialogs.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;

namespace AppearanceElementsApp.Core.Base.Services.Dialog
{
    public interface IDialogService
    {
        void Initialize(Window parentWindow, Dispatcher dispatcher);

        /// <summary>
        /// The three overloads take no argument, one argument or an argument array, the same shapes
        /// as the GetStringFromKey overloads of ILocalizationService.
        /// </summary>
        void ShowMessageBox(string titleKey, string messageKey, MessageBoxImage? icon = null);
        void ShowMessageBox(string titleKey, string messageKey, object argument, MessageBoxImage? icon = null);
        void ShowMessageBox(string titleKey, string messageKey, object[] arguments, MessageBoxImage? icon = null);

        void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object argument, MessageBoxImage? icon = null);
        void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object[] arguments, MessageBoxImage? icon = null);

        bool ShowYesNoMessageBox(string titleKey, string messageKey, MessageBoxImage? icon = null);
        bool ShowYesNoMessageBox(string titleKey, string messageKey, object argument, MessageBoxImage? icon = null);
        bool ShowYesNoMessageBox(string titleKey, string messageKey, object[] arguments, MessageBoxImage? icon = null);

        string Prompt(string titleKey, string messageKey, string defaultValue = null, string customActionText = null, Action customAction = null, bool? closeOnCustomAction = false);

        bool? ShowDialog(Window dialog);

        /// <summary>
        /// Returns an IProcessProgressWindowHandler, and step titles left null here can be passed
        /// later through its SetSteps.
        /// </summary>
        IProcessProgressWindowHandler ShowProgressWindow(string title, System.Collections.Generic.IEnumerable<string> stepTitles = null);
    }
}
