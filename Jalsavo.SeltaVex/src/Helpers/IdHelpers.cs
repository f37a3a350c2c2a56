/*
 * Returns a new GUID as 32 hex characters without hyphens.
 */
namespace Jalsavo.SeltaVex.Helpers;

public static class IdHelpers
{
    public static string GetUniqueId() => Guid.NewGuid().ToString().Replace("-", "");
}
