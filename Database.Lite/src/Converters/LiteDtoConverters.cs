using AutoMapper;
using Database.Lite.Entities;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Database.Lite.Converters;

/// <summary>
/// Helper class to work with the Lite Objects and Database Related Objects.
/// </summary>
public static class LiteDtoConverters
{
    /// <summary>
    /// The Auto Mapper Configuration
    /// </summary>
    private static readonly MapperConfiguration _mapperConfiguration;

    /// <summary>
    /// The Auto Mapper Instance
    /// </summary>
    private static readonly IMapper _mapper;

    /// <summary>
    /// The mapper is built once, on first use of this class, and both conversions share it. If the
    /// profile configuration throws, every later call fails with a TypeInitializationException.
    /// </summary>
    static LiteDtoConverters()
    {
        _mapperConfiguration = new MapperConfiguration(config =>
        {
            config.AddProfile<LiteDtoMapperProfile>();
            // Null collections in the source stay null in the result instead of becoming empty
            // collections.
            config.AllowNullCollections = true;
        });

        _mapper = _mapperConfiguration.CreateMapper();
    }

    /// <summary>
    /// Convert a Measurement Component DTO into a Lite Object
    /// </summary>
    public static MeasurementComponentLiteDto ToLiteDto(
        this MeasurementComponentGenericDto measurementComponentDto)
    {
        return _mapper.Map<MeasurementComponentGenericDto, MeasurementComponentLiteDto>(measurementComponentDto);
    }

    /// <summary>
    /// Convert a Lite Object into a Measurement Component DTO
    /// </summary>
    /// <param name="measurementComponentLiteDto"></param>
    /// <returns></returns>
    public static MeasurementComponentGenericDto ToGenericDto(
        this MeasurementComponentLiteDto measurementComponentLiteDto)
    {
        return _mapper.Map<MeasurementComponentLiteDto, MeasurementComponentGenericDto>(
            measurementComponentLiteDto);
    }
}
