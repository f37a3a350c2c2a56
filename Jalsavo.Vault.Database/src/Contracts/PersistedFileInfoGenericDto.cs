/*
 * JSON form of PersistedFileInfo for Newtonsoft.Json, which writes the members under the short
 * keys id, type and hash; DatabaseDtoConverters maps between the two forms.
 */
using System.Text;
using Newtonsoft.Json;
using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.Vault.Database.Contracts;

public record PersistedFileInfoGenericDto
{
    [JsonProperty("id")]
    public required string Identifier { get; init; }
    [JsonProperty("type")]
    public required string MimeType { get; init; }
    /// <summary>
    /// The nested hash uses HashDataGenericDto, not the HashData type that PersistedFileInfo holds.
    /// </summary>
    [JsonProperty("hash")]
    public HashDataGenericDto Hash { get; init; }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("PersistedFileInfoGenericDto");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
}
