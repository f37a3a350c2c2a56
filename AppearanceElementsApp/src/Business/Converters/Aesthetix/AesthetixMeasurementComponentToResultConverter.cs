/*
 * Adapts the device SDK's DTO-based converter to the app's UI result model. When reading, the SDK
 * builds an AesthetixCompositeResultDto from stored meta and components, and
 * AesthetixDtoToUiMapper copies it into an AesthetixCompositeResult. When writing, the UI model is
 * mapped back to a DTO, and the SDK produces the meta or component; produced components then pass
 * through NormalizeScratchSensitivity, which recurses through the component tree. One SDK
 * converter instance, set up for bitmap image output, serves every call.
 */
using System;
using System.Collections.Generic;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.UI.Converters;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Converters;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Converters;


namespace AppearanceElementsApp.Business.Converters.Aesthetix
{
    public sealed class AesthetixMeasurementComponentToResultConverter : IMeasurementResultConverter<AesthetixCompositeResult>
    {
        /// <summary>
        /// Fully qualified because the SDK class has the same name as this one.
        /// </summary>
        private readonly Jalsavo.Sdk.Devices.Aesthetix.Business.Converters.AesthetixMeasurementComponentToResultConverter _dtoConverter = new(AesthetixImageOutputFormat.Bitmap);

        public AesthetixCompositeResult? ConvertToResult(
            MeasurementMeta meta,
            MeasurementComponent component,
            bool includeFiles = true)
        {
            var dtoResult = _dtoConverter.ConvertToResult(meta, component, includeFiles);

            // A null DTO from the SDK yields null instead of an empty UI model.
            if (dtoResult == null)
                return null;

            return AesthetixDtoToUiMapper.MapToUiModel(dtoResult);
        }

        public void ConvertToResult(
            MeasurementMeta meta,
            MeasurementComponent component,
            AesthetixCompositeResult resultIn)
        {
            // Fills a fresh DTO and then maps it into the caller's resultIn, so the caller's
            // instance is updated in place.
            var dtoResult = new AesthetixCompositeResultDto();
            _dtoConverter.ConvertToResult(meta, component, dtoResult);

            AesthetixDtoToUiMapper.MapToUiModel(dtoResult, resultIn);
        }

        public MeasurementMeta ConvertToMeasurementMeta(AesthetixCompositeResult result)
        {
            var dto = AesthetixDtoToUiMapper.MapToDto(result);
            return _dtoConverter.ConvertToMeasurementMeta(dto);
        }

        public MeasurementComponent ConvertToMeasurementComponent(AesthetixCompositeResult result)
        {
            var dto = AesthetixDtoToUiMapper.MapToDto(result);
            var component = _dtoConverter.ConvertToMeasurementComponent(dto);

            if (component != null) {
                NormalizeScratchSensitivity(component);
            }

            return component;
        }


        /// <summary>
        /// For each component whose SourceIdentifier matches the literal, an
        /// AesthetixScratchSensitivity value is swapped for the ScratchSensitivityLevels member of
        /// the same name. Enum.Parse throws if that name is absent from the target enum. Children
        /// are processed recursively, and a null child list is treated as empty.
        /// </summary>
        public static void NormalizeScratchSensitivity(MeasurementComponent component)
        {
            if (component.SourceIdentifier == "Enu0001")
            {
                if (component.Data?.Value is AesthetixScratchSensitivity value)
                {
                    component.Data.Value = Enum.Parse<ScratchSensitivityLevels>(value.ToString());
                }
            }

            foreach (var child in component.Components ?? new List<MeasurementComponent>())
            {
                NormalizeScratchSensitivity(child);
            }
        }


        public bool PopulateResultFromMeasurementComponents(
            MeasurementComponent measurementComponent,
            AesthetixCompositeResult result,
            bool includingMeta = false,
            bool includeFiles = true)
        {
            var dtoResult = new AesthetixCompositeResultDto();
            var success = _dtoConverter.PopulateResultFromMeasurementComponents(
                measurementComponent,
                dtoResult,
                includingMeta,
                includeFiles);

            // On failure the caller's result is left untouched, and only the false return reports
            // it.
            if (success)
            {
                AesthetixDtoToUiMapper.MapToUiModel(dtoResult, result);
            }

            return success;
        }
    }
}
