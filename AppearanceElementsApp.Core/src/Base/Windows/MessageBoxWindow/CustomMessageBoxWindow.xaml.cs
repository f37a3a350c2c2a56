/*
 * Builds and runs the dialog window behind the static message box helpers: the constructor fills
 * in text, optional info buttons and an optional input box, logs a summary, then chooses buttons
 * and icon. The three standard buttons are reused for several layouts, so the click handlers and
 * the key handler decide what a click means by checking which buttons are visible. Result stays at
 * its default, MessageBoxResult.None, unless a handler sets it before closing. InputText reads the
 * text box directly, so it is only meaningful while the window and its controls exist.
 */
using AppearanceElementsApp.Core.Base.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using System;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;

namespace AppearanceElementsApp.Core.Base.Windows.MessageBoxWindow;

public partial class CustomMessageBoxWindow : Window
{
    /// <summary>
    /// Read only by the info click handlers; a null flag from the caller becomes false.
    /// </summary>
    private readonly bool _closeOnInfoAction1;
    private readonly bool _closeOnInfoAction2;

    /// <summary>
    /// Either action may be null, in which case clicking the matching button only logs and possibly
    /// closes.
    /// </summary>
    private readonly Action? _infoAction1;
    private readonly Action? _infoAction2;

    public MessageBoxResult Result { get; private set; }
    public string InputText => InputBox.Text;

    public CustomMessageBoxWindow(string message,
        string title,
        MessageBoxButton buttons,
        MessageBoxImage icon = MessageBoxImage.None,
        string? infoText1 = null,
        Action? infoAction1 = null,
        bool? closeOnInfoAction1 = false,
        string? infoText2 = null,
        Action? infoAction2 = null,
        bool? closeOnInfoAction2 = false,
        bool showInputBox = false,
        string? defaultValue = null)
    {
        // Must run first, since every named control used below is created here.
        InitializeComponent();

        Title = title;
        MessageText.Text = message;
        _infoAction1 = infoAction1;
        _infoAction2 = infoAction2;

        _closeOnInfoAction1 = closeOnInfoAction1.GetValueOrDefault();
        _closeOnInfoAction2 = closeOnInfoAction2.GetValueOrDefault();

        // Collects one multi-line log entry describing the whole dialog, written once after all
        // optional parts are added.
        StringBuilder consoleText = new($"Message Box ({icon})\n  Title: {title}\n  Message: {message}\n");

        // Info buttons stay in their markup state unless a non-empty label is given, so an action
        // without a label cannot be triggered.
        if (!string.IsNullOrEmpty(infoText1))
        {
            Info1Button.Content = infoText1;
            Info1Button.Visibility = Visibility.Visible;

            consoleText.AppendLine($"  Info 1: {infoText1}");
        }

        if (!string.IsNullOrEmpty(infoText2))
        {
            Info2Button.Content = infoText2;
            Info2Button.Visibility = Visibility.Visible;

            consoleText.AppendLine($"  Info 2: {infoText2}");
        }

        if (showInputBox)
        {
            InfoActionsPanel.Margin = new Thickness(0);
            InputBox.Visibility = Visibility.Visible;
            // A null default becomes an empty box, so InputText is never null when the box is
            // shown.
            InputBox.Text = defaultValue ?? string.Empty;
            
            // focus the textbox after the window is loaded
            Loaded += delegate { InputBox.Focus(); InputBox.SelectAll(); };

            // At this point the box holds only the default value, so this logs the starting input,
            // not the user's answer.
            consoleText.AppendLine($"  Input: {InputText}");
        }

        RLog.Info(consoleText.ToString().TrimEnd());

        ConfigureButtons(buttons);
        SetIcon(icon);

        // Removed again in OnClosed.
        KeyDown += WindowKeyDown;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Only prompt dialogs show the input box, so plain message boxes log no input.
        if(InputBox.Visibility == Visibility.Visible)
        {
            RLog.Info("Dialog input: {inputText}", InputText);
        }

        base.OnClosed(e);
        KeyDown -= WindowKeyDown;
    }

    private void ConfigureButtons(MessageBoxButton buttons)
    {
        // Resolved for every layout although only OKCancel and YesNoCancel relabel buttons.
        var locService = Ioc.Resolve<ILocalizationService>();

        switch (buttons)
        {
            case MessageBoxButton.OK:
                OkButton.Visibility = Visibility.Visible;
                YesButton.Visibility = Visibility.Collapsed;
                NoButton.Visibility = Visibility.Collapsed;
                break;
            case MessageBoxButton.YesNo:
                OkButton.Visibility = Visibility.Collapsed;
                YesButton.Visibility = Visibility.Visible;
                NoButton.Visibility = Visibility.Visible;
                break;
            case MessageBoxButton.OKCancel:
                OkButton.Content = locService.GetStringFromKey("LOC_MessageBox_Ok");
                OkButton.Visibility = Visibility.Visible;
                YesButton.Visibility = Visibility.Collapsed;
                NoButton.Content = locService.GetStringFromKey("LOC_MessageBox_Cancel");
                NoButton.Visibility = Visibility.Visible;
                break;
            case MessageBoxButton.YesNoCancel:
                // In this layout the OK button serves as Cancel; OkClicked maps it to Cancel
                // because Yes is visible.
                OkButton.Content = locService.GetStringFromKey("LOC_MessageBox_Cancel");
                OkButton.Visibility = Visibility.Visible;
                YesButton.Visibility = Visibility.Visible;
                NoButton.Visibility = Visibility.Visible;
                break;
        }
       
    }

    private void SetIcon(MessageBoxImage icon)
    {
        // Hand and Stop share Error's enum value, Exclamation shares Warning's, and Asterisk
        // shares Information's, so they get the same icons; None hides the image.
        Icon? systemIcon = icon switch
        {
            MessageBoxImage.Error => SystemIcons.Error,
            MessageBoxImage.Warning => SystemIcons.Warning,
            MessageBoxImage.Question => SystemIcons.Question,
            MessageBoxImage.Information => SystemIcons.Information,
            _ => null
        };

        if (systemIcon != null)
        {
            // Converts the GDI icon handle into a WPF bitmap at the icon's own size.
            IconImage.Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        else
        {
            IconImage.Visibility = Visibility.Collapsed;
        }
    }

    private void WindowKeyDown(object sender, KeyEventArgs e)
    {
        // handle return key
        if(e.Key == Key.Return)
        {
            // Return prefers OK over Yes; in the YesNoCancel layout OK is visible as Cancel, so
            // Return yields Cancel there.
            if(OkButton.Visibility == Visibility.Visible)
            {
                OkButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (YesButton.Visibility == Visibility.Visible)
            {
                YesButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        // handle escape key
        else if(e.Key == Key.Escape)
        {
            // Escape goes to No when shown (which is Cancel in OKCancel); otherwise the window
            // closes with Result left at None.
            if(NoButton.Visibility == Visibility.Visible)
            {
                NoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else
            {
                Close();
            }
        }
    }

    private void OkClicked(object sender, RoutedEventArgs e)
    {
        RLog.Info("Button \"OK\" clicked.");
        // A visible Yes button means the YesNoCancel layout, where this button means Cancel.
        Result = YesButton.Visibility == Visibility.Visible ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        Close();
    }

    private void YesClicked(object sender, RoutedEventArgs e)
    {
        RLog.Info("Button \"Yes\" clicked.");
        Result = MessageBoxResult.Yes;
        Close();
    }

    private void NoClicked(object sender, RoutedEventArgs e)
    {
        RLog.Info("Button \"No\" clicked.");
        // Without a Yes button this is the OKCancel layout, where No is labelled and reported as
        // Cancel.
        Result = YesButton.Visibility == Visibility.Visible ? MessageBoxResult.No : MessageBoxResult.Cancel;
        Close();
    }

    private void Info1Clicked(object sender, RoutedEventArgs e)
    {
        RLog.Info("Button \"Info1\" clicked.");
        // If the action throws, the error is logged and the dialog stays open even when closing
        // was requested.
        try
        {
            _infoAction1?.Invoke();
            if (_closeOnInfoAction1)
            {
                // Closing through an info button reports None so callers can tell it apart from
                // the standard buttons.
                Result = MessageBoxResult.None;
                Close();
            }
        }
        catch(Exception ex)
        {
            RLog.Error(ex, "Unable to execute message box info action 1.");
        }
        
    }

    private void Info2Clicked(object sender, RoutedEventArgs e)
    {
        RLog.Info("Button \"Info2\" clicked.");
        // Same handling as the first info button: a throwing action leaves the dialog open.
        try
        {
            _infoAction2?.Invoke();
            if (_closeOnInfoAction2)
            {
                Result = MessageBoxResult.None;
                Close();
            }
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Unable to execute message box info action 2.");
        }
    }
}
