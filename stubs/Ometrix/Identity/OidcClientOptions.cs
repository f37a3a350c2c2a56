// Stand-in for Ometrix.Services.OidcClientOptions of the maker's Ometrix libraries: where the OpenID Connect
// sign-in would go.
namespace Ometrix.Services;

/// <summary>The identity provider a session signs in with.</summary>
public class OidcClientOptions
{
    #region Properties

    /// <summary>The provider's base address.</summary>
    public string Authority { get; set; } = string.Empty;

    /// <summary>The provider's realm.</summary>
    public string Realm { get; set; } = string.Empty;

    /// <summary>The app's client id at the provider.</summary>
    public string ClientId { get; set; } = string.Empty;

    #endregion Properties
}
