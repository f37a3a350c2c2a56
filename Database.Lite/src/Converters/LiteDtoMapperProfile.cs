/*
 * Registers two-way AutoMapper type maps between the generic DTOs of the shared entity library and
 * the Lite DTOs of this database layer, so records can be converted when they go into or come out
 * of storage. Each pair is defined once per direction. Every derived map takes the identifier,
 * version and source-identifier rules from the identifiable base map through IncludeBase. The
 * measurement component maps also carry nested data, metadata, source and child components, with
 * reference tracking so shared or repeated objects map to one destination instance. The maps take
 * effect once this profile is added to a MapperConfiguration.
 */
using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace Database.Lite.Converters
{
    /// <summary>
    /// AutoMapper discovers profiles that derive from Profile; all configuration happens in the
    /// constructor, so nothing here runs on each mapping call.
    /// </summary>
    public class LiteDtoMapperProfile : Profile
    {
        /// <summary>
        /// Every ForMember here names the same member on both sides, which AutoMapper would match
        /// by name anyway. Because the lambdas are expressions, renaming a member on either side
        /// stops compilation rather than silently dropping that member. Members not listed are
        /// still mapped by convention.
        /// </summary>
        public LiteDtoMapperProfile()
        {
            // Base map shared by the derived generic-to-Lite maps below; a change here reaches the
            // vault, measurement metadata and component maps in this direction because they
            // include it.
            CreateMap<IdentifiableGenericDto, Entities.IdentifiableLiteDto>()
                .ForMember(target => target.Identifier,
                    member => member.MapFrom(source => source.Identifier))
                .ForMember(target => target.Version,
                    member => member.MapFrom(source => source.Version))
                .ForMember(target => target.SourceIdentifier,
                    member => member.MapFrom(source => source.SourceIdentifier))
                ;
            // Reverse base map, included by the Lite-to-generic derived maps. Both base maps must
            // stay in step to keep round trips lossless.
            CreateMap<Entities.IdentifiableLiteDto, IdentifiableGenericDto>()
                .ForMember(target => target.Identifier,
                    member => member.MapFrom(source => source.Identifier))
                .ForMember(target => target.Version,
                    member => member.MapFrom(source => source.Version))
                .ForMember(target => target.SourceIdentifier,
                    member => member.MapFrom(source => source.SourceIdentifier))
                ;

            // IncludeBase requires VaultGenericDto and VaultLiteDto to derive from the types named
            // in the base map. The three identity fields then come from that map, and only owner
            // and name are added here.
            CreateMap<VaultGenericDto, Entities.VaultLiteDto>()
                .IncludeBase<IdentifiableGenericDto, Entities.IdentifiableLiteDto>()
                .ForMember(target => target.Owner,
                    member => member.MapFrom(source => source.Owner))
                .ForMember(target => target.Name,
                    member => member.MapFrom(source => source.Name))
                ;
            // Mirror of the vault map above. For example, a vault mapped to the Lite form and back
            // keeps the same identifier, version, owner and name.
            CreateMap<Entities.VaultLiteDto, VaultGenericDto>()
                .IncludeBase<Entities.IdentifiableLiteDto, IdentifiableGenericDto>()
                .ForMember(target => target.Owner,
                    member => member.MapFrom(source => source.Owner))
                .ForMember(target => target.Name,
                    member => member.MapFrom(source => source.Name))
                ;

            // Copies both timestamps, the descriptive fields, tags and searchable text. Any type
            // conversion for these members uses AutoMapper's built-in conversions or other maps in
            // the configuration.
            CreateMap<MeasurementMetaGenericDto, Entities.MeasurementMetaLiteDto>()
                .IncludeBase<IdentifiableGenericDto, Entities.IdentifiableLiteDto>()
                .ForMember(target => target.MeasurementIdentifier,
                    member => member.MapFrom(source => source.MeasurementIdentifier))
                .ForMember(target => target.MeasurementType,
                    member => member.MapFrom(source => source.MeasurementType))
                .ForMember(target => target.Timestamp,
                    member => member.MapFrom(source => source.Timestamp))
                .ForMember(target => target.SourceTimestamp,
                    member => member.MapFrom(source => source.SourceTimestamp))
                .ForMember(target => target.Name,
                    member => member.MapFrom(source => source.Name))
                .ForMember(target => target.Project,
                    member => member.MapFrom(source => source.Project))
                .ForMember(target => target.Batch,
                    member => member.MapFrom(source => source.Batch))
                .ForMember(target => target.Customer,
                    member => member.MapFrom(source => source.Customer))
                .ForMember(target => target.Comments,
                    member => member.MapFrom(source => source.Comments))
                .ForMember(target => target.Tags,
                    member => member.MapFrom(source => source.Tags))
                .ForMember(target => target.SearchableText,
                    member => member.MapFrom(source => source.SearchableText))
                ;
            // Reverse of the metadata map; adding a member to either DTO means adding it in both
            // directions here.
            CreateMap<Entities.MeasurementMetaLiteDto, MeasurementMetaGenericDto>()
                .IncludeBase<Entities.IdentifiableLiteDto, IdentifiableGenericDto>()
                .ForMember(target => target.MeasurementIdentifier,
                    member => member.MapFrom(source => source.MeasurementIdentifier))
                .ForMember(target => target.MeasurementType,
                    member => member.MapFrom(source => source.MeasurementType))
                .ForMember(target => target.Timestamp,
                    member => member.MapFrom(source => source.Timestamp))
                .ForMember(target => target.SourceTimestamp,
                    member => member.MapFrom(source => source.SourceTimestamp))
                .ForMember(target => target.Name,
                    member => member.MapFrom(source => source.Name))
                .ForMember(target => target.Project,
                    member => member.MapFrom(source => source.Project))
                .ForMember(target => target.Batch,
                    member => member.MapFrom(source => source.Batch))
                .ForMember(target => target.Customer,
                    member => member.MapFrom(source => source.Customer))
                .ForMember(target => target.Comments,
                    member => member.MapFrom(source => source.Comments))
                .ForMember(target => target.Tags,
                    member => member.MapFrom(source => source.Tags))
                .ForMember(target => target.SearchableText,
                    member => member.MapFrom(source => source.SearchableText))
                ;

            // PreserveReferences applies to the whole type map, so repeating it after each nested
            // member sets the same flag again. With it on, AutoMapper keeps a per-call cache of
            // mapped sources. If a component appears twice in the tree, or a child refers back to
            // an ancestor, the same destination object is reused instead of being mapped again or
            // recursing without end. Data, Metadata, Source and Components need maps for their own
            // types in the configuration. The second ForMember on Components adds to that member's
            // existing configuration rather than replacing the MapFrom.
            CreateMap<Jalsavo.DataVault.Entities.Business.Measurements.MeasurementComponentGenericDto, Entities.MeasurementComponentLiteDto>()
                .IncludeBase<IdentifiableGenericDto, Entities.IdentifiableLiteDto>()
                .ForMember(target => target.Name,
                    member => member.MapFrom(source => source.Name))
                .ForMember(target => target.Timestamp,
                    member => member.MapFrom(source => source.Timestamp))
                .ForMember(target => target.SourceTimestamp,
                    member => member.MapFrom(source => source.SourceTimestamp))
                .ForMember(target => target.Type,
                    member => member.MapFrom(source => source.Type))
                .ForMember(target => target.Data,
                    member => member.MapFrom(source => source.Data))
                .PreserveReferences()
                .ForMember(target => target.Metadata,
                    member => member.MapFrom(source => source.Metadata))
                .PreserveReferences()
                .ForMember(target => target.Source,
                    member => member.MapFrom(source => source.Source))
                .PreserveReferences()
                .ForMember(target => target.Components,
                    member => member.MapFrom(source => source.Components))
                .PreserveReferences()
                .ForMember(target => target.Components,
                    opt => opt.NullSubstitute(null))
                .ForMember(target => target.SourceSignature,
                    member => member.MapFrom(source => source.SourceSignature))
                .ForMember(target => target.Signature,
                    member => member.MapFrom(source => source.Signature))
                ;
            // Reverse component map with the same reference tracking. A Lite component tree read
            // back from storage becomes a generic tree in which nodes that were shared stay
            // shared. Signature and source signature are copied as they are.
            CreateMap<Entities.MeasurementComponentLiteDto, Jalsavo.DataVault.Entities.Business.Measurements.MeasurementComponentGenericDto>()
                .IncludeBase<Entities.IdentifiableLiteDto, IdentifiableGenericDto>()
                .ForMember(target => target.Name,
                    member => member.MapFrom(source => source.Name))
                .ForMember(target => target.Timestamp,
                    member => member.MapFrom(source => source.Timestamp))
                .ForMember(target => target.SourceTimestamp,
                    member => member.MapFrom(source => source.SourceTimestamp))
                .ForMember(target => target.Type,
                    member => member.MapFrom(source => source.Type))
                .ForMember(target => target.Data,
                    member => member.MapFrom(source => source.Data))
                .PreserveReferences()
                .ForMember(target => target.Metadata,
                    member => member.MapFrom(source => source.Metadata))
                .PreserveReferences()
                .ForMember(target => target.Source,
                    member => member.MapFrom(source => source.Source))
                .PreserveReferences()
                .ForMember(target => target.Components,
                    member => member.MapFrom(source => source.Components))
                .PreserveReferences()
                .ForMember(target => target.Components,
                    opt => opt.NullSubstitute(null))
                .ForMember(target => target.SourceSignature,
                    member => member.MapFrom(source => source.SourceSignature))
                .ForMember(target => target.Signature,
                    member => member.MapFrom(source => source.Signature))
                ;
        }
    }
}
