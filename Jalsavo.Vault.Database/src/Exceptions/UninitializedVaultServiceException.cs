/*
 * Exception type with the three usual constructors, each passing its message and inner exception
 * straight to Exception.
 */
namespace Jalsavo.Vault.Database.Exceptions;

public class UninitializedVaultServiceException : Exception
{
    public UninitializedVaultServiceException() : base()
    {
    }

    public UninitializedVaultServiceException(string? message) : base(message)
    {
    }

    public UninitializedVaultServiceException(string? message, Exception? innerException) : base(message, innerException)
    {
    }
}
