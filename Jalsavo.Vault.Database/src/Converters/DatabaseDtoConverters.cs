/*
 * Extension methods that convert between PersistedFileInfo and its JSON DTO in either direction
 * through one AutoMapper mapper, which the static constructor builds once from
 * DatabaseDtoMapperProfile and both calls share.
 */
using AutoMapper;
using Jalsavo.Vault.Database.Contracts;

namespace Jalsavo.Vault.Database.Converters;

public static class DatabaseDtoConverters
{
    private static readonly MapperConfiguration _mapperConfiguration;
    private static readonly IMapper _mapper;

    static DatabaseDtoConverters()
    {
        _mapperConfiguration =
            new MapperConfiguration(config =>
            {
                config.AddProfile<DatabaseDtoMapperProfile>();
                // With null collections allowed, a null source collection maps to null instead of
                // an empty one.
                config.AllowNullCollections = true;
            });
        _mapper = _mapperConfiguration.CreateMapper();
    }

    public static PersistedFileInfoGenericDto ToGenericDto(this PersistedFileInfo fileInfo)
    {
        return _mapper.Map<PersistedFileInfo, PersistedFileInfoGenericDto>(fileInfo);
    }

    public static PersistedFileInfo ToGenericDto(this PersistedFileInfoGenericDto dto)
    {
        return _mapper.Map<PersistedFileInfoGenericDto, PersistedFileInfo>(dto);
    }
}
