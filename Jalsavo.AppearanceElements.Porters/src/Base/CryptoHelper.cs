/*
 * Hashes a byte array with SHA-256 and returns the digest as 64 lowercase hex characters.
 */
using System.Security.Cryptography;

namespace Jalsavo.AppearanceElements.Porters.Base;

public static class CryptoHelper
{
    public static async Task<string> ToSha256(byte[] bytes)
    {
        using var memoryStream = new MemoryStream(bytes);
        var sha256 = await SHA256.HashDataAsync(memoryStream);
        return ConvertBytesToHexString(sha256);
    }
    
    private static string ConvertBytesToHexString(byte[] bytes)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var b in bytes)
        {
            // The x2 format pads each byte to two lowercase digits, so 10 becomes 0a and the text
            // length stays fixed.
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
