/*
 * Covers two parts of licensing. LicenceValidator classifies JSON Web Tokens against the PEM
 * public keys an ILicenceKeyProvider returns, and RevocationStore fetches revoked licence
 * identifiers through LicencePlatformClient and keeps them in a JSON file. No validator here ever
 * holds a matching key, so every token must come out as an invalid signature. Describe is static
 * and summarises a token without any key. The store tests give HttpClient a handler that returns
 * one fixed response, so no network is used.
 */
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using AppearanceElementsApp.Business.Services.JsonWebToken;
using Jalsavo.SeltaVex.Licensing;
using Jalsavo.SeltaVex.Licensing.Platform;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Jalsavo.SeltaVex.Tests;

public class LicenceValidatorTests
{
    /// <summary>A key provider like the app's: it holds the public keys it is given (none, as shipped).</summary>
    private sealed class KeyProvider(params string[] publicKeysPem) : ILicenceKeyProvider
    {
        public IReadOnlyList<string> GetPublicKeysPem() => publicKeysPem;
    }

    /// <summary>A version-1 module licence valid for a year, signed with a throw-away key no provider here accepts.</summary>
    private static string SignWithStrangerKey()
    {
        // A fresh 2048-bit key is made on each call. ExportParameters(true) includes the private
        // part that signing needs, and the public half is never handed to any provider.
        using var stranger = RSA.Create(2048);
        // Expiry is a year ahead and the version claim is "1", so a bad signature is the only
        // reason left to reject this token.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = new Dictionary<string, object>
            {
                ["TokenIdentifier"] = "licence-42", ["TokenType"] = "Module", ["TokenVersion"] = "1",
                ["ModuleID"] = Guid.NewGuid().ToString(), ["ModuleValue"] = true,
            },
            Expires = DateTime.UtcNow.AddYears(1),
            SigningCredentials = new SigningCredentials(new RsaSecurityKey(stranger.ExportParameters(true)), SecurityAlgorithms.RsaSha256),
        });
    }

    private static string OtherPublicKeyPem()
    {
        // The key is unrelated to any signing key and is exported as SubjectPublicKeyInfo PEM, the
        // form GetPublicKeysPem returns.
        using var other = RSA.Create(2048);
        return other.ExportSubjectPublicKeyInfoPem();
    }

    [Fact]
    public void A_malformed_token_is_invalid_and_described_without_throwing()
    {
        var validator = new LicenceValidator(new KeyProvider(OtherPublicKeyPem()));

        // The string has two dot-separated segments instead of a signed token's three. Validate
        // must return Invalid and Describe must report it, neither of them throwing.
        Assert.Equal(TokenStatus.Invalid, validator.Validate("this-is.not-a-token"));
        Assert.StartsWith("malformed token", LicenceValidator.Describe("this-is.not-a-token"));
    }

    [Fact]
    public void A_token_signed_by_a_key_the_provider_does_not_hold_has_an_invalid_signature()
    {
        var token = SignWithStrangerKey();

        // The same token is checked against a provider holding a non-matching key and against one
        // holding no keys; both must give InvalidSignature.
        Assert.Equal(TokenStatus.InvalidSignature, new LicenceValidator(new KeyProvider(OtherPublicKeyPem())).Validate(token));
        Assert.Equal(TokenStatus.InvalidSignature, new LicenceValidator(new KeyProvider()).Validate(token));
    }

    [Fact]
    public void An_unsigned_token_is_refused_even_with_valid_looking_claims()
    {
        // Without SigningCredentials the handler creates an unsigned token whose signature segment
        // is empty.
        var unsigned = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim("TokenIdentifier", "forged"), new Claim("TokenVersion", "1")]),
            Expires = DateTime.UtcNow.AddYears(1),
        });

        // Claims alone must not be accepted, whatever they contain.
        Assert.Equal(TokenStatus.InvalidSignature, new LicenceValidator(new KeyProvider(OtherPublicKeyPem())).Validate(unsigned));
    }

    [Fact]
    public void Describe_names_the_licence_but_not_the_token()
    {
        var token = SignWithStrangerKey();

        var description = LicenceValidator.Describe(token);

        Assert.Contains("licence-42", description);
        Assert.Contains("expires", description);
        // The third segment of a signed token is its signature, and the description must not
        // contain it.
        Assert.DoesNotContain(token.Split('.')[2], description);
    }
}

public class RevocationStoreTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "revocations-" + Guid.NewGuid());

    /// <summary>Answers every request with one fixed response, in place of the licence platform.</summary>
    private sealed class PlatformStandIn(HttpStatusCode status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Requests are recorded in order, so a test can assert both how many calls Sync made and
        /// to which URI.
        /// </summary>
        public List<Uri> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request.RequestUri!);
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
        }
    }

    public void Dispose()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task Sync_marks_the_platforms_revoked_identifiers_and_keeps_them_in_the_file()
    {
        var file = Path.Combine(_folder, "Licence_Revocations.json");
        var platform = new PlatformStandIn(HttpStatusCode.OK, """["licence-42", "licence-7"]""");
        var store = new RevocationStore(file);

        // The first Sync into an empty store changes the list, so it returns true.
        var changed = await store.Sync(new LicencePlatformClient(new HttpClient(platform), "https://licensing.example"));

        Assert.True(changed);
        // The path /revocations is appended to the base address, and a single recorded request
        // shows Sync makes one call.
        Assert.Equal(new Uri("https://licensing.example/revocations"), Assert.Single(platform.Requests));
        Assert.True(store.IsRevoked("licence-42"));
        Assert.False(store.IsRevoked("licence-1"));
        Assert.False(store.IsRevoked(null));
        // A second store opened on the same file sees licence-7, which proves the list was written
        // to disk.
        Assert.True(new RevocationStore(file).IsRevoked("licence-7"));
        // The platform returns the same list again, so nothing changes and Sync returns false.
        Assert.False(await store.Sync(new LicencePlatformClient(new HttpClient(platform), "https://licensing.example")));
    }

    [Fact]
    public async Task A_failing_platform_leaves_the_cached_list_in_force()
    {
        var file = Path.Combine(_folder, "Licence_Revocations.json");
        var store = new RevocationStore(file);
        await store.Sync(new LicencePlatformClient(new HttpClient(new PlatformStandIn(HttpStatusCode.OK, """["licence-42"]""")), "https://licensing.example"));

        var failing = new LicencePlatformClient(new HttpClient(new PlatformStandIn(HttpStatusCode.InternalServerError, "")), "https://licensing.example");

        // A 500 answer surfaces from Sync as HttpRequestException, and the list cached in memory
        // and on disk stays in force.
        await Assert.ThrowsAsync<HttpRequestException>(() => store.Sync(failing));
        Assert.True(store.IsRevoked("licence-42"));
        Assert.True(new RevocationStore(file).IsRevoked("licence-42"));
    }
}
