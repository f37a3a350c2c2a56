/*
 * Defines AutoMapper maps in both directions between the vault's domain entities and their generic
 * DTO counterparts, and exposes one lazily built mapper that uses these maps. The entities covered
 * are identifiable records, vaults, measurement metadata, measurement components with their
 * sources, metadata and data payloads, file references and hashes. Most maps copy members one to
 * one. Derived types pull in their base member maps through IncludeBase, so the FileBinaryData map
 * also runs the FileReferenceData and MeasurementData maps. Polymorphic members are set in
 * AfterMap hooks that test the runtime type and call the static Mapper for the nested object, and
 * measurement values travel as a JSON string plus the value's full type name.
 */
using System;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace Jalsavo.DataVault.Entities.Converters;

/// <summary>
/// An AutoMapper profile whose maps are all registered in its constructor, which runs when the
/// profile is added to a configuration.
/// </summary>
public class GenericDtoMapperProfile : Profile
{
    /// <summary>
    /// Builds the configuration and mapper on the first read and caches it in _mapper, so later
    /// reads return the cached instance. The AfterMap hooks below call this property, so nested
    /// objects are mapped with the same configuration.
    /// </summary>
    public static IMapper Mapper => _mapper ?? (_mapper = new MapperConfiguration(config =>
    {
        // Adding the profile constructs a new GenericDtoMapperProfile, so the constructor body
        // runs once for each configuration built here.
        config.AddProfile<GenericDtoMapperProfile>();
        // With this set, a null source collection maps to null on the target instead of to an
        // empty collection.
        config.AllowNullCollections = true;
    }).CreateMapper());

    /// <summary>
    /// Backing field for Mapper; it stays null until Mapper is first read.
    /// </summary>
    private static IMapper _mapper;

    /// <summary>
    /// Registers the maps in pairs, entity to DTO and DTO to entity; the only local state is the
    /// JSON settings used by the MeasurementData forward map.
    /// </summary>
    public GenericDtoMapperProfile()
    {
        // Settings handed to TypeSerializationHelper when a measurement value is serialized,
        // captured by the MeasurementData AfterMap closure. Null properties are left out of the
        // JSON, while members holding default values such as 0 or false are still written. Enums
        // are written as camel-case names, so a member named SomeValue becomes "someValue".
        var serializerSettings = new JsonSerializerSettings {
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Include,
            Converters =
            {
                new StringEnumConverter {NamingStrategy = new CamelCaseNamingStrategy()}
            }
        };

        // Base maps for the identity fields; every map that calls IncludeBase with this pair
        // inherits these three member mappings.
        CreateMap<Identifiable, IdentifiableGenericDto>()
            .ForMember(target => target.Identifier, member => member.MapFrom(source => source.Identifier))
            .ForMember(target => target.Version, member => member.MapFrom(source => source.Version))
            .ForMember(target => target.SourceIdentifier, member => member.MapFrom(source => source.SourceIdentifier));

        CreateMap<IdentifiableGenericDto, Identifiable>()
            .ForMember(target => target.Identifier, member => member.MapFrom(source => source.Identifier))
            .ForMember(target => target.Version, member => member.MapFrom(source => source.Version))
            .ForMember(target => target.SourceIdentifier, member => member.MapFrom(source => source.SourceIdentifier));

        // Hash metadata, used through the HashData member of the file reference maps.
        CreateMap<HashData, HashDataGenericDto>()
            .ForMember(target => target.Algorithm, member => member.MapFrom(source => source.Algorithm))
            .ForMember(target => target.Hash, member => member.MapFrom(source => source.Hash));

        CreateMap<HashDataGenericDto, HashData>()
            .ForMember(target => target.Algorithm, member => member.MapFrom(source => source.Algorithm))
            .ForMember(target => target.Hash, member => member.MapFrom(source => source.Hash));

        // Vault maps add owner and name on top of the inherited identity fields.
        CreateMap<Vault, VaultGenericDto>()
            .IncludeBase<Identifiable, IdentifiableGenericDto>()
            .ForMember(target => target.Owner, member => member.MapFrom(source => source.Owner))
            .ForMember(target => target.Name, member => member.MapFrom(source => source.Name));

        CreateMap<VaultGenericDto, Vault>()
            .IncludeBase<IdentifiableGenericDto, Identifiable>()
            .ForMember(target => target.Owner, member => member.MapFrom(source => source.Owner))
            .ForMember(target => target.Name, member => member.MapFrom(source => source.Name));

        // Measurement meta copies each descriptive field one to one, with the identity fields
        // supplied by the included base map.
        CreateMap<MeasurementMeta, MeasurementMetaGenericDto>()
            .IncludeBase<Identifiable, IdentifiableGenericDto>()
            .ForMember(target => target.MeasurementIdentifier, member => member.MapFrom(source => source.MeasurementIdentifier))
            .ForMember(target => target.MeasurementType, member => member.MapFrom(source => source.MeasurementType))
            .ForMember(target => target.Timestamp, member => member.MapFrom(source => source.Timestamp))
            .ForMember(target => target.SourceTimestamp, member => member.MapFrom(source => source.SourceTimestamp))
            .ForMember(target => target.Index, member => member.MapFrom(source => source.Index))
            .ForMember(target => target.Name, member => member.MapFrom(source => source.Name))
            .ForMember(target => target.Project, member => member.MapFrom(source => source.Project))
            .ForMember(target => target.Batch, member => member.MapFrom(source => source.Batch))
            .ForMember(target => target.Customer, member => member.MapFrom(source => source.Customer))
            .ForMember(target => target.Comments, member => member.MapFrom(source => source.Comments))
            .ForMember(target => target.Tags, member => member.MapFrom(source => source.Tags))
            .ForMember(target => target.SearchableText, member => member.MapFrom(source => source.SearchableText));

        CreateMap<MeasurementMetaGenericDto, MeasurementMeta>()
            .IncludeBase<IdentifiableGenericDto, Identifiable>()
            .ForMember(target => target.MeasurementIdentifier, member => member.MapFrom(source => source.MeasurementIdentifier))
            .ForMember(target => target.MeasurementType, member => member.MapFrom(source => source.MeasurementType))
            .ForMember(target => target.Timestamp, member => member.MapFrom(source => source.Timestamp))
            .ForMember(target => target.SourceTimestamp, member => member.MapFrom(source => source.SourceTimestamp))
            .ForMember(target => target.Index, member => member.MapFrom(source => source.Index))
            .ForMember(target => target.Name, member => member.MapFrom(source => source.Name))
            .ForMember(target => target.Project, member => member.MapFrom(source => source.Project))
            .ForMember(target => target.Batch, member => member.MapFrom(source => source.Batch))
            .ForMember(target => target.Customer, member => member.MapFrom(source => source.Customer))
            .ForMember(target => target.Comments, member => member.MapFrom(source => source.Comments))
            .ForMember(target => target.Tags, member => member.MapFrom(source => source.Tags))
            .ForMember(target => target.SearchableText, member => member.MapFrom(source => source.SearchableText));

        // Environment is excluded from automatic mapping and filled in AfterMap instead, so a null
        // environment leaves the target's Environment as constructed.
        CreateMap<Metadata<MeasurementComponent>, MetadataGenericDto<MeasurementComponentGenericDto>>()
            .ForMember(target => target.Unit, member => member.MapFrom(source => source.Unit))
            .ForMember(target => target.Accuracy, member => member.MapFrom(source => source.Accuracy))
            .ForMember(target => target.Environment, member => member.Ignore())
            .AfterMap((source, target) =>
            {
                // The pattern test fails on null, so the nested call runs only for an actual
                // MeasurementComponent; it goes through the static Mapper, which applies the full
                // component map including its own AfterMap.
                if (source.Environment is MeasurementComponent measurementComponent)
                    target.Environment = Mapper.Map<MeasurementComponentGenericDto>(measurementComponent);
            });

        // Reverse of the metadata map, with the same manual handling of Environment.
        CreateMap<MetadataGenericDto<MeasurementComponentGenericDto>, Metadata<MeasurementComponent>>()
            .ForMember(target => target.Unit, member => member.MapFrom(source => source.Unit))
            .ForMember(target => target.Accuracy, member => member.MapFrom(source => source.Accuracy))
            .ForMember(target => target.Environment, member => member.Ignore())
            .AfterMap((source, target) =>
            {
                if (source.Environment is MeasurementComponentGenericDto measurementComponent)
                    target.Environment = Mapper.Map<MeasurementComponent>(measurementComponent);
            });

        // Pairs a meta record with a component; each member is mapped through whichever map this
        // configuration holds for its type.
        CreateMap<MeasurementComponentMetaTuple, MeasurementComponentMetaTupleGenericDto>()
            .ForMember(target => target.Meta, member => member.MapFrom(source => source.Meta))
            .ForMember(target => target.Component, member => member.MapFrom(source => source.Component));

        CreateMap<MeasurementComponentMetaTupleGenericDto, MeasurementComponentMetaTuple>()
            .ForMember(target => target.Meta, member => member.MapFrom(source => source.Meta))
            .ForMember(target => target.Component, member => member.MapFrom(source => source.Component));

        // Device and location data, including the coordinates, copied one to one.
        CreateMap<MeasurementSource, MeasurementSourceGenericDto>()
            .ForMember(target => target.DeviceIdentifier, member => member.MapFrom(source => source.DeviceIdentifier))
            .ForMember(target => target.LocationName, member => member.MapFrom(source => source.LocationName))
            .ForMember(target => target.Latitude, member => member.MapFrom(source => source.Latitude))
            .ForMember(target => target.Longitude, member => member.MapFrom(source => source.Longitude));

        CreateMap<MeasurementSourceGenericDto, MeasurementSource>()
            .ForMember(target => target.DeviceIdentifier, member => member.MapFrom(source => source.DeviceIdentifier))
            .ForMember(target => target.LocationName, member => member.MapFrom(source => source.LocationName))
            .ForMember(target => target.Latitude, member => member.MapFrom(source => source.Latitude))
            .ForMember(target => target.Longitude, member => member.MapFrom(source => source.Longitude));

        // Components is mapped member-wise, each element through the map for its type.
        // PreserveReferences tracks instances already mapped within one Map call, so a component
        // reached twice becomes one DTO instance. Metadata is ignored here and, together with
        // Source and Data, is set in AfterMap by runtime type.
        CreateMap<MeasurementComponent, MeasurementComponentGenericDto>()
            .IncludeBase<Identifiable, IdentifiableGenericDto>()
            .ForMember(target => target.Name, member => member.MapFrom(source => source.Name))
            .ForMember(target => target.Timestamp, member => member.MapFrom(source => source.Timestamp))
            .ForMember(target => target.SourceTimestamp, member => member.MapFrom(source => source.SourceTimestamp))
            .ForMember(target => target.Type, member => member.MapFrom(source => source.Type))
            .ForMember(target => target.Components, member => member.MapFrom(source => source.Components))
            .PreserveReferences()
            .ForMember(target => target.Components, opt => opt.NullSubstitute(null))
            .ForMember(target => target.SourceSignature, member => member.MapFrom(source => source.SourceSignature))
            .ForMember(target => target.Signature, member => member.MapFrom(source => source.Signature))
            .ForMember(target => target.Metadata, member => member.Ignore())
            .AfterMap((source, target) =>
            {
                // Each type test here is false for null, so a null metadata, source or data leaves
                // the target member untouched by this hook.
                if (source.Metadata is Metadata<MeasurementComponent> metadata)
                    target.Metadata = Mapper.Map<MetadataGenericDto<MeasurementComponentGenericDto>>(metadata);

                if (source.Source is MeasurementSource measurementSource)
                    target.Source = Mapper.Map<MeasurementSourceGenericDto>(measurementSource);

                // Data is dispatched on its runtime type; each matching test assigns target.Data
                // again, so when more than one test matches, the last assignment is the one kept.
                if (source.Data is SingleMeasurementData singleMeasurement)
                    target.Data = Mapper.Map<SingleMeasurementDataGenericDto>(singleMeasurement);

                if (source.Data is FileReferenceData fileReference)
                    target.Data = Mapper.Map<FileReferenceDataGenericDto>(fileReference);

                if (source.Data is MeasurementData measurementData)
                    target.Data = Mapper.Map<MeasurementDataGenericDto>(measurementData);

            });

        // Reverse of the component map: the same member list and reference tracking, with AfterMap
        // converting DTO metadata, source and data back to domain types.
        CreateMap<MeasurementComponentGenericDto, MeasurementComponent>()
            .IncludeBase<IdentifiableGenericDto, Identifiable>()
            .ForMember(target => target.Name, member => member.MapFrom(source => source.Name))
            .ForMember(target => target.Timestamp, member => member.MapFrom(source => source.Timestamp))
            .ForMember(target => target.SourceTimestamp, member => member.MapFrom(source => source.SourceTimestamp))
            .ForMember(target => target.Type, member => member.MapFrom(source => source.Type))
            .ForMember(target => target.Components, member => member.MapFrom(source => source.Components))
            .PreserveReferences()
            .ForMember(target => target.Components, opt => opt.NullSubstitute(null))
            .ForMember(target => target.SourceSignature, member => member.MapFrom(source => source.SourceSignature))
            .ForMember(target => target.Signature, member => member.MapFrom(source => source.Signature))
            .ForMember(target => target.Metadata, member => member.Ignore())
            .AfterMap((source, target) =>
            {
                if (source.Metadata is MetadataGenericDto<MeasurementComponentGenericDto> metadata)
                    target.Metadata = Mapper.Map<Metadata<MeasurementComponent>>(metadata);

                if (source.Source is MeasurementSourceGenericDto measurementSource)
                    target.Source = Mapper.Map<MeasurementSource>(measurementSource);

                if (source.Data is SingleMeasurementDataGenericDto singleMeasurement)
                    target.Data = Mapper.Map<SingleMeasurementData>(singleMeasurement);

                if (source.Data is FileReferenceDataGenericDto fileReference)
                    target.Data = Mapper.Map<FileReferenceData>(fileReference);

                if (source.Data is MeasurementDataGenericDto measurementData)
                    target.Data = Mapper.Map<MeasurementData>(measurementData);
            });

        // ValueType records the full CLR type name of the boxed value, so a double gives
        // "System.Double", and a null Value gives a null ValueType. SerializedValue is produced
        // afterwards in AfterMap.
        CreateMap<MeasurementData, MeasurementDataGenericDto>()
            .ForMember(target => target.ValueType, member => member.MapFrom(source => source.Value != null ? source.Value.GetType().FullName : null))
            .AfterMap((source, target) =>
            {
                // Uses the settings built at the top of the constructor, so the rules for nulls,
                // defaults and enums apply to every stored value.
                target.SerializedValue = TypeSerializationHelper.SerializeValue(source.Value, serializerSettings);
            });

        // Only Value is set explicitly; the other members rely on AutoMapper's matching by name.
        CreateMap<MeasurementDataGenericDto, MeasurementData>()
            .AfterMap((source, target) =>
            {
                // Rebuilds the value from the JSON string and the stored type name, so both
                // strings written by the forward map must arrive here together.
                target.Value = TypeSerializationHelper.DeserializeValue(source.SerializedValue, source.ValueType);
            });

        // File author and creation time, mapped through the Metadata member of the file reference
        // maps.
        CreateMap<FileMetadata, FileMetadataGenericDto>()
            .ForMember(target => target.Author, member => member.MapFrom(source => source.Author))
            .ForMember(target => target.Created, member => member.MapFrom(source => source.Created));

        CreateMap<FileMetadataGenericDto, FileMetadata>()
            .ForMember(target => target.Author, member => member.MapFrom(source => source.Author))
            .ForMember(target => target.Created, member => member.MapFrom(source => source.Created));

        // Including the MeasurementData base means ValueType and SerializedValue are produced for
        // file references too, alongside the file fields.
        CreateMap<FileReferenceData, FileReferenceDataGenericDto>()
            .IncludeBase<MeasurementData, MeasurementDataGenericDto>()
            .ForMember(target => target.FileIdentifier, member => member.MapFrom(source => source.FileIdentifier))
            .ForMember(target => target.Filename, member => member.MapFrom(source => source.Filename))
            .ForMember(target => target.MimeType, member => member.MapFrom(source => source.MimeType))
            .ForMember(target => target.HashData, member => member.MapFrom(source => source.HashData))
            .ForMember(target => target.Metadata, member => member.MapFrom(source => source.Metadata));

        CreateMap<FileReferenceDataGenericDto, FileReferenceData>()
            .IncludeBase<MeasurementDataGenericDto, MeasurementData>()
            .ForMember(target => target.FileIdentifier, member => member.MapFrom(source => source.FileIdentifier))
            .ForMember(target => target.Filename, member => member.MapFrom(source => source.Filename))
            .ForMember(target => target.MimeType, member => member.MapFrom(source => source.MimeType))
            .ForMember(target => target.HashData, member => member.MapFrom(source => source.HashData))
            .ForMember(target => target.Metadata, member => member.MapFrom(source => source.Metadata));

        // FileBinaryData includes FileReferenceData, which in turn includes MeasurementData, so
        // members from all three layers are mapped for binary files.
        CreateMap<FileBinaryData, FileBinaryDataGenericDto>()
            .IncludeBase<FileReferenceData, FileReferenceDataGenericDto>()
            .ForMember(target => target.BinaryData, member => member.MapFrom(source => source.BinaryData));

        CreateMap<FileBinaryDataGenericDto, FileBinaryData>()
            .IncludeBase<FileReferenceDataGenericDto, FileReferenceData>()
            .ForMember(target => target.BinaryData, member => member.MapFrom(source => source.BinaryData));

        // A single measurement adds no members of its own; the map gives the runtime-type dispatch
        // in the component AfterMap a concrete target, while the included base supplies the value
        // serialization.
        CreateMap<SingleMeasurementData, SingleMeasurementDataGenericDto>()
            .IncludeBase<MeasurementData, MeasurementDataGenericDto>();

        CreateMap<SingleMeasurementDataGenericDto, SingleMeasurementData>()
            .IncludeBase<MeasurementDataGenericDto, MeasurementData>();
    }
}
