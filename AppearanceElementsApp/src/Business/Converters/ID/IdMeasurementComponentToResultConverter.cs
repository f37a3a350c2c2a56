/*
 * Adapts the SDK's ID measurement converter, which works on IdCompositeResultDto, so this app can
 * use IdCompositeResult instead. Each call converts between the DTO and the UI model through
 * IdDtoToUiMapper, then hands the rest to the SDK converter held in _dtoConverter. Reading a
 * stored measurement goes SDK converter, then DTO, then mapper, then UI model. Writing goes the
 * other way: UI model, then mapper, then DTO, then SDK converter.
 */
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.UI.Converters;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Id.Models;
using DtoConverter = Jalsavo.Sdk.Devices.Id.Business.Converters.IdMeasurementComponentToResultConverter;

namespace AppearanceElementsApp.Business.Converters.ID;

public sealed class IdMeasurementComponentToResultConverter : IMeasurementResultConverter<IdCompositeResult>
{
    private readonly DtoConverter _dtoConverter = new();

    public IdCompositeResult? ConvertToResult(MeasurementMeta meta, MeasurementComponent component,
        bool includeFiles = true)
    {
        IdCompositeResultDto? dto = _dtoConverter.ConvertToResult(meta, component, includeFiles);
        // If the SDK converter returns null, this method returns null without calling the mapper.
        return dto != null ? IdDtoToUiMapper.MapToUiModel(dto) : null;
    }

    public void ConvertToResult(MeasurementMeta meta, MeasurementComponent component, IdCompositeResult resultIn)
    {
        // The SDK fills a fresh DTO, and the mapper then copies it into the caller's resultIn
        // instead of creating a new object.
        var dto = new IdCompositeResultDto();
        _dtoConverter.ConvertToResult(meta, component, dto);
        IdDtoToUiMapper.MapToUiModel(dto, resultIn);
    }

    public MeasurementMeta ConvertToMeasurementMeta(IdCompositeResult result)
    {
        return _dtoConverter.ConvertToMeasurementMeta(IdDtoToUiMapper.MapToDto(result));
    }

    public MeasurementComponent ConvertToMeasurementComponent(IdCompositeResult result)
    {
        return _dtoConverter.ConvertToMeasurementComponent(IdDtoToUiMapper.MapToDto(result));
    }

    public bool PopulateResultFromMeasurementComponents(MeasurementComponent measurementComponent,
        IdCompositeResult result, bool includingMeta = false, bool includeFiles = true)
    {
        var dto = new IdCompositeResultDto();
        bool success = _dtoConverter.PopulateResultFromMeasurementComponents(measurementComponent, dto, includingMeta,
            includeFiles);
        // On failure the mapper is skipped and the caller's result is left unchanged, even if the
        // DTO was partly filled.
        if (success)
        {
            IdDtoToUiMapper.MapToUiModel(dto, result);
        }

        return success;
    }
}
