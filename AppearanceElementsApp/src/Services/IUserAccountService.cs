using Ometrix.Services;

namespace Jalsavo.SeltaVex.Identity;

/// <summary>
/// The signed-in Jalsavo account of the application, behind the account status control.
/// </summary>
public interface IUserAccountService
{
    /// <summary>Whether accounts can be used at all.</summary>
    bool IsAvailable { get; }

    bool IsSignedIn { get; }

    bool IsOffline { get; }

    /// <summary>The signed-in user, or null.</summary>
    UserProfile? CurrentUser { get; }

    IReadOnlyList<RememberedAccount> RememberedAccounts { get; }

    /// <summary>Raised when the sign-in state or the user changes.</summary>
    event Action? StateChanged;

    Task SignInAsync(CancellationToken cancellationToken = default);

    Task SignOutAsync(CancellationToken cancellationToken = default);

    void Lock();

    /// <summary>
    /// Pin may be omitted; HasPin tells whether the account has one.
    /// </summary>
    Task<UnlockResult> Unlock(string subject, string? pin = null, CancellationToken cancellationToken = default);

    bool HasPin(string subject);

    void SetPin(string subject, string pin);

    void RemovePin(string subject);

    void Forget(string subject);

    /// <summary>
    /// May yield null, so callers must check the token before using it.
    /// </summary>
    Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default);

    void OpenAccountPortal();

    void OpenRegistration();
}

/// <summary>The outcome of <see cref="IUserAccountService.Unlock"/>.</summary>
public enum UnlockResult
{
    Succeeded,
    /// <summary>
    /// The only failure value, so any unsuccessful unlock reports it.
    /// </summary>
    SignInFailed
}
