using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Models.Aesthetix;
using PdfExport;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>
/// Turns an Aesthetix measurement's 3D surface into the image block the measurement PDF
/// embeds in its surface image slot.
///
/// Measurements without 3D height data have no image.
/// </summary>
public static class Texture3DReportImage
{
	/// <summary>The image's header in the report.</summary>
	public const string Title = "3D View";

	/// <summary>
	/// The measurement's 3D view rendered as an image, or null when there is nothing to
	/// render it from or rendering fails.
	/// </summary>
	public static PdfGeneratedImage Create(AesthetixCompositeResult result, Plot3DViewState viewState)
	{
		_3DPlotData plotData = result.Texture3DPlotData;
		// An empty height array gives nothing to draw, so no render is started and the report has
		// no 3D image.
		if (plotData is null || plotData.HeightData is not { Length: > 0 })
			return null;

		// The overlay is cut to the plot's columns-by-rows proportions. A null overlay is passed
		// on, and the plot is rendered without it.
		byte[] jpeg = Plot3DSnapshotService.Instance.RenderJpeg(plotData, GetOverlayImage(result, plotData.Columns, plotData.Rows), viewState);

		// A null from the renderer means rendering failed. The report then leaves this image out
		// instead of failing.
		return jpeg is null ? null : new PdfGeneratedImage(Title, jpeg);
	}

	/// <summary>
	/// The measurement's surface image cropped around its centre to the plot's proportions,
	/// and frozen for the cross-thread render.
	/// </summary>
	private static BitmapSource GetOverlayImage(AesthetixCompositeResult result, int plotColumns, int plotRows)
	{
		if (result.SurfaceImage is not BitmapSource surface)
			return null;

		BitmapSource overlay = SharedImageManipulation.Crop_Image_To_Centre(surface, plotColumns, plotRows);

		// An unfrozen bitmap can only be read on the thread that owns it. If it cannot be frozen,
		// the plot goes without an overlay.
		if (!overlay.IsFrozen)
		{
			if (!overlay.CanFreeze)
				return null;
			overlay.Freeze();
		}

		return overlay;
	}
}
