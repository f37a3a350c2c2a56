/*
 * Maps a measurement component, which may nest child components of the same type, to short LiteDB
 * field names. Identifier also surfaces as an ObjectId, and numeric timestamp fields are computed
 * from the DateTimeOffset ones.
 */
using Database.Lite.Converters;
using LiteDB;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Helpers;

namespace Database.Lite.Entities;

public record MeasurementComponentLiteDto : IdentifiableLiteDto, IMeasurementComponentDto<MeasurementComponentLiteDto>
{
	public ObjectId? ObjectId
	{
		// Parses Identifier as ObjectId text on each read; null maps to null both ways.
		get => Identifier != null
			? new(Identifier)
			: null;
		set => Identifier = value?.ToString();
	}

	[BsonField("timeNum")]
	public decimal? TimestampNumeric
	{
		// Recomputed from Timestamp on each read and null when Timestamp is null.
		get => Timestamp?.ToNumeric();
	}

	[BsonField("srcTimeNum")]
	public decimal? SourceTimestampNumeric
	{
		get => SourceTimestamp?.ToNumeric();
	}

	[BsonField("type")]
	public required MeasurementTypes Type { get; set; }

	[BsonField("name")]
	public string? Name { get; set; }

	[BsonField("time")]
	public DateTimeOffset? Timestamp { get; set; }

	[BsonField("srcTime")]
	public DateTimeOffset? SourceTimestamp { get; set; }

	[BsonField("data")]
	public IMeasurementData? Data { get; set; }

	[BsonField("meta")]
	public IMetadata<MeasurementComponentLiteDto>? Metadata { get; set; }

	[BsonField("src")]
	public IMeasurementSource? Source { get; set; }

	[BsonField("comp")]
	public List<MeasurementComponentLiteDto>? Components { get; set; }

	[BsonField("srcSig")]
	public string? SourceSignature { get; set; }

	[BsonField("sig")]
	public string? Signature { get; set; }

	public MeasurementComponentLiteDto()
	{
	}

	public MeasurementComponentLiteDto(MeasurementComponentGenericDto genericDto)
	{
		// Converts the generic DTO to this type first, then lets RecordHelper.Apply fill this
		// instance from the result.
		var dto = genericDto.ToLiteDto();
		RecordHelper.Apply(this, dto);
	}
}
