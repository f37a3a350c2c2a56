using System;
using Jalsavo.SeltaVex.Licensing;
using Newtonsoft.Json.Linq;
using AppearanceElementsApp.UI.Resources.Shared;

namespace AppearanceElementsApp.Business.Services.JsonWebToken;

/// <summary>
/// Supplies Appearance Elements' licence-signing public keys to SeltaVex's generic
/// licence pipeline, parsed from the embedded <c>PublicKeys.json</c>.
/// </summary>
public sealed class AeLicenceKeyProvider : ILicenceKeyProvider
{
    private const string PublicKeysPath = @"Business\Services\JsonWebToken\PublicKeys.json";

    /// <summary>
    /// Loaded once per process on first use and shared by every instance; if loading fails, Lazy
    /// caches the exception and later calls rethrow it.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<string>> _cachedKeys = new(Load);

    public IReadOnlyList<string> GetPublicKeysPem() => _cachedKeys.Value;

    /// <summary>
    /// The file must hold a JSON array; each element becomes one key string, in file order.
    /// </summary>
    private static IReadOnlyList<string> Load()
        => JArray.Parse(ManifestResourceLoader.LoadTextFile(PublicKeysPath))
            .Select(key => key.ToString())
            .ToArray();
}
