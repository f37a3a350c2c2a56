namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Extension helpers. Touch calls GetType, so a null instance throws.
/// </summary>
public static class CSharpHelpers
{
    /// <summary> Dummy method to silence compiler warnings when I want to call a constructor but not use the instance </summary>
    public static void Touch(this object instance)
    {
        // do nothing
        Type instanceType = instance.GetType();
    }
}
