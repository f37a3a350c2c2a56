/*
 * VaultException subtype that records the name of the missing file: every constructor requires it,
 * and the settable Filename property keeps it next to the optional message.
 */
namespace Jalsavo.Vault.Database.Exceptions;

public class VaultFileNotFoundException : VaultException
{
    public string Filename { get; set; }

    public VaultFileNotFoundException(string filename)
    {
        Filename = filename;
    }

    public VaultFileNotFoundException(string filename, string? message) : base(message)
    {
        Filename = filename;
    }

    public VaultFileNotFoundException(string filename, string? message, Exception? innerException) : base(message,
        innerException)
    {
        Filename = filename;
    }
}
