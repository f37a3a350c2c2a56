using System.ComponentModel;
using System.IO;
using System.Text.Json;

using Ometrix.Services;

using Jalsavo.SeltaVex.Identity;
using AppearanceElementsApp.Business.Services.App;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Services;

/// <summary>
/// Backs the account service with the OpenID Connect session of the active
/// local user profile.
/// </summary>
/// <remarks>
/// Every local user profile owns one browser sign-in and keeps its own tokens.
/// The service mirrors <see cref="UserService.CurrentUser"/>, discarding the
/// previous profile's session and attaching a freshly restored one for the new profile.
/// </remarks>
public sealed class JalsavoAccountService : IUserAccountService, IDisposable
{
    /// <summary>
    /// Each default applies on its own when IdentitySettings.json is absent, unreadable, or leaves
    /// that value blank.
    /// </summary>
    private const string DefaultAuthority = "https://auth.example";
    private const string DefaultRealm = "users";
    private const string DefaultClientId = "YOUR_CLIENT_ID";
    /// <summary>
    /// Holds one token file per local profile, named after the profile id.
    /// </summary>
    private static readonly string TokenFolder = Path.Combine(AppService.SettingsPath, "Identity");

    private readonly UserService _userService;
    private readonly OidcClientOptions _options;
    /// <summary>
    /// Guards _session and _profileId, which AttachToProfile and Dispose both swap.
    /// </summary>
    private readonly Lock _gate = new();

    private IdentitySessionManager? _session;
    private Guid? _profileId;

    /// <summary>
    /// Initializes a new instance of the <see cref="JalsavoAccountService"/> class.
    /// </summary>
    /// <param name="userService">The service owning the active local user profile.</param>
    public JalsavoAccountService(UserService userService)
    {
        _userService = userService;
        _options = BuildOptions();

        // The subscription comes before the first attach so a profile change in between is not
        // missed. A repeated attach for the same profile returns early.
        _userService.PropertyChanged += OnUserServiceChanged;
        AttachToProfile(_userService.CurrentUser?.Id);
    }

    /// <summary>
    /// Always <see langword="true"/>.
    /// </summary>
    public bool IsAvailable => true;

    /// <inheritdoc />
    public bool IsSignedIn => CurrentUser is not null;

    /// <inheritdoc />
    public bool IsOffline => false;

    /// <inheritdoc />
    public UserProfile? CurrentUser => _session?.CurrentUser;

    /// <inheritdoc />
    public IReadOnlyList<RememberedAccount> RememberedAccounts
    {
        get
        {
            // Reads CurrentUser once so the null check and the list use the same user. The list
            // holds at most that one account, rebuilt on every read.
            var user = CurrentUser;
            return user is null
                ? Array.Empty<RememberedAccount>()
                : [new RememberedAccount(user.Subject, user.DisplayName, user.Email, user.Initials, false, false, DateTimeOffset.Now)];
        }
    }

    /// <inheritdoc />
    public event Action? StateChanged;

    /// <inheritdoc />
    public async Task SignInAsync(CancellationToken cancellationToken = default) =>
        await (_session ?? throw new InvalidOperationException("No local user profile is active."))
            .SignInAsync(cancellationToken);

    /// <inheritdoc />
    public Task SignOutAsync(CancellationToken cancellationToken = default) =>
        _session?.SignOutAsync(true, cancellationToken) ?? Task.CompletedTask;

    /// <inheritdoc />
    public void Lock()
    {
        // There is no lock screen.
    }

    /// <inheritdoc />
    public Task<UnlockResult> Unlock(string subject, string? pin = null, CancellationToken cancellationToken = default) =>
        Task.FromResult(CurrentUser?.Subject == subject ? UnlockResult.Succeeded : UnlockResult.SignInFailed);

    /// <inheritdoc />
    public bool HasPin(string subject) => false;

    /// <inheritdoc />
    public void SetPin(string subject, string pin) =>
        RLog.Warning("Account PINs are not supported in Appearance Elements; local user profiles take their place.");

    /// <inheritdoc />
    public void RemovePin(string subject) { }

    /// <inheritdoc />
    public void Forget(string subject) { }

    /// <inheritdoc />
    public Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default) =>
        _session?.GetAccessTokenAsync(cancellationToken) ?? Task.FromResult<string?>(null);

    /// <inheritdoc />
    public void OpenAccountPortal() => _session?.OpenAccountPortal();

    /// <inheritdoc />
    public void OpenRegistration() => _session?.OpenRegistration();

    private void OnUserServiceChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UserService.CurrentUser))
            AttachToProfile(_userService.CurrentUser?.Id);
    }

    /// <summary>
    /// Points the identity service at the active profile's session, discarding
    /// the one the previous profile used. A no-op when the active profile is
    /// unchanged.
    /// </summary>
    private void AttachToProfile(Guid? profileId)
    {
        IdentitySessionManager? newSession;

        using (_gate.EnterScope())
        {
            // Nothing to do when the profile is unchanged and either its session exists or there
            // is no profile. A known profile without a session still gets a fresh one.
            if (profileId == _profileId && (_session is not null || profileId is null))
                return;

            if (_session is not null)
            {
                // Unhooked before disposal so the old session can no longer raise StateChanged
                // through this service.
                _session.StateChanged -= OnSessionStateChanged;
                _session.Dispose();
                _session = null;
            }

            _profileId = profileId;

            if (profileId is null)
            {
                newSession = null;
            }
            else
            {
                // The "N" format gives 32 hex digits without hyphens, so the file is "<32 hex
                // digits>.token".
                var tokenPath = Path.Combine(TokenFolder, $"{profileId.Value:N}.token");
                newSession = new IdentitySessionManager(_options, new DpapiIdentityTokenStore(tokenPath));
                newSession.StateChanged += OnSessionStateChanged;
                _session = newSession;
            }
        }

        // Raised outside the lock so handlers that read back CurrentUser do not run under the
        // gate. It fires for a switch to no profile too, so listeners see the signed-out state.
        OnSessionStateChanged();

        if (newSession is not null)
        {
            // The restore runs in the background, and its result arrives later through
            // StateChanged. It works on the captured newSession, not on _session, which a later
            // attach may already have replaced. A failure is only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    await newSession.TryRestoreAsync();
                }
                catch (Exception ex)
                {
                    RLog.Warning(ex, "Identity session restore failed for profile {profile}", profileId);
                }
            });
        }
    }

    private void OnSessionStateChanged() => StateChanged?.Invoke();

    private static OidcClientOptions BuildOptions()
    {
        string? authority = null;
        string? realm = null;
        string? clientId = null;

        // A value that is not a JSON string makes GetString throw. The keys read before it keep
        // what they read, and the rest fall back to the defaults.
        var path = Path.Combine(AppService.SettingsPath, "IdentitySettings.json");
        if (File.Exists(path))
        {
            try
            {
                using var document = JsonDocument.Parse(File.ReadAllText(path));
                authority = ReadString(document, "authority");
                realm = ReadString(document, "realm");
                clientId = ReadString(document, "clientId");
            }
            catch (Exception ex)
            {
                RLog.Warning(ex, "Could not read IdentitySettings.json; using the built-in provider.");
            }
        }

        return new OidcClientOptions
        {
            Authority = string.IsNullOrWhiteSpace(authority) ? DefaultAuthority : authority,
            Realm = string.IsNullOrWhiteSpace(realm) ? DefaultRealm : realm,
            ClientId = string.IsNullOrWhiteSpace(clientId) ? DefaultClientId : clientId
        };
    }

    private static string? ReadString(JsonDocument document, string property) =>
        document.RootElement.TryGetProperty(property, out var element) ? element.GetString() : null;

    /// <summary>
    /// Unsubscribes from the user service and the live session; the user service
    /// itself is never disposed.
    /// </summary>
    public void Dispose()
    {
        // Unsubscribed first, so a profile change arriving during disposal cannot attach a new
        // session.
        _userService.PropertyChanged -= OnUserServiceChanged;
        using (_gate.EnterScope())
        {
            if (_session is not null)
            {
                _session.StateChanged -= OnSessionStateChanged;
                _session.Dispose();
                _session = null;
            }
        }
    }
}
