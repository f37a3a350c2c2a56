// Stand-in for Ometrix.Services.IdentitySessionManager of the maker's Ometrix libraries: a profile's OpenID
// Connect session. No identity provider can be reached here, so the session never signs in.
using System.Diagnostics;

namespace Ometrix.Services;

/// <summary>
/// The sign-in session of one local profile. Signing in fails with an <see cref="OidcException"/>, restoring finds
/// nothing to restore, and <see cref="CurrentUser"/> stays null.
/// </summary>
/// <param name="options">The identity provider.</param>
/// <param name="tokenStore">Where the profile's tokens are kept.</param>
public sealed class IdentitySessionManager(OidcClientOptions options, DpapiIdentityTokenStore tokenStore) : IDisposable
{
    #region Properties

    /// <summary>The signed-in user; null, as nobody can sign in here.</summary>
    public UserProfile? CurrentUser { get; private set; }

    #endregion Properties

    #region Events

    /// <summary>Raised when the session signs in or out.</summary>
    public event Action? StateChanged;

    #endregion Events

    #region Methods

    /// <summary>
    /// Tries to sign in again with the stored tokens. They could only be redeemed at the provider, so the session
    /// stays signed out.
    /// </summary>
    /// <returns>Whether the session is signed in: false.</returns>
    public Task<bool> TryRestoreAsync() => Task.FromResult(CurrentUser is not null);

    /// <summary>Signs in through the provider's browser page, which cannot be reached here.</summary>
    /// <exception cref="OidcException">Always: the provider is unavailable.</exception>
    public Task SignInAsync(CancellationToken cancellationToken = default) =>
        cancellationToken.IsCancellationRequested
            ? Task.FromCanceled(cancellationToken)
            : Task.FromException(new OidcException("temporarily_unavailable",
                $"The sign-in service at {options.Authority} cannot be reached."));

    /// <summary>Signs out and tells listeners.</summary>
    /// <param name="clearTokens">Whether to delete the stored tokens too.</param>
    public Task SignOutAsync(bool clearTokens, CancellationToken cancellationToken = default)
    {
        if (clearTokens)
        {
            tokenStore.Clear();
        }

        CurrentUser = null;
        StateChanged?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>The signed-in user's access token: none.</summary>
    public Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<string?>(null);

    /// <summary>Would show the user's account page at the provider; there is none here.</summary>
    public void OpenAccountPortal() =>
        Trace.TraceWarning("No identity provider at {0}: the account page cannot be shown.", options.Authority);

    /// <summary>Would show the provider's registration page; there is none here.</summary>
    public void OpenRegistration() =>
        Trace.TraceWarning("No identity provider at {0}: the registration page cannot be shown.", options.Authority);

    /// <summary>Drops the session's listeners.</summary>
    public void Dispose() => StateChanged = null;

    #endregion Methods
}
