/*
 * Compresses and decompresses whole byte arrays with GZip in memory, and maps the exporter's
 * compression setting onto .NET compression levels.
 */
using System.IO.Compression;
using Jalsavo.Sdk.Porter.Business;

namespace Jalsavo.AppearanceElements.Porters.Base;

public static class CompressionHelper
{
    public static async Task<byte[]> CompressGZip(byte[] data, ExportCompressionLevel exportCompressionLevel)
    {
        // Any value other than the three named levels, including an undefined enum value, still
        // produces GZip output, but stored without compression.
        var compressionLevel = exportCompressionLevel switch
        {
            ExportCompressionLevel.HighSpeed => CompressionLevel.Fastest,
            ExportCompressionLevel.SmallFilesize => CompressionLevel.SmallestSize,
            ExportCompressionLevel.Balanced => CompressionLevel.Optimal,
            _ => CompressionLevel.NoCompression
        };

        using var outputStream = new MemoryStream();
        // The GZip stream is disposed at the end of this block, so its final data and trailer are
        // flushed before the buffer is read.
        await using (var gzipStream = new GZipStream(outputStream, compressionLevel))
        {
            await gzipStream.WriteAsync(data);
        }
        
        return outputStream.ToArray();
    }
    
    public static async Task<byte[]> UncompressGZip(byte[] compressedData)
    {
        using var inputStream = new MemoryStream(compressedData);
        await using var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress);
        using var outputStream = new MemoryStream();
        await gzipStream.CopyToAsync(outputStream);
        return outputStream.ToArray();
    }
}
