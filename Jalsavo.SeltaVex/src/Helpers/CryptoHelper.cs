/*
 * Hashes a string's UTF-8 bytes with SHA-256 and renders the 32-byte digest as a 64-character
 * lowercase hex string.
 */
using System.Security.Cryptography;
using System.Text;

namespace Jalsavo.SeltaVex.Helpers;

public static class CryptoHelper
{
    public static string ToSha256(this string inputString)
    {
        byte[]? hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(inputString));

        return ConvertBytesToHexString(hashBytes);
    }

    private static string ConvertBytesToHexString(byte[] bytes)
    {
        var builder = new StringBuilder();

        foreach (var b in bytes)
        {
            // The x2 format pads each byte to two digits, so 0x0A becomes 0a, not a.
            builder.Append(b.ToString("x2"));
        }

        return builder.ToString();
    }
}
