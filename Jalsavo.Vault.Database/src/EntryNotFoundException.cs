/*
 * Exception type with only a parameterless constructor, so it carries no custom message.
 */
namespace Jalsavo.Vault.Database;

public class EntryNotFoundException : Exception
{
    public EntryNotFoundException()
    {
    }
}
