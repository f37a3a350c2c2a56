/*
 * Integer error code constants; only codes 22, 23 and 25 are defined.
 */
namespace AppearanceElementsApp.Core.Business.Global;

public static class ErrorCodes
{
    public const int E22UnableToExtract2DDataFrom3DGraph    = 22;
    public const int E23UnexpectedExceptionCloseApplication = 23;
    public const int E25UnspecifiedAesthetixDeviceError     = 25;
}
