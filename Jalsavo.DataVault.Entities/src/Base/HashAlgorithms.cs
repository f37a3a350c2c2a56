/*
 * Enumerates hash algorithm choices; Sha256 is its only member.
 */
namespace Jalsavo.DataVault.Entities.Base
{
    public enum HashAlgorithms
    {
        Sha256
    }
}
