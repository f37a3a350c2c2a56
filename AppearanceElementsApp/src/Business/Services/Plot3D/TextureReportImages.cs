using System;
using System.Collections.Generic;
using PdfExport;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Converters;
using AppearanceElementsApp.Models.Aesthetix;

namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>
/// The 3D texture images the report's request carries for one measurement's component: the
/// Cell image first, when there is one, then the 3D view of the same map.
/// </summary>
public static class TextureReportImages
{
    /// <summary>
    /// Holds zero to two images, Cell first; a null from either factory is skipped.
    /// </summary>
    public static IReadOnlyList<PdfGeneratedImage> Create(
        MeasurementComponentMetaTuple measurement,
        IMeasurementResultConverter<AesthetixCompositeResult> converter,
        Plot3DViewState viewState)
    {
        var result = converter.ConvertToResult(measurement.Meta, measurement.Component, true);
        // No converted result gives an empty list, never null.
        if (result is null) return Array.Empty<PdfGeneratedImage>();

        var images = new List<PdfGeneratedImage>();
        // A failure drawing the Cell image is only logged, so the 3D view is still added; errors
        // from the 3D view propagate.
        try
        {
            PdfGeneratedImage cell = TextureCellReportImage.Create(result);
            if (cell is not null) images.Add(cell);
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "Drawing the Cell image for the report failed; this measurement is written without it.");
        }
        PdfGeneratedImage plot = Texture3DReportImage.Create(result, viewState);
        if (plot is not null) images.Add(plot);
        return images;
    }
}
