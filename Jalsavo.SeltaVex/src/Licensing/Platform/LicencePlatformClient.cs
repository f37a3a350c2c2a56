using System.Net.Http.Json;

namespace Jalsavo.SeltaVex.Licensing.Platform;

/// <summary>
/// Client of the licence-distribution platform (a web service at <c>baseUrl</c>). It reads the list of revoked
/// licence token identifiers: <c>GET {baseUrl}/revocations</c> answers a JSON array of identifiers.
/// </summary>
public sealed class LicencePlatformClient
{
    #region Fields

    private const string RevocationsPath = "revocations";

    private readonly HttpClient _httpClient;
    private readonly Uri _baseUri;

    #endregion

    #region Constructor

    /// <param name="httpClient">The HTTP client to send the requests with (its timeout applies).</param>
    /// <param name="baseUrl">The platform's address, for example <c>https://licensing.example</c>.</param>
    public LicencePlatformClient(HttpClient httpClient, string baseUrl)
    {
        _httpClient = httpClient;
        _baseUri = new Uri(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/", UriKind.Absolute);
    }

    #endregion

    #region Requests

    /// <summary>Fetches the identifiers of every revoked licence token; throws if the platform does not answer with a list.</summary>
    public async Task<IReadOnlyCollection<string>> GetRevokedTokenIdentifiers(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync(new Uri(_baseUri, RevocationsPath), cancellationToken);
        // A non-2xx status throws HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();

        var identifiers = await response.Content.ReadFromJsonAsync<List<string>>(cancellationToken)
                          ?? throw new InvalidDataException("The licence platform answered no revocation list.");

        // Blank entries are dropped and the rest trimmed; duplicates collapse in a case-sensitive
        // set.
        return identifiers.Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id.Trim()).ToHashSet(StringComparer.Ordinal);
    }

    #endregion
}
