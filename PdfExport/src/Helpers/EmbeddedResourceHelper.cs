/*
 * Loads a manifest resource from the executing assembly as a byte array, returning an empty array
 * when no resource has that name.
 */
using System.Reflection;

namespace PdfExport.Helpers;

public static class EmbeddedResourceHelper
{

    public static byte[] GetEmbeddedResource(string resource)
    {
        var assembly = Assembly.GetExecutingAssembly();
        using var stream = assembly.GetManifestResourceStream(resource);
        if (stream is null) { return Array.Empty<byte>(); }

        var buffer = new byte[stream.Length];
        stream.Read(buffer, 0, buffer.Length);

        return buffer;
    }
}
