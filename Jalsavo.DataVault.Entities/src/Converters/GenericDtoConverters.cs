/*
 * Converts vault, measurement, tuple, hash and file entities to their generic DTOs and back
 * through one shared AutoMapper mapper. Each method is a thin call to that mapper; which members
 * are copied, and how, is decided entirely by GenericDtoMapperProfile.
 */
using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace Jalsavo.DataVault.Entities.Converters;

public static class GenericDtoConverters
{
    /// <summary>
    /// Built once when the class is first used; every source and destination pair used below must
    /// be configured in GenericDtoMapperProfile, or AutoMapper throws when Map is called.
    /// </summary>
    private static readonly MapperConfiguration _mapperConfiguration = new(config =>
    {
        config.AddProfile<GenericDtoMapperProfile>();
        // With this set, a null source collection maps to a null destination collection instead of
        // an empty one, so null and empty lists stay distinct through a round trip.
        config.AllowNullCollections = true;
    });
    /// <summary>
    /// One mapper instance created from the configuration above serves every method in this class.
    /// </summary>
    private static readonly IMapper _mapper = _mapperConfiguration.CreateMapper();

    public static VaultGenericDto ToGenericDto(this Vault vault)
    {
        return _mapper.Map<Vault, VaultGenericDto>(vault);
    }

    public static Vault ToEntity(this VaultGenericDto vaultDto)
    {
        return _mapper.Map<VaultGenericDto, Vault>(vaultDto);
    }

    public static MeasurementMetaGenericDto ToGenericDto(this MeasurementMeta measurementMeta)
    {
        return _mapper.Map<MeasurementMeta, MeasurementMetaGenericDto>(measurementMeta);
    }

    public static MeasurementMeta ToEntity(this MeasurementMetaGenericDto measurementMetaDto)
    {
        return _mapper.Map<MeasurementMetaGenericDto, MeasurementMeta>(measurementMetaDto);
    }

    /// <summary>
    /// Each ToGenericDto and ToEntity pair is meant to be inverse, but a round trip restores the
    /// original only as far as the profile maps both directions.
    /// </summary>
    public static MeasurementComponentGenericDto ToGenericDto(this MeasurementComponent measurementComponent)
    {
        return _mapper.Map<MeasurementComponent, MeasurementComponentGenericDto>(measurementComponent);
    }

    public static MeasurementComponent ToEntity(this MeasurementComponentGenericDto measurementComponentDto)
    {
        return _mapper.Map<MeasurementComponentGenericDto, MeasurementComponent>(measurementComponentDto);
    }

    public static MeasurementComponentMetaTupleGenericDto ToGenericDto(
        this MeasurementComponentMetaTuple measurementComponentMetaTuple)
    {
        return _mapper.Map<MeasurementComponentMetaTuple, MeasurementComponentMetaTupleGenericDto>(
            measurementComponentMetaTuple);
    }

    public static MeasurementComponentMetaTuple ToEntity(
        this MeasurementComponentMetaTupleGenericDto measurementComponentMetaTupleDto)
    {
        return _mapper.Map<MeasurementComponentMetaTupleGenericDto, MeasurementComponentMetaTuple>(
            measurementComponentMetaTupleDto);
    }

    public static HashDataGenericDto ToGenericDto(this HashData hashData)
    {
        return _mapper.Map<HashData, HashDataGenericDto>(hashData);
    }

    public static HashData ToEntity(this HashDataGenericDto dto)
    {
        return _mapper.Map<HashDataGenericDto, HashData>(dto);
    }

    public static FileMetadataGenericDto ToGenericDto(this FileMetadata entity)
    {
        return _mapper.Map<FileMetadata, FileMetadataGenericDto>(entity);
    }

    public static FileMetadata ToEntity(this FileMetadataGenericDto dto)
    {
        return _mapper.Map<FileMetadataGenericDto, FileMetadata>(dto);
    }

    public static FileReferenceDataGenericDto ToGenericDto(this FileReferenceData entity)
    {
        return _mapper.Map<FileReferenceData, FileReferenceDataGenericDto>(entity);
    }

    public static FileReferenceData ToEntity(this FileReferenceDataGenericDto dto)
    {
        return _mapper.Map<FileReferenceDataGenericDto, FileReferenceData>(dto);
    }
}
