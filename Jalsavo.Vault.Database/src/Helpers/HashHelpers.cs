using System.Security.Cryptography;
using System.Text;

namespace Jalsavo.Vault.Database.Helpers;

public static class HashHelpers
{
    public static string ComputeSha256Hash(byte[] rawData)
    {
        // HashData - returns byte array  
        var bytes = SHA256.HashData(rawData);

        // Convert byte array to a string   
        StringBuilder builder = new StringBuilder();
        foreach (var t in bytes)
        {
            // The "x2" format gives two lowercase hex digits per byte, so the result is always 64
            // characters.
            builder.Append(t.ToString("x2"));
        }
        return builder.ToString();
    }
}
