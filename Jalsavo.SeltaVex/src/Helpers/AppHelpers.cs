namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Facts about this installation that licences and services identify it by.
/// </summary>
public static class AppHelpers
{
    private static readonly Lazy<string> _clientId = new(() => SystemHelper.GetUniqueHardwareId() ?? string.Empty);

    /// <summary>
    /// This PC's identifier (the hash of its hardware id), compared with a licence's host claim; empty if the
    /// machine has no readable hardware id.
    /// </summary>
    public static string ClientId => _clientId.Value;
}
