/*
 * Guard methods that return silently when a reference or condition is in the expected state, and
 * otherwise throw an exception of the caller's chosen type carrying the given message.
 */
namespace Jalsavo.Vault.Database.Helpers;

public static class ExceptionHelper
{
    public static void ExpectNull<TException>(object reference, string message) where TException : Exception
    {
        if (reference != null)
        {
            // Activator.CreateInstance looks for a public constructor that takes one string, so
            // TException needs one; without it a MissingMethodException is thrown instead.
            throw (TException) Activator.CreateInstance(typeof(TException), message)!;
        }
    }

    public static void ExpectNotNull<TException>(object reference, string message) where TException : Exception
    {
        if (reference == null)
        {
            throw (TException) Activator.CreateInstance(typeof(TException), message)!;
        }
    }

    public static void ExpectTrue<TException>(bool condition, string message) where TException : Exception
    {
        if (!condition)
        {
            throw (TException) Activator.CreateInstance(typeof(TException), message)!;
        }
    }

    public static void ExpectFalse<TException>(bool condition, string message) where TException : Exception
    {
        if (condition)
        {
            throw (TException) Activator.CreateInstance(typeof(TException), message)!;
        }
    }
}
