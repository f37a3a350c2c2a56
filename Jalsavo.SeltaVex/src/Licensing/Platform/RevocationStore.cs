using System.Text.Json.Serialization;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.SeltaVex.Licensing.Platform;

/// <summary>
/// The locally cached list of revoked licence token identifiers, kept in a JSON file so that a revoked licence
/// stays revoked offline. <see cref="Sync"/> replaces the list with the platform's.
/// </summary>
public sealed class RevocationStore
{
    #region Fields

    private readonly string _filePath;
    private readonly object _lock = new();
    private HashSet<string> _revoked = new(StringComparer.Ordinal);

    #endregion

    #region Constructor

    /// <param name="filePath">The file the list is kept in, e.g. <c>Settings\Licence_Revocations.json</c>.</param>
    public RevocationStore(string filePath)
    {
        _filePath = filePath;
        // A missing or unreadable file leaves the list empty.
        Load();
    }

    #endregion

    #region Public methods

    /// <summary>True if the token with this identifier has been revoked; false for no identifier.</summary>
    public bool IsRevoked(string? tokenIdentifier)
    {
        if (string.IsNullOrWhiteSpace(tokenIdentifier))
            return false;

        // Trimmed to match the trimmed identifiers the platform list is stored with.
        lock (_lock)
            return _revoked.Contains(tokenIdentifier.Trim());
    }

    /// <summary>
    /// Fetches the platform's revocation list and, if it differs from the cached one, replaces and saves it.
    /// Returns true if the list changed.
    /// </summary>
    public async Task<bool> Sync(LicencePlatformClient client, CancellationToken cancellationToken = default)
    {
        // Fetched outside the lock so IsRevoked is not held up by the network. If this throws, the
        // cached list stays as it was.
        var revoked = await client.GetRevokedTokenIdentifiers(cancellationToken);

        lock (_lock)
        {
            // Order does not matter. An unchanged list is not rewritten, so syncedUtc keeps the
            // time of the last change.
            if (_revoked.SetEquals(revoked))
                return false;

            _revoked = new HashSet<string>(revoked, StringComparer.Ordinal);
            Save();
            return true;
        }
    }

    #endregion

    #region Persistence

    private void Load()
    {
        var file = JsonFileHelper.Read<RevocationFile>(_filePath, "Licence revocation list could not be read; starting empty.");
        _revoked = new HashSet<string>(file?.Revoked ?? [], StringComparer.Ordinal);
    }

    /// <summary>
    /// Sorted ordinally so the same list always writes the same file; called under the lock.
    /// </summary>
    private void Save()
        => JsonFileHelper.Write(_filePath, new RevocationFile(DateTimeOffset.UtcNow, _revoked.Order(StringComparer.Ordinal).ToList()));

    /// <summary>The file's content: when the list was last synchronised, and the revoked identifiers.</summary>
    private sealed record RevocationFile(
        [property: JsonPropertyName("syncedUtc")] DateTimeOffset SyncedUtc,
        [property: JsonPropertyName("revoked")] List<string> Revoked);

    #endregion
}
