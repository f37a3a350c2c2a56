/*
 * Common identity contract: an identifier, an optional version and a source identifier.
 */
namespace Jalsavo.DataVault.Entities.Base
{
    public interface IIdentifiable
    {
        string Identifier { get; set; }
        int? Version { get; set; }
        string SourceIdentifier { get; set; }
    }
}
