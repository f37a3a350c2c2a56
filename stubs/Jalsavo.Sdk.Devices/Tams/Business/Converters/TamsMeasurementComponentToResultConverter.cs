// Stand-in for Jalsavo.Sdk.Devices.Tams.Business.Converters.TamsMeasurementComponentToResultConverter of the maker's
// device SDK: converts between a stored TAMS measurement and TamsCompositeResultDto.
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Tams.Models;

namespace Jalsavo.Sdk.Devices.Tams.Business.Converters;

/// <summary>Converts between a stored TAMS measurement and a <see cref="TamsCompositeResultDto"/>.</summary>
public sealed class TamsMeasurementComponentToResultConverter : MeasurementComponentResultConverter<TamsCompositeResultDto>
{
    /// <summary>Makes a converter; unrecognised image bytes are labelled as BMP, the format the TAMS device sends.</summary>
    public TamsMeasurementComponentToResultConverter() : base("image/bmp")
    {
    }
}
