// Stand-in for Ometrix.Services.RememberedAccount of the maker's Ometrix libraries: an account offered for a
// quick sign-in.
namespace Ometrix.Services;

/// <summary>An account the sign-in screen remembers.</summary>
/// <param name="Subject">The user's id at the provider.</param>
/// <param name="DisplayName">The name to show.</param>
/// <param name="Email">The user's e-mail address.</param>
/// <param name="Initials">The initials for the avatar.</param>
/// <param name="HasPin">Whether the account is unlocked with a PIN.</param>
/// <param name="IsLocked">Whether the account is locked.</param>
/// <param name="LastUsed">When the account was last used.</param>
public record RememberedAccount(string Subject, string DisplayName, string? Email, string Initials,
    bool HasPin, bool IsLocked, DateTimeOffset LastUsed);
