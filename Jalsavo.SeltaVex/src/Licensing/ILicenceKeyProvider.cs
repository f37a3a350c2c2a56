namespace Jalsavo.SeltaVex.Licensing;

/// <summary>
/// Supplies the public keys (PEM, RSA or EC) whose private halves sign a product's licence tokens.
/// A token is valid only if one of these keys verifies its signature.
/// </summary>
public interface ILicenceKeyProvider
{
    /// <summary>The public keys in PEM form ("-----BEGIN PUBLIC KEY-----…").</summary>
    IReadOnlyList<string> GetPublicKeysPem();
}
