using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Core.Base.Attributes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Ometrix.Services;
using Jalsavo.SeltaVex.Identity;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using System.Windows;

namespace AppearanceElementsApp.UI.Windows.MainWindow;

/// <summary>
/// Backs the account avatar and its sign-in popup. <see cref="IUserAccountService"/> holds the real state;
/// this just mirrors it for binding.
/// </summary>
[SingletonViewModel]
public partial class AccountViewModel : ObservableObject
{
    /// <summary>
    /// Both services are resolved when the instance is created, so they must be registered before
    /// this view model is first built.
    /// </summary>
    private readonly IUserAccountService _accounts = Ioc.Resolve<IUserAccountService>();
    private readonly ILocalizationService _localization = Ioc.Resolve<ILocalizationService>();

    [ObservableProperty]
    private bool _isSignedIn;

    [ObservableProperty]
    private string? _displayName;

    [ObservableProperty]
    private string? _email;

    [ObservableProperty]
    private string _initials = "?";

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isPopupOpen;

    [ObservableProperty]
    private string? _errorMessage;

    public AccountViewModel()
    {
        // The handler is subscribed before the first Refresh so a change during construction is
        // not missed. It is never unsubscribed here.
        _accounts.StateChanged += OnAccountStateChanged;
        Refresh();
    }

    /// <summary>Marshals the refresh onto the UI dispatcher before touching bound properties.</summary>
    private void OnAccountStateChanged()
    {
        // BeginInvoke queues Refresh on the UI thread. With no current Application the
        // notification is dropped.
        Application.Current?.Dispatcher.BeginInvoke(Refresh);
    }

    private void Refresh()
    {
        UserProfile? user = _accounts.CurrentUser;
        IsSignedIn = user != null;
        DisplayName = user?.DisplayName;
        Email = user?.Email;
        // A signed-out state shows "?" as the initials, the same as the field default.
        Initials = user?.Initials ?? "?";
    }

    [RelayCommand]
    [LogCommand]
    private void ToggleAccountPopup()
    {
        ErrorMessage = null;
        IsPopupOpen = !IsPopupOpen;
    }

    [RelayCommand]
    [LogCommand]
    private async Task SignIn()
    {
        // IsBusy stops a sign-in from overlapping another account operation while the awaited call
        // runs.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        // Close the popup while sign-in runs. It reopens on failure.
        IsPopupOpen = false;

        try
        {
            await _accounts.SignInAsync();
        }
        catch (OidcException e) when (e.Error is "browser_timeout" or "access_denied")
        {
            // The user gave up waiting or denied access: tell them and let them retry.
            RLog.Warning(e, "Sign-in aborted: {Error}.", e.Error);
            // The raw exception message is used when no localized text is found.
            ShowError(_localization.GetStringFromKey("LOC_Account_Browser_Failed") ?? e.Message);
        }
        catch (Exception e)
        {
            // Sign-in is optional - any failure leaves the user signed out. Surface it on the popup rather
            // than raising a modal.
            RLog.Warning(e, "Jalsavo account sign-in failed");
            ShowError(e.Message);
        }
        finally
        {
            // IsBusy is cleared on every path so the account commands work again.
            IsBusy = false;
        }
    }

    [RelayCommand]
    [LogCommand]
    private async Task SignOut()
    {
        // SignOut shares the IsBusy guard with SignIn, so only one account operation runs at a
        // time.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        IsPopupOpen = false;

        try
        {
            await _accounts.SignOutAsync();
        }
        catch (Exception e)
        {
            RLog.Warning(e, "Jalsavo account sign-out failed");
            ShowError(e.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    [LogCommand]
    private void ManageProfile()
    {
        IsPopupOpen = false;
        _accounts.OpenAccountPortal();
    }

    [RelayCommand]
    [LogCommand]
    private void CreateAccount()
    {
        IsPopupOpen = false;
        _accounts.OpenRegistration();
    }

    private void ShowError(string message)
    {
        ErrorMessage = message;
        // The popup is reopened so the bound error message is visible.
        IsPopupOpen = true;
    }
}
