/*
 * Record naming a stored file by identifier, MIME type and hash, whose ToString prints it as
 * PersistedFileInfo { members }.
 */
using System.Text;
using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.Vault.Database.Contracts;

public record PersistedFileInfo
{
    public required string Identifier { get; init; }
    public required string MimeType { get; init; }
    public HashData Hash { get; init; }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("PersistedFileInfo");
        builder.Append(" { ");
        // PrintMembers returns true when it wrote any member, so the space goes before the closing
        // brace only then.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
}
