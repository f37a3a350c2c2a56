/*
 * Maps measurement metadata (owning measurement, module, project, batch, customer, comments, tags
 * and search text) to short LiteDB field names. Its own identifier and the measurement identifier
 * each also surface as ObjectId wrappers, and numeric timestamps are computed from the
 * DateTimeOffset values.
 */
using LiteDB;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Helpers;

namespace Database.Lite.Entities;

public record MeasurementMetaLiteDto : IdentifiableLiteDto, IMeasurementMeta
{
	public ObjectId? ObjectId
	{
		get => Identifier != null
			? new(Identifier)
			: null;
		// The null-forgiving operator only quiets nullable warnings; a null ObjectId still stores
		// null.
		set => Identifier = value?.ToString()!;
	}

	public ObjectId? MeasurementObjectId
	{
		// Same parsing wrapper as ObjectId, but over MeasurementIdentifier, the stored mId link to
		// a measurement.
		get => MeasurementIdentifier != null
			? new(MeasurementIdentifier)
			: null;
		set => MeasurementIdentifier = value?.ToString()!;
	}

	[BsonField("timeNum")]
	public decimal? TimestampNumeric
	{
		get => Timestamp?.ToNumeric();
	}

	[BsonField("srcTimeNum")]
	public decimal? SourceTimestampNumeric
	{
		get => SourceTimestamp?.ToNumeric();
	}

	[BsonField("mId")]
	public string? MeasurementIdentifier { get; set; }

	[BsonField("modId")]
	public string? ModuleIdentifier { get; set; }

	[BsonField("mType")]
	public MeasurementTypes? MeasurementType { get; set; }

	[BsonField("time")]
	public DateTimeOffset? Timestamp { get; set; }

	[BsonField("srcTime")]
	public DateTimeOffset? SourceTimestamp { get; set; }

	[BsonField("index")]
	public int? Index { get; set; }

	[BsonField("name")]
	public string? Name { get; set; }

	[BsonField("proj")]
	public string? Project { get; set; }

	[BsonField("bat")]
	public string? Batch { get; set; }

	[BsonField("cust")]
	public string? Customer { get; set; }

	[BsonField("com")]
	public string? Comments { get; set; }

	[BsonField("tag")]
	public string[]? Tags { get; set; }

	[BsonField("search")]
	public string? SearchableText { get; set; }

	public MeasurementMetaLiteDto()
	{
	}

	public MeasurementMetaLiteDto(MeasurementMetaGenericDto genericDto)
	{
		// Unlike the component DTO, there is no conversion step: the generic DTO goes straight to
		// RecordHelper.Apply.
		RecordHelper.Apply(this, genericDto);
	}
}
