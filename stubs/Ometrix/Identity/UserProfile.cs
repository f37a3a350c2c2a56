// Stand-in for Ometrix.Services.UserProfile of the maker's Ometrix libraries: the signed-in user.
namespace Ometrix.Services;

/// <summary>The signed-in user as the identity provider describes them.</summary>
/// <param name="Subject">The user's id at the provider.</param>
/// <param name="DisplayName">The name to show.</param>
/// <param name="Email">The user's e-mail address.</param>
/// <param name="Initials">The initials for the avatar.</param>
public record UserProfile(string Subject, string DisplayName, string? Email, string Initials);
