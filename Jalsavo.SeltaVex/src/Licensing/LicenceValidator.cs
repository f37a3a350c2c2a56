using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using AppearanceElementsApp.Business.Services.JsonWebToken;
using Jalsavo.SeltaVex.Logger;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Jalsavo.SeltaVex.Licensing;

/// <summary>
/// Checks a licence token (a signed JSON Web Token): its signature against the public keys of an
/// <see cref="ILicenceKeyProvider"/>, then its version claim, then its expiry, and gives the app's
/// <see cref="TokenStatus"/>: Invalid (malformed, or no expiry), InvalidSignature (no key of the provider verifies it),
/// InvalidTokenVersion / TooOldTokenVersion / TooNewTokenVersion, Expired, or Valid. Reads its claims and describes it
/// for logging without writing out the token itself.
/// </summary>
public sealed class LicenceValidator
{
    #region Claim names

    /// <summary>The claim holding the token version; older tokens spell it <see cref="TokenVersionClaimLegacy"/>.</summary>
    public const string TokenVersionClaim = "TokenVersion";
    /// <summary>
    /// Read only when TokenVersion is absent.
    /// </summary>
    public const string TokenVersionClaimLegacy = "Token_Version";
    public const string TokenIdentifierClaim = "TokenIdentifier";
    public const string TokenTypeClaim = "TokenType";
    public const string ExpiryClaim = "exp";

    #endregion

    #region Fields

    private readonly ILicenceKeyProvider _keyProvider;
    /// <summary>
    /// Both bounds are inclusive; with the defaults only version 1 is accepted.
    /// </summary>
    private readonly int _minimumTokenVersion;
    private readonly int _maximumTokenVersion;
    private readonly JsonWebTokenHandler _handler = new();

    #endregion

    #region Constructor

    /// <summary>Creates a validator for tokens of versions <paramref name="minimumTokenVersion"/> to <paramref name="maximumTokenVersion"/>.</summary>
    public LicenceValidator(ILicenceKeyProvider keyProvider, int minimumTokenVersion = 1, int maximumTokenVersion = 1)
    {
        _keyProvider = keyProvider;
        _minimumTokenVersion = minimumTokenVersion;
        _maximumTokenVersion = maximumTokenVersion;
    }

    #endregion

    #region Validation

    /// <summary>Checks the token's form, signature, version and expiry, in that order.</summary>
    public TokenStatus Validate(string token)
    {
        // Null, blank or unparseable tokens stop here, before any key is loaded.
        if (!TryRead(token, out var jwt))
            return TokenStatus.Invalid;

        // Keys are read from the provider on every call, so a changed key set takes effect at
        // once.
        var keys = LoadKeys();
        // With no readable key no signature can verify, so this counts as a signature failure, not
        // a malformed token.
        if (keys.Count == 0)
            return TokenStatus.InvalidSignature;

        // Lifetime is not checked here. Expiry is tested after the version, so an expired token of
        // an unsupported version reports the version status.
        var parameters = new TokenValidationParameters
        {
            IssuerSigningKeys = keys,
            RequireSignedTokens = true,
            ValidateIssuerSigningKey = true,
            TryAllIssuerSigningKeys = true,
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = false,
            RequireExpirationTime = false,
        };

        // Validate is synchronous, so it blocks on the handler's result.
        var result = _handler.ValidateTokenAsync(jwt, parameters).GetAwaiter().GetResult();
        // A malformed token or a disallowed algorithm is Invalid; any other failure, such as no
        // key matching, is InvalidSignature.
        if (!result.IsValid)
            return result.Exception is SecurityTokenMalformedException or SecurityTokenInvalidAlgorithmException
                ? TokenStatus.Invalid
                : TokenStatus.InvalidSignature;

        var version = FindClaim(jwt.Claims, TokenVersionClaim) ?? FindClaim(jwt.Claims, TokenVersionClaimLegacy);
        // A missing or non-integer version, e.g. "1.0", is InvalidTokenVersion.
        if (!int.TryParse(version, NumberStyles.Integer, CultureInfo.InvariantCulture, out var tokenVersion))
            return TokenStatus.InvalidTokenVersion;
        if (tokenVersion < _minimumTokenVersion)
            return TokenStatus.TooOldTokenVersion;
        if (tokenVersion > _maximumTokenVersion)
            return TokenStatus.TooNewTokenVersion;

        // A token without a numeric exp claim is Invalid even with a good signature.
        if (!long.TryParse(FindClaim(jwt.Claims, ExpiryClaim), NumberStyles.Integer, CultureInfo.InvariantCulture, out var expiry))
            return TokenStatus.Invalid;

        // An expiry equal to the current second already counts as expired.
        return DateTimeOffset.FromUnixTimeSeconds(expiry) <= DateTimeOffset.UtcNow
            ? TokenStatus.Expired
            : TokenStatus.Valid;
    }

    #endregion

    #region Reading

    /// <summary>The token's claims, read without checking the signature; throws if the token is malformed.</summary>
    public static IReadOnlyList<Claim> ReadClaims(string token) => new JsonWebToken(token).Claims.ToList();

    /// <summary>
    /// A short description of a token for the log: identifier, type, licensed module or feature, device and expiry.
    /// </summary>
    public static string Describe(string token)
    {
        // Only the token's length is written, never its text.
        if (!TryRead(token, out var jwt))
            return $"malformed token ({token?.Length ?? 0} characters)";

        var claims = jwt.Claims.ToList();
        // "Token_Type" is read when TokenType is absent.
        var parts = new List<string>
        {
            FindClaim(claims, TokenIdentifierClaim) ?? "no identifier",
            FindClaim(claims, TokenTypeClaim) ?? FindClaim(claims, "Token_Type") ?? "untyped",
        };

        AddPart(parts, claims, "ModuleID", "module");
        AddPart(parts, claims, "FeatureID", "feature");
        AddPart(parts, claims, "DeviceSn", "device");
        AddPart(parts, claims, "DeviceID", "hardware");
        AddPart(parts, claims, "HostID", "host");

        // The date is UTC, since FromUnixTimeSeconds gives offset zero.
        if (long.TryParse(FindClaim(claims, ExpiryClaim), NumberStyles.Integer, CultureInfo.InvariantCulture, out var expiry))
            parts.Add($"expires {DateTimeOffset.FromUnixTimeSeconds(expiry):yyyy-MM-dd}");

        return string.Join(", ", parts);
    }

    #endregion

    #region Helpers

    private static bool TryRead(string? token, out JsonWebToken jwt)
    {
        jwt = null!;
        // jwt is null whenever false is returned; callers check the result first.
        if (string.IsNullOrWhiteSpace(token))
            return false;

        try
        {
            // Surrounding whitespace is trimmed, so a token pasted with a newline still parses.
            jwt = new JsonWebToken(token.Trim());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Claim types match case-sensitively and the first match wins.
    /// </summary>
    private static string? FindClaim(IEnumerable<Claim> claims, string type)
        => claims.FirstOrDefault(c => c.Type.Equals(type, StringComparison.Ordinal))?.Value;

    private static void AddPart(List<string> parts, IEnumerable<Claim> claims, string type, string label)
    {
        var value = FindClaim(claims, type);
        if (!string.IsNullOrEmpty(value))
            parts.Add($"{label} {value}");
    }

    /// <summary>Turns the provider's PEM keys into signing keys; a key that cannot be read is skipped.</summary>
    private List<SecurityKey> LoadKeys()
    {
        var keys = new List<SecurityKey>();
        foreach (var pem in _keyProvider.GetPublicKeysPem())
        {
            try
            {
                // A key that cannot be read is skipped; if every key fails, Validate reports
                // InvalidSignature.
                keys.Add(ReadKey(pem));
            }
            catch (Exception e)
            {
                RLog.Warning(e, "Licence public key could not be read; skipped.");
            }
        }
        return keys;
    }

    /// <summary>Reads an RSA public key, or else an EC one.</summary>
    private static SecurityKey ReadKey(string pem)
    {
        try
        {
            var rsa = RSA.Create();
            // A PEM without an RSA key throws here, and the EC import is tried.
            rsa.ImportFromPem(pem);
            return new RsaSecurityKey(rsa);
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            var ec = ECDsa.Create();
            // If this import also fails, the exception reaches LoadKeys, which skips the key.
            ec.ImportFromPem(pem);
            return new ECDsaSecurityKey(ec);
        }
    }

    #endregion
}
