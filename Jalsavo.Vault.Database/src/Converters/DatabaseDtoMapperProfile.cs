/*
 * Registers AutoMapper conversions in both directions between the hash and persisted-file entities
 * and their generic DTOs, so either side can be turned into the other.
 */
using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.Vault.Database.Contracts;

namespace Jalsavo.Vault.Database.Converters;

public class DatabaseDtoMapperProfile : Profile
{
    public DatabaseDtoMapperProfile()
    {
        // ReverseMap also adds the DTO-to-entity map, matching members by name.
        CreateMap<HashData, HashDataGenericDto>().ReverseMap();

        // Members not listed here are still matched by name.
        CreateMap<PersistedFileInfo, PersistedFileInfoGenericDto>()
            .ForMember(dto => dto.Identifier,
                member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.MimeType,
                member => member.MapFrom(entity => entity.MimeType))
            .ForMember(dto => dto.Hash,
                member => member.MapFrom(entity => entity.Hash));

        // Despite the parameter names, the first lambda here selects the PersistedFileInfo member
        // and the second reads from the DTO.
        CreateMap<PersistedFileInfoGenericDto, PersistedFileInfo>()
            .ForMember(dto => dto.Identifier,
                member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.MimeType,
                member => member.MapFrom(entity => entity.MimeType))
            .ForMember(dto => dto.Hash,
                member => member.MapFrom(entity => entity.Hash));
    }
}
