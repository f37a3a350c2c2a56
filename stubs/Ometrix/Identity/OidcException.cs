// Stand-in for Ometrix.Services.OidcException of the maker's Ometrix libraries: a failed OpenID Connect sign-in.
namespace Ometrix.Services;

/// <summary>A sign-in that failed, with the OpenID Connect error code.</summary>
/// <param name="error">The error code, for example "access_denied".</param>
/// <param name="message">What went wrong.</param>
public class OidcException(string error, string message) : Exception(message)
{
    #region Properties

    /// <summary>The OpenID Connect error code.</summary>
    public string Error { get; } = error;

    #endregion Properties
}
