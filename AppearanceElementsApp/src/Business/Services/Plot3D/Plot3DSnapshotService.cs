using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.UI.User_Controls;
using PdfExport;
using Jalsavo.SeltaVex.Logger;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>
/// Renders the 3D plot into images for the measurement reports, through a hidden instance
/// of <see cref="OpenGl3DPlotControl"/> kept for that purpose, and trims them to their content.
/// </summary>
public sealed class Plot3DSnapshotService
{
	/// <summary>
	/// The hidden control is created only on first use, and stays for the life of the process.
	/// </summary>
	public static Plot3DSnapshotService Instance { get; } = new();

	/// <summary>The render's height in pixels; its width follows from the viewport aspect.</summary>
	private const int ImageHeight = 900;

	/// <summary>The range the viewport aspect is clamped to.</summary>
	private const double MinAspect = 1;
	private const double MaxAspect = 2;

	private const int JpegQuality = 90;

	/// <summary>The trimmed content's longer side in the saved JPEG.</summary>
	private const int TargetContentSide = 1000;

	/// <summary>The render ceiling.</summary>
	private const int MaxRenderSide = 6000;

	/// <summary>
	/// Margin is max(4, round(0.03 × longer content side)); e.g. 800×500 content gives 24 px.
	/// </summary>
	private const double MarginShare = 0.03;
	private const int MinMargin = 4;

	/// <summary>
	/// The background the two styles of image have outside the content: white on paper, the
	/// plot control's own grey on screen.
	/// </summary>
	public const byte PrintBackground = 255;
	public const byte ScreenBackground = 51;
	/// <summary>
	/// Per channel: on white, a pixel with B, G and R all within 240 to 255 counts as background.
	/// </summary>
	private const int BackgroundTolerance = 15;

	/// <summary>The trimmed content's longer side in the image <see cref="RenderImage"/> returns, in pixels.</summary>
	public const int SavedImageSide = 3000;

	private OpenGl3DPlotControl _control;
	private bool _unavailable;

	private Plot3DSnapshotService()
	{
	}

	/// <summary>
	/// Renders the scene captured in <paramref name="viewState"/> on the UI thread and returns
	/// it as JPEG bytes — what the PDF embeds.
	/// </summary>
	public byte[] RenderJpeg(_3DPlotData plotData, System.Windows.Media.Imaging.BitmapSource surfaceImage, Plot3DViewState viewState)
	{
		// Returns null when there is no running application.
		Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
		if (dispatcher is null)
			return null;

		// Invoke blocks the calling thread until the render has finished.
		if (!dispatcher.CheckAccess())
			return dispatcher.Invoke(() => RenderJpegOnUiThread(plotData, surfaceImage, viewState));

		return RenderJpegOnUiThread(plotData, surfaceImage, viewState);
	}

	/// <summary>
	/// Renders the same view as <see cref="RenderJpeg"/>, with its content scaled to
	/// <see cref="SavedImageSide"/>, on a white or the plot's own background.
	/// </summary>
	public System.Windows.Media.Imaging.BitmapSource RenderImage(_3DPlotData plotData, System.Windows.Media.Imaging.BitmapSource surfaceImage, Plot3DViewState viewState, bool printStyle)
	{
		// Unlike RenderJpeg, this runs on the calling thread without switching to the UI thread.
		OpenGl3DPlotControl control = GetControl();
		if (control is null)
			return null;

		try
		{
			return RenderCropped(control, plotData, surfaceImage, viewState, SavedImageSide, printStyle);
		}
		catch (Exception e)
		{
			RLog.Warning(e, "Rendering the 3D view as an image failed.");
			return null;
		}
	}

	/// <summary>
	/// The render's pixel dimensions for a viewport aspect, with the aspect clamped to the
	/// supported range.
	/// </summary>
	public static (int Width, int Height) GetImageSize(double viewportAspect)
	{
		// A non-finite or non-positive aspect falls back to 4:3. E.g. 4/3 gives 1200×900, 3 clamps
		// to 1800×900, and 0.5 to 900×900.
		double aspect = double.IsFinite(viewportAspect) && viewportAspect > 0
			? viewportAspect
			: 4.0 / 3;
		aspect = Math.Clamp(aspect, MinAspect, MaxAspect);

		return ((int)Math.Round(ImageHeight * aspect), ImageHeight);
	}

	/// <summary>
	/// The bounds of everything in an image that differs from the background colour; null
	/// when there is none.
	/// </summary>
	public static System.Windows.Int32Rect? FindContentBounds(BitmapSource frame, byte background = PrintBackground)
	{
		// Other formats are converted to Bgr32, so every pixel is 4 bytes in B, G, R order; alpha
		// is ignored.
		BitmapSource source = frame.Format == System.Windows.Media.PixelFormats.Bgr32 ||
			frame.Format == System.Windows.Media.PixelFormats.Bgra32 ||
			frame.Format == System.Windows.Media.PixelFormats.Pbgra32
			? frame
			: new FormatConvertedBitmap(frame, System.Windows.Media.PixelFormats.Bgr32, null, 0);

		int width = source.PixelWidth;
		int height = source.PixelHeight;
		// Four bytes per pixel with no row padding.
		int stride = width * 4;
		var pixels = new byte[stride * height];
		source.CopyPixels(pixels, stride, 0);

		int left = width;
		int top = height;
		// Stays -1 when no pixel differs from the background, which yields null.
		int right = -1;
		int bottom = -1;

		for (int y = 0; y < height; y++)
		{
			int row = y * stride;
			for (int x = 0; x < width; x++)
			{
				int p = row + x * 4;
				if (Math.Abs(pixels[p + 0] - background) <= BackgroundTolerance &&
				    Math.Abs(pixels[p + 1] - background) <= BackgroundTolerance &&
				    Math.Abs(pixels[p + 2] - background) <= BackgroundTolerance)
					continue;

				if (x < left)
					left = x;
				if (x > right)
					right = x;
				if (y < top)
					top = y;
				if (y > bottom)
					bottom = y;
			}
		}

		return right < 0 ? null : new System.Windows.Int32Rect(left, top, right - left + 1, bottom - top + 1);
	}

	private static BitmapSource CropWithMargin(BitmapSource frame, System.Windows.Int32Rect content)
	{
		int margin = Math.Max(MinMargin, (int)Math.Round(MarginShare * Math.Max(content.Width, content.Height)));
		int left = Math.Max(0, content.X - margin);
		int top = Math.Max(0, content.Y - margin);
		// Clamped to the frame, so the margin is narrower at an edge.
		int right = Math.Min(frame.PixelWidth, content.X + content.Width + margin);
		int bottom = Math.Min(frame.PixelHeight, content.Y + content.Height + margin);

		var cropped = new CroppedBitmap(frame, new System.Windows.Int32Rect(left, top, right - left, bottom - top));
		// Freezing makes the bitmap usable from other threads.
		cropped.Freeze();
		return cropped;
	}

	private OpenGl3DPlotControl GetControl()
	{
		// A failed creation is remembered, so no later call retries it.
		if (_unavailable)
			return null;

		if (_control is not null)
			return _control;

		try
		{
			_control = new OpenGl3DPlotControl();
			return _control;
		}
		catch (Exception e)
		{
			_unavailable = true;
			RLog.Warning(e, "The hidden 3D plot could not be created; 3D views cannot be rendered as images.");
			return null;
		}
	}

	/// <summary>
	/// Renders at the viewport's own shape, trims to the content, and re-renders larger when
	/// the content falls short of <paramref name="targetContentSide"/>.
	/// </summary>
	/// <param name="control">The hidden plot control to render through.</param>
	/// <param name="plotData">The surface's geometry.</param>
	/// <param name="surfaceImage">The overlay image for the surface texture; null for none.</param>
	/// <param name="viewState">The captured scene.</param>
	/// <param name="targetContentSide">The desired side of the trimmed content, in pixels.</param>
	/// <param name="printStyle">White background rather than the plot control's own grey.</param>
	private static System.Windows.Media.Imaging.BitmapSource RenderCropped(OpenGl3DPlotControl control, _3DPlotData plotData, System.Windows.Media.Imaging.BitmapSource surfaceImage, Plot3DViewState viewState, int targetContentSide, bool printStyle = true)
	{
		byte background = printStyle ? PrintBackground : ScreenBackground;

		(int baseWidth, int baseHeight) = GetImageSize(viewState?.ViewportAspect ?? 0);

		BitmapSource frame = control.RenderSnapshot(plotData, surfaceImage, viewState,
			baseWidth, baseHeight, printStyle);
		if (frame is null)
			return null;

		System.Windows.Int32Rect? bounds = FindContentBounds(frame, background);
		if (bounds is not null)
		{
			var content = (System.Windows.Int32Rect)bounds;
			// E.g. content 600 px, target 1000: scale 1.67, capped at 6000 / 1200 = 5. The scale
			// is never below 1, so a render never shrinks.
			double scale = Math.Clamp((double)targetContentSide / Math.Max(content.Width, content.Height),
				1, (double)MaxRenderSide / Math.Max(baseWidth, baseHeight));

			// Within 5% of the target, the first render is kept rather than rendering again.
			if (scale > 1.05)
			{
				BitmapSource upscaled = control.RenderSnapshot(plotData, surfaceImage, viewState,
					(int)Math.Round(baseWidth * scale), (int)Math.Round(baseHeight * scale), printStyle);

				// The larger render replaces the first only when it succeeded and found content.
				if (upscaled is not null && FindContentBounds(upscaled, background) is var upscaledBounds and not null)
				{
					frame = upscaled;
					bounds = upscaledBounds;
				}
			}
		}

		// A render that found no content is kept whole.
		if (bounds is null)
			return frame;

		return CropWithMargin(frame, bounds.Value);
	}

	private byte[] RenderJpegOnUiThread(_3DPlotData plotData, BitmapSource surfaceImage, Plot3DViewState viewState)
	{
		OpenGl3DPlotControl control = GetControl();
		if (control is null)
			return null;

		try
		{
			// Report images always use the print style (white background) and a 1000 px target.
			BitmapSource cropped = RenderCropped(control, plotData, surfaceImage, viewState, TargetContentSide);
			if (cropped is null)
				return null;

			var encoder = new JpegBitmapEncoder { QualityLevel = JpegQuality };
			encoder.Frames.Add(BitmapFrame.Create(cropped));

			using var stream = new MemoryStream();
			encoder.Save(stream);
			return stream.ToArray();
		}
		catch (Exception e)
		{
			RLog.Warning(e, "Rendering a 3D view for the report failed; this measurement is written without it.");
			return null;
		}
	}
}
