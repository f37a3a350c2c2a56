// Stand-in for Jalsavo.Sdk.Devices.Id.Business.Converters.IdMeasurementComponentToResultConverter of the maker's device
// SDK: converts between a stored ID measurement and IdCompositeResultDto.
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Id.Models;

namespace Jalsavo.Sdk.Devices.Id.Business.Converters;

/// <summary>Converts between a stored ID measurement and an <see cref="IdCompositeResultDto"/>.</summary>
public sealed class IdMeasurementComponentToResultConverter : MeasurementComponentResultConverter<IdCompositeResultDto>
{
    /// <summary>Makes a converter; unrecognised image bytes are labelled as BMP, the format the ID device sends.</summary>
    public IdMeasurementComponentToResultConverter() : base("image/bmp")
    {
    }
}
