namespace Jalsavo.SeltaVex.Services.Version;

/// <summary>
/// Interface of <see cref="VersionService"/> (written by hand in place of the AutomaticInterface generator).
/// </summary>
public interface IVersionService
{
    string GetCurrentVersion();
}
