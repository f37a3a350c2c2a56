using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Converters;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Tams.Models;

namespace AppearanceElementsApp.Business.Converters.Tams
{
    /// <summary>
    /// Converts between SDK TamsCompositeResultDto and local TamsCompositeResult.
    /// Uses the SDK's proper converter internally and maps between model types.
    /// </summary>
    public sealed class TamsMeasurementComponentToResultConverter : 
        IMeasurementResultConverter<TamsCompositeResult>
    {
        /// <summary>
        /// Fully qualified because the SDK converter has the same name as this class.
        /// </summary>
        private readonly Jalsavo.Sdk.Devices.Tams.Business.Converters.TamsMeasurementComponentToResultConverter _dtoConverter = new();

        /// <summary>
        /// Converts from native MeasurementMeta/MeasurementComponent to TamsCompositeResult
        /// Uses SDK converter + DTO mapper for complete conversion
        /// </summary>
        public TamsCompositeResult? ConvertToResult(MeasurementMeta meta, MeasurementComponent component, bool includeFiles = true)
        {
            var dto = _dtoConverter.ConvertToResult(meta, component, includeFiles);
            // A null from the SDK converter is passed on as null instead of mapping an empty
            // model.
            return dto != null ? TamsDtoToUiMapper.MapToUiModel(dto) : null;
        }

        /// <summary>
        /// Populates an existing TamsCompositeResult from MeasurementMeta/MeasurementComponent
        /// </summary>
        public void ConvertToResult(MeasurementMeta meta, MeasurementComponent component, TamsCompositeResult resultIn)
        {
            // The SDK converter fills a fresh DTO, which is then copied into resultIn. resultIn
            // itself is never handed to the SDK.
            var dto = new TamsCompositeResultDto();
            _dtoConverter.ConvertToResult(meta, component, dto);
            TamsDtoToUiMapper.MapToUiModel(dto, resultIn);
        }

        /// <summary>
        /// Converts from TamsCompositeResult to MeasurementMeta (persistence format)
        /// </summary>
        public MeasurementMeta ConvertToMeasurementMeta(TamsCompositeResult result)
        {
            // Each persistence conversion maps the whole result to a new DTO, so calling both maps
            // it twice.
            var dto = TamsDtoToUiMapper.MapToDto(result);
            return _dtoConverter.ConvertToMeasurementMeta(dto);
        }

        /// <summary>
        /// Converts from TamsCompositeResult to MeasurementComponent (persistence format)
        /// </summary>
        public MeasurementComponent ConvertToMeasurementComponent(TamsCompositeResult result)
        {
            var dto = TamsDtoToUiMapper.MapToDto(result);
            return _dtoConverter.ConvertToMeasurementComponent(dto);
        }

        /// <summary>
        /// Populates TamsCompositeResult from existing MeasurementComponent
        /// </summary>
        public bool PopulateResultFromMeasurementComponents(
            MeasurementComponent measurementComponent,
            TamsCompositeResult result,
            bool includingMeta = false,
            bool includeFiles = true)
        {
            var dto = new TamsCompositeResultDto();
            var success = _dtoConverter.PopulateResultFromMeasurementComponents(
                measurementComponent, dto, includingMeta, includeFiles);
            
            // On failure the partly filled DTO is discarded and result is left unchanged.
            if (success)
            {
                TamsDtoToUiMapper.MapToUiModel(dto, result);
            }
            
            return success;
        }
    }
}
