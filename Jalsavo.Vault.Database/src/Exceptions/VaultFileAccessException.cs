/*
 * VaultException subtype with the same three constructors, so handlers that catch VaultException
 * also catch it.
 */
namespace Jalsavo.Vault.Database.Exceptions;

public class VaultFileAccessException : VaultException
{
    public VaultFileAccessException() : base()
    {
    }

    public VaultFileAccessException(string? message) : base(message)
    {
    }

    public VaultFileAccessException(string? message, Exception? innerException) : base(message, innerException)
    {
    }
}
