using System.IO;
using System.Net.Http;
using System.Text.Json;
using Jalsavo.SeltaVex;
using Jalsavo.SeltaVex.Licensing;
using Jalsavo.SeltaVex.Licensing.Platform;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.App;

/// <summary>
/// Wires the optional licence-distribution platform into the app. The platform address
/// can be overridden through <c>Settings/LicencePlatform.json</c>; without that file the
/// built-in address is used, and a file without an address turns the platform off.
/// </summary>
public sealed class LicencePlatformService
{
    public static LicencePlatformService Instance => LazyInstance.Value;

    private static readonly Lazy<LicencePlatformService> LazyInstance = new(() => new LicencePlatformService());

    /// <summary>How old the cached revocation list may get before the next check refreshes it.</summary>
    private static readonly TimeSpan SyncInterval = TimeSpan.FromHours(1);

    private readonly RevocationStore _revocations;
    private readonly LicencePlatformClient? _client;
    private DateTime _lastSyncUtc = DateTime.MinValue;

    /// <summary>
    /// Built-in platform address. A per-machine <c>Settings/LicencePlatform.json</c> override still wins;
    /// it is kept so a dev or staging platform can be pointed at without recompiling.
    /// </summary>
    private const string DefaultBaseUrl = "https://licensing.example";

    private LicencePlatformService()
    {
        _revocations = new RevocationStore(Path.Combine(AppService.SettingsPath, "Licence_Revocations.json"));

        var baseUrl = ReadConfiguredBaseUrl() ?? DefaultBaseUrl;
        if (!string.IsNullOrWhiteSpace(baseUrl))
            _client = new LicencePlatformClient(new HttpClient { Timeout = TimeSpan.FromSeconds(10) }, baseUrl);
    }

    /// <summary>True if the locally stored licence has been revoked centrally.</summary>
    public bool IsRevoked(string? tokenIdentifier) => _revocations.IsRevoked(tokenIdentifier);

    /// <summary>
    /// Synchronises the revocation list at most once per <see cref="SyncInterval"/> and never waits for
    /// the network — the UI keeps using the last cached list until a refresh succeeds.
    /// </summary>
    public void SyncRevocationsInBackground()
    {
        if (_client == null || DateTime.UtcNow - _lastSyncUtc < SyncInterval)
            return;

        _lastSyncUtc = DateTime.UtcNow;

        _ = Task.Run(async () =>
        {
            try
            {
                var updated = await _revocations.Sync(_client);
                if (updated)
                    RLog.Info("Licence platform: revocation list updated.");
            }
            catch (Exception e)
            {
                RLog.Warning(e, "Licence platform: revocation sync failed.");
            }
        });
    }

    private static string? ReadConfiguredBaseUrl()
    {
        var path = Path.Combine(AppService.SettingsPath, "LicencePlatform.json");
        if (!File.Exists(path))
            return null;

        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            return document.RootElement.TryGetProperty("baseUrl", out var url) ? url.GetString() ?? "" : "";
        }
        catch (Exception e)
        {
            RLog.Warning(e, "Licence platform: could not read LicencePlatform.json.");
            return null;
        }
    }
}
