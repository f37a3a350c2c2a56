namespace Jalsavo.DataVault.Entities.Base.Helpers;

/// <summary>
/// Internal copy of SeltaVex's CSharpHelpers (this assembly references no other part). Internal, so that
/// <c>x.Touch()</c> stays unambiguous in files that import both namespaces.
/// </summary>
internal static class CSharpHelpers
{
    /// <summary>Uses an instance whose construction alone matters (keeps the type and its members loaded).</summary>
    public static void Touch(this object instance)
    {
        // Only the call matters. The type is discarded and the instance is left untouched.
        _ = instance.GetType();
    }
}
