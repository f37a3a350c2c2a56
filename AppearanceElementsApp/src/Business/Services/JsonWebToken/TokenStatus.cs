/*
 * Result of a token check. Unknown is 0, so it is the default value.
 */
namespace AppearanceElementsApp.Business.Services.JsonWebToken;

public enum TokenStatus
{
    Unknown = 0,
    Valid,
    Invalid,
    InvalidSignature,
    InvalidTokenVersion,
    TooOldTokenVersion,
    TooNewTokenVersion,
    Expired,
}
