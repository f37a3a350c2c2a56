// Stand-in for Ometrix.Services.DpapiIdentityTokenStore of the maker's Ometrix libraries: the file a profile's
// sign-in tokens are kept in (DPAPI-protected on Windows). Without a provider no token is ever written here.
namespace Ometrix.Services;

/// <summary>The token file of one local profile.</summary>
/// <param name="path">The token file's path.</param>
public class DpapiIdentityTokenStore(string path)
{
    #region Properties

    /// <summary>The token file's path.</summary>
    internal string FilePath { get; } = path;

    #endregion Properties

    #region Methods

    /// <summary>Deletes the token file if there is one.</summary>
    internal void Clear()
    {
        if (File.Exists(FilePath))
        {
            File.Delete(FilePath);
        }
    }

    #endregion Methods
}
