using AutoMapper;
using Jalsavo.Vault.Database.Contracts;

namespace Jalsavo.Vault.Database.Converters;

public class DatabaseDtoMapperProfile : Profile
{
    public DatabaseDtoMapperProfile()
    {
        // Both directions list the same three members explicitly; when either record gains a
        // member, update both maps.
        CreateMap<PersistedFileInfo, PersistedFileInfoGenericDto>()
            .ForMember(dto => dto.Identifier,
                member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.MimeType,
                member => member.MapFrom(entity => entity.MimeType))
            .ForMember(dto => dto.Hash,
                member => member.MapFrom(entity => entity.Hash));

        // In this reverse map the lambda named dto is the PersistedFileInfo target and entity is
        // the DTO source.
        CreateMap<PersistedFileInfoGenericDto, PersistedFileInfo>()
            .ForMember(dto => dto.Identifier,
                member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.MimeType,
                member => member.MapFrom(entity => entity.MimeType))
            .ForMember(dto => dto.Hash,
                member => member.MapFrom(entity => entity.Hash));
    }
}
