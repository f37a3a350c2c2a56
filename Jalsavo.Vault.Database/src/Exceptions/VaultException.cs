/*
 * Base type of VaultFileAccessException and VaultFileNotFoundException, which passes its three
 * constructors straight to Exception.
 */
namespace Jalsavo.Vault.Database.Exceptions;

public class VaultException : Exception
{
    public VaultException() : base()
    {
    }

    public VaultException(string? message) : base(message)
    {
    }

    public VaultException(string? message, Exception? innerException) : base(message, innerException)
    {
    }
}
