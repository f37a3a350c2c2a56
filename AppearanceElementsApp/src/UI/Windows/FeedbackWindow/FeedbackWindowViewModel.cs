using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Feedback;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontAwesome6;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;

namespace AppearanceElementsApp.UI.Windows.FeedbackWindow;

/// <summary>
///     ViewModel for the Feedback Window.
/// </summary>
public partial class FeedbackWindowViewModel : ObservableObject
{
    // Fields
    private readonly FeedbackWindow _window;
    private readonly IFeedbackService _feedbackService;
    private readonly IScreenshotService _screenshotService;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Stays null until a capture succeeds. Submit sends it only while IncludeScreenshot is true,
    /// and Cancel deletes it.
    /// </summary>
    private string? _screenshotPath;

    /// <summary>
    ///     Constructor with error context parameter - pre-fills comment with error details.
    /// </summary>
    /// <param name="window">The parent window reference</param>
    /// <param name="errorContext">Error message, description, and stack trace to pre-fill</param>
    public FeedbackWindowViewModel(FeedbackWindow window, string? errorContext = null)
    {
        _window = window;
        _feedbackService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IFeedbackService>();
        _screenshotService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IScreenshotService>();
        _localizationService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<ILocalizationService>();

        // Order matters: LoadUserInformation runs second, so the current user's name replaces a
        // saved ContactName, while the saved email is kept.
        LoadSavedFeedbackSettings();
        LoadUserInformation();

        // Pre-fill comment with error context if provided
        if (!string.IsNullOrEmpty(errorContext))
        {
            // The localized text must hold a {0} placeholder for the error. The assignment below
            // passes through OnCommentChanged, so long contexts are cut to 5000 characters.
            var prefix = this._localizationService.GetStringFromKey("LOC_Feedback_Error_Context_Prefix") ?? "Error occurred:\n{0}\n\nAdditional details:\n";
            Comment = string.Format (prefix, errorContext);
            // Auto-select sad emoji for error reports
            IsSad = true;
            // IsNeutral defaults to true, so it is cleared to leave sad as the only emoji
            // selected.
            IsNeutral = false;
        }

        // Capture screenshot immediately on window open
        CaptureScreenshot();
    }

    /// <summary>
    ///     Gets the computed FeedbackReport property (inverse of BugReport for XAML binding).
    /// </summary>
    public bool FeedbackReport => !BugReport;

    /// <summary>
    ///     Gets the current comment character count for display.
    /// </summary>
    public int CommentCharacterCount => this.Comment?.Length ?? 0;

    /// <summary>
    ///     Determines whether the Submit button should be enabled.
    ///     Requires non-empty comment and contact information.
    /// </summary>
    public bool CanSubmit =>
        !IsSubmitting &&
        !string.IsNullOrWhiteSpace(Comment) &&
        Comment.Length >= 1 &&
        !string.IsNullOrWhiteSpace(ContactName) &&
        !string.IsNullOrWhiteSpace(ContactEmail);

    /// <summary>
    ///     Loads previously saved feedback contact information from settings.
    /// </summary>
    private void LoadSavedFeedbackSettings()
    {
        try
        {
            var feedbackSettings = this._feedbackService.LoadFeedbackSettings();
            // Saved values apply only when a contact name was saved; a missing email becomes empty
            // rather than null.
            if (feedbackSettings != null && !string.IsNullOrEmpty(feedbackSettings.ContactName))
            {
                ContactName = feedbackSettings.ContactName;
                ContactEmail = feedbackSettings.ContactEmail ?? string.Empty;
                RLog.Info("Pre-filled feedback form with saved settings");
            }
        }
        catch (Exception ex)
        {
            // A settings failure must not block the dialog; the form just starts without saved
            // values.
            RLog.Warning(ex, "Unable to load saved feedback settings");
        }
    }

    /// <summary>
    ///     Loads current user information from UserService to pre-fill ContactName.
    /// </summary>
    private void LoadUserInformation()
    {
        try
        {
            var user = UserService.Instance.CurrentUser;
            if (user != null)
            {
                // Use DisplayName if available, otherwise fall back to Username
                var contactName = user.DisplayName ?? user.Username ?? string.Empty;
                // The placeholder account name is not used as a contact, leaving any saved name in
                // place.
                if (contactName != "Base User")
                {
                    ContactName = contactName;
                }
            }
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "Failed to load user information for feedback form.");
        }
    }

    /// <summary>
    ///     Captures a screenshot automatically on window open.
    /// </summary>
    private void CaptureScreenshot()
    {
        try
        {
            if (IncludeScreenshot)
            {
                _screenshotPath = _screenshotService.CaptureScreenshotAutomatic();
                if (_screenshotPath == null)
                {
                    RLog.Warning("Failed to capture screenshot automatically.");
                }
            }
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Exception while capturing screenshot.");
        }
    }

    /// <summary>
    ///     Submits the feedback.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task Submit()
    {
        // The command has no CanExecute, so this check is what stops a second submission while one
        // is running and rejects incomplete forms.
        if (!CanSubmit) return;

        IsSubmitting = true;
        StatusMessageVisibility = Visibility.Collapsed;

        try
        {
            // Determine emoji type
            string? emojiType = null;
            // A bug report wins over any emoji. Among emojis the order is happy, then sad, then
            // neutral; null when none is set.
            if (BugReport)
                emojiType = "bug";
            else if (IsHappy)
                emojiType = "happy";
            else if (IsSad)
                emojiType = "sad";
            else if (IsNeutral)
                emojiType = "neutral";

            // Determine screenshot path
            var screenshotToUpload = IncludeScreenshot ? _screenshotPath : null;

            // Submit feedback
            var result = await _feedbackService.SubmitFeedback(
                Comment ?? "No comment",
                ContactName,
                ContactEmail,
                emojiType,
                screenshotToUpload,
                IncludeLogs);

            if (result.Success)
            {
                RLog.Info("Feedback submitted successfully: {issueKey}", result.IssueKey ?? "-");
                StatusMessage = this._localizationService.GetStringFromKey("LOC_Feedback_Success", result.IssueKey ?? "-") ?? "OK";
                StatusIcon = EFontAwesomeIcon.Solid_CircleCheck;
                StatusColor = Brushes.Green;
                StatusMessageVisibility = Visibility.Visible;

                // Show success message, then close the window after 3 seconds
                await Task.Delay(3000);
                // IsSubmitting is still true through the delay, so Submit stays disabled until the
                // window closes.
                _window.DialogResult = true;
                _window.Close();
            }
            else
            {
                RLog.Error("Feedback submission failed: {error}", result.ErrorMessage ?? "-");

                // The service's error text is passed as the format argument; the literal fallback
                // applies only when the key lookup returns null.
                StatusMessage = this._localizationService.GetStringFromKey("LOC_Feedback_Error", result.ErrorMessage ?? "-") ?? "Error";
                StatusIcon = EFontAwesomeIcon.Solid_CircleExclamation;
                StatusColor = Brushes.Red;
                StatusMessageVisibility = Visibility.Visible;
            }
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Exception during feedback submission.");

            // Unlike the failure branch, this formats the exception message itself, so the
            // fallback text carries the {0} slot.
            var errorPrefix = this._localizationService.GetStringFromKey("LOC_Feedback_Error") ?? "✗ Failed: {0}";
            StatusMessage = string.Format(errorPrefix, ex.Message);
            StatusIcon = EFontAwesomeIcon.Solid_CircleExclamation;
            StatusColor = Brushes.Red;
            StatusMessageVisibility = Visibility.Visible;
        }
        finally
        {
            // Resetting here re-enables Submit after a failure or exception so the user can retry.
            IsSubmitting = false;
        }
    }

    /// <summary>
    ///     Cancels the feedback dialog.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void Cancel()
    {
        // Clean up temporary screenshot file if exists
        if (!string.IsNullOrEmpty(_screenshotPath))
        {
            // The captured file is removed here only; Submit does not delete it.
            _screenshotService.CleanupTempScreenshot(_screenshotPath);
        }

        _window.DialogResult = false;
        _window.Close();
    }

    /// <summary>
    ///     Called when Comment property changes.
    ///     Enforces 5000 character limit.
    /// </summary>
    partial void OnCommentChanged(string value)
    {
        if (value != null && value.Length > 5000)
        {
            // Reassigning re-enters this handler with the cut value, which then takes the else
            // branch. For example, pasting 5200 characters leaves 5000 and the counter shows 5000.
            Comment = value.Substring(0, 5000);
        }
        else
        {
            OnPropertyChanged(nameof(CommentCharacterCount));
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    /// <summary>
    ///     Called when ContactName changes to re-evaluate CanSubmit.
    /// </summary>
    partial void OnContactNameChanged(string value)
    {
        // Name and email both feed CanSubmit, so each change must re-raise it or the Submit state
        // goes stale.
        OnPropertyChanged(nameof(CanSubmit));
    }

    /// <summary>
    ///     Called when ContactEmail changes to re-evaluate CanSubmit.
    /// </summary>
    partial void OnContactEmailChanged(string value)
    {
        OnPropertyChanged(nameof(CanSubmit));
    }

    /// <summary>
    ///     Called when IsSubmitting changes.
    /// </summary>
    partial void OnIsSubmittingChanged(bool value)
    {
        // Kept as the exact inverse of IsSubmitting for bindings that need the opposite flag.
        IsNotSubmitting = !value;
        OnPropertyChanged(nameof(CanSubmit));
    }

    #region Public Properties

    /// <summary>
    ///     Gets or sets whether this is a bug report (true) or feedback report (false).
    /// </summary>
    [ObservableProperty] private bool _bugReport;

    /// <summary>
    ///     Gets or sets the feedback comment text.
    /// </summary>
    [ObservableProperty] private string _comment = string.Empty;

    /// <summary>
    ///     Gets or sets the contact person's name.
    /// </summary>
    [ObservableProperty] private string _contactName = string.Empty;

    /// <summary>
    ///     Gets or sets the contact person's email address.
    /// </summary>
    [ObservableProperty] private string _contactEmail = string.Empty;

    /// <summary>
    ///     Gets or sets whether the happy emoji selection is enabled.
    /// </summary>
    [ObservableProperty] private bool _isHappy;

    /// <summary>
    ///     Gets or sets whether the neutral emoji selection is enabled.
    /// </summary>
    [ObservableProperty] private bool _isNeutral = true;

    /// <summary>
    ///     Gets or sets whether the sad emoji selection is enabled.
    /// </summary>
    [ObservableProperty] private bool _isSad;

    /// <summary>
    ///     Gets or sets whether to include a screenshot with the feedback.
    /// </summary>
    [ObservableProperty] private bool _includeScreenshot = true;

    /// <summary>
    ///     Gets or sets whether to include log files with the feedback.
    /// </summary>
    [ObservableProperty] private bool _includeLogs = true;

    /// <summary>
    ///     Gets or sets whether the submission is in progress.
    /// </summary>
    [ObservableProperty] private bool _isSubmitting;

    /// <summary>
    ///     Gets or sets whether the submission is not in progress (inverse of IsSubmitting).
    /// </summary>
    [ObservableProperty] private bool _isNotSubmitting = true;

    /// <summary>
    ///     Gets or sets the status message to display after submission.
    /// </summary>
    [ObservableProperty] private string _statusMessage = string.Empty;

    /// <summary>
    ///     Gets or sets the status icon to display.
    /// </summary>
    [ObservableProperty]
    private EFontAwesomeIcon _statusIcon = EFontAwesomeIcon.Solid_CircleInfo;

    /// <summary>
    ///     Gets or sets the status message color.
    /// </summary>
    [ObservableProperty] private Brush _statusColor = Brushes.Gray;

    /// <summary>
    ///     Gets or sets the visibility of the status message.
    /// </summary>
    [ObservableProperty] private Visibility _statusMessageVisibility = Visibility.Collapsed;

    #endregion
}
