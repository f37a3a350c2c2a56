// Stand-in for Jalsavo.Sdk.Devices.Aesthetix.Business.Converters.AesthetixMeasurementComponentToResultConverter of the
// maker's device SDK: converts between a stored Aesthetix measurement and AesthetixCompositeResultDto.
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Converters;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters;

/// <summary>The form in which the converter hands out the result's images.</summary>
public enum AesthetixImageOutputFormat
{
    /// <summary>Encoded bitmap files (PNG, BMP, JPEG) as the kernel or the store delivered them.</summary>
    Bitmap
}

/// <summary>Converts between a stored Aesthetix measurement and an <see cref="AesthetixCompositeResultDto"/>.</summary>
public sealed class AesthetixMeasurementComponentToResultConverter : MeasurementComponentResultConverter<AesthetixCompositeResultDto>
{
    #region Constructors

    /// <summary>Makes a converter handing out images in <paramref name="imageOutputFormat"/>.</summary>
    public AesthetixMeasurementComponentToResultConverter(AesthetixImageOutputFormat imageOutputFormat)
        : base(imageOutputFormat switch
        {
            AesthetixImageOutputFormat.Bitmap => "image/bmp",
            _ => throw new ArgumentOutOfRangeException(nameof(imageOutputFormat), imageOutputFormat, null)
        })
    {
    }

    #endregion
}
