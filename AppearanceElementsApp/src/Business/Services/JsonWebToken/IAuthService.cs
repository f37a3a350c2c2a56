/*
 * Checks a token string for a TokenStatus and extracts its claims.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace AppearanceElementsApp.Business.Services.JsonWebToken;

public interface IAuthService
{
    TokenStatus IsTokenValid(string token);

    IEnumerable<Claim> GetTokenClaims(string token);
}
