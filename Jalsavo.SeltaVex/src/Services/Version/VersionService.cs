/*
 * Reports the application version as major.minor.patch, keeping a suffix after "+". The version
 * comes from the entry assembly's informational version or, failing that, its assembly version.
 */
using System.Linq;
using System.Reflection;
using AutomaticInterface;

namespace Jalsavo.SeltaVex.Services.Version;

[GenerateAutomaticInterface]
public class VersionService : IVersionService
{
    public string GetCurrentVersion()
    {
        Assembly? executingAssembly =
            Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        string version =
            executingAssembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion ?? executingAssembly.GetName().Version?.ToString() ?? "0.0.0";
        // A missing version is marked as a development build, giving "0.0.0+devmachine".
        if (version == "0.0.0")
            version = "0.0.0+devmachine";

        //Hack - Remove commit identifier from version string
        string[] versionParts = version.Split("+");
        string[] versionNumbers = versionParts.First().Split(".");
        version = $"{versionNumbers[0]}.{versionNumbers[1]}.{versionNumbers[2]}";
        if (versionParts.Length > 1)
            version += $"+{versionParts[1]}";

        return version;
    }
}
