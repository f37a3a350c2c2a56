/*
 * Base record that gives LiteDB entities an identifier, version and source identifier stored under
 * short BSON field names.
 */
using LiteDB;
using Jalsavo.DataVault.Entities.Base;

namespace Database.Lite.Entities;

public abstract record IdentifiableLiteDto : IIdentifiable
{
	[BsonField("id")]
	public string? Identifier { get; set; }

	[BsonField("ver")]
	public int? Version { get; set; }

	[BsonField("srcId")]
	public string? SourceIdentifier { get; set; }
}
