using System.Security.Claims;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Core.Business.Global;
using AppearanceElementsApp.Models.Tams;
using Jalsavo.SeltaVex.Licensing;

namespace AppearanceElementsApp.Business.Services.JsonWebToken;

/// <summary>
/// Checks the app's licence tokens: each token must be signed by one of the keys that <see cref="AeLicenceKeyProvider"/>
/// supplies, carry a supported version and not be expired (<see cref="LicenceValidator"/>). Reads a token's claims and
/// names the module or feature it licenses, and tells whether the system clock has been set back.
/// </summary>
public class AuthService(IAesthetixModuleService aesthetixModuleService, ITamsModuleService tamsModuleService) : IAuthService
{
    #region Fields

    /// <summary>The validator over the app's public keys, shared by every instance.</summary>
    private static readonly LicenceValidator _validator = new(new AeLicenceKeyProvider());

    /// <summary>How far files may lie in the future before the clock counts as set back (time zones, clock drift).</summary>
    private static readonly TimeSpan _clockTolerance = TimeSpan.FromDays(1);

    /// <summary>The name of the generic Insiders licence, which unlocks every Insiders feature.</summary>
    private const string InsidersWorkbenchName = "Insiders Workbench";

    #endregion

    #region Tokens

    /// <summary>Checks the token's form, signature, version and expiry.</summary>
    public TokenStatus IsTokenValid(string token) => _validator.Validate(token);

    /// <summary>The token's claims, read without checking it; throws when the token is malformed.</summary>
    public IEnumerable<Claim> GetTokenClaims(string token) => LicenceValidator.ReadClaims(token);

    /// <summary>
    /// The display name of what a token licenses: the module named by its <c>ModuleID</c> claim (Aesthetix or TAMS),
    /// or, for a feature token, the Insiders feature named by its <c>FeatureID</c> claim.
    /// </summary>
    /// <param name="claims">The token's claims.</param>
    /// <param name="fallbackName">The name to give when the licensed module or feature is unknown to this version.</param>
    /// <returns>The name, or <paramref name="fallbackName"/> when the id names nothing known.</returns>
    public string GetTokenName(List<Claim> claims, string fallbackName)
    {
        // Both spellings of the token type claim are accepted; "TokenType" wins when both are
        // present.
        var tokenType = FindClaim(claims, "TokenType") ?? FindClaim(claims, "Token_Type");
        if (tokenType == "Feature")
        {
            // A missing feature id becomes an empty string, so the comparison and the lookup
            // always get a non-null key.
            var featureId = FindClaim(claims, "FeatureID") ?? string.Empty;
            // The generic Insiders id is checked before the table of individual features.
            if (featureId == FeatureFlags.Guids.Insiders)
                return InsidersWorkbenchName;
            return FeatureFlags.InsidersMetadata.GuidToFeature.TryGetValue(featureId, out var featureName)
                ? featureName
                : fallbackName;
        }

        // A missing or non-GUID module id yields the fallback name.
        if (!Guid.TryParse(FindClaim(claims, "ModuleID"), out var moduleId))
            return fallbackName;
        if (moduleId == TamsModuleIds.Tams)
            return "TAMS";

        // Aesthetix modules are searched before TAMS modules; the first display name found wins.
        return aesthetixModuleService.GetModuleById(moduleId)?.DisplayName
               ?? tamsModuleService.GetModuleById(moduleId)?.DisplayName
               ?? fallbackName;
    }

    #endregion

    #region System time

    /// <summary>
    /// Whether the system clock has been set back: true when a file the app or an earlier session wrote (its program
    /// file, its settings, its logs) was last written more than a day after the current time.
    /// </summary>
    public static bool IsSystemTimeTampered()
    {
        var now = DateTime.UtcNow;
        // Both times are UTC, so the local time zone plays no part. A file stamped 25 hours ahead
        // of now counts as tampering; one 23 hours ahead does not.
        return LastKnownWriteTimesUtc().Any(written => written - now > _clockTolerance);
    }

    /// <summary>The last write times of the app's program file and of the files in its settings and log folders.</summary>
    private static IEnumerable<DateTime> LastKnownWriteTimesUtc()
    {
        // The program file is only read when its location names an existing file.
        var programFile = typeof(AuthService).Assembly.Location;
        if (File.Exists(programFile))
            yield return File.GetLastWriteTimeUtc(programFile);

        foreach (var folder in new[] { AppService.SettingsPath, AppService.LogPath })
        {
            // Missing folders are skipped. Files are enumerated lazily, so Any stops at the first
            // file found in the future.
            if (!Directory.Exists(folder))
                continue;
            foreach (var file in Directory.EnumerateFiles(folder))
                yield return File.GetLastWriteTimeUtc(file);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Claim types match ordinally and case-sensitively. The first claim of a type wins, and null
    /// is returned when there is none.
    /// </summary>
    private static string FindClaim(IEnumerable<Claim> claims, string type) =>
        claims.FirstOrDefault(claim => claim.Type.Equals(type, StringComparison.Ordinal))?.Value;

    #endregion
}
