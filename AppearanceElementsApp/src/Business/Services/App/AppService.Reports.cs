using System.Web;
using Jalsavo.SeltaVex.Helpers;

namespace AppearanceElementsApp.Business.Services.App;

public partial class AppService
{
    #region Reports

    /// <summary>
    /// The address of the report service for this product, release and client, signed with the current time.
    /// Log files and feedback are posted to it.
    /// </summary>
    public string GetReportUrl()
    {
        var time = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        var version = GetCurrentVersion();
        // The server can recompute this SHA-256 only from identical values, so every hashed field,
        // including the exact time string, is also sent in the query below.
        var code = CryptoHelper.ToSha256($"ril-{ProductUri}-{_category}-{version}-{_clientId}-{time}-lir");
        return $"{_errorReportBaseUrl}"
            + $"?product={HttpUtility.UrlEncode(ProductUri)}"
            + $"&category={HttpUtility.UrlEncode(_category)}"
            + $"&version={HttpUtility.UrlEncode(version)}"
            + $"&client={HttpUtility.UrlEncode(_clientId)}"
            + $"&time={HttpUtility.UrlEncode(time)}"
            + $"&code={code}";
    }

    #endregion
}
