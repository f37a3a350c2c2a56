using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;

using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Factories;

/// <summary>
/// The colour each Aesthetix overlay gizmo and grid is drawn in, taken from the
/// signed-in user's settings with built-in defaults.
/// </summary>
public static class AesthetixOverlayPalette
{
	/// <summary>
	/// Raised with the overlay whose colour was changed through SetColour.
	/// </summary>
	public static event EventHandler<AesthetixOverlay>? Changed;

	/// <summary>
	/// The WPF colour for an overlay. Defaults to the built-in colours and is
	/// overridden by the signed-in user's saved colours; colours the user hasn't
	/// set keep the built-in look.
	/// </summary>
	public static Color GetColour(AesthetixOverlay overlay) =>
		Parse(Read(overlay), Default(overlay));

	/// <summary>
	/// The colour as a System.Drawing colour, converted from GetColour, so it
	/// follows the same user-saved value.
	/// </summary>
	public static System.Drawing.Color GetDrawingColour(AesthetixOverlay overlay)
	{
		Color colour = GetColour(overlay);
		return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
	}

	/// <summary>
	/// A brush in the overlay's colour. Frozen for cheap cross-thread use.
	/// </summary>
	public static Brush GetBrush(AesthetixOverlay overlay)
	{
		SolidColorBrush brush = new(GetColour(overlay));
		brush.Freeze();
		return brush;
	}

	/// <summary>
	/// Changes an overlay's colour in the signed-in user's settings and raises
	/// Changed so a drawing canvas can repaint gizmos it already holds.
	/// </summary>
	public static void SetColour(AesthetixOverlay overlay, Color colour)
	{
		OverlayColourSettings? settings = Settings;
		// Without a signed-in user there is nowhere to save the colour, and setting the current
		// colour again changes nothing. Neither case raises Changed.
		if (settings is null || GetColour(overlay) == colour)
		{
			return;
		}

		// Saved as #AARRGGBB, which Parse reads back. For example, alpha 100 with pure blue gives
		// "#640000FF".
		string hex = $"#{colour.A:X2}{colour.R:X2}{colour.G:X2}{colour.B:X2}";

		switch (overlay)
		{
			case AesthetixOverlay.TextureRoi: settings.TextureRoi = hex; break;
			case AesthetixOverlay.ScratchRoi: settings.ScratchRoi = hex; break;
			case AesthetixOverlay.CrossCutGrid: settings.CrossCutGrid = hex; break;
			case AesthetixOverlay.SparkleRoi: settings.SparkleRoi = hex; break;
			case AesthetixOverlay.StandardGlossRoi: settings.StandardGlossRoi = hex; break;
			case AesthetixOverlay.MiniGlossRoi: settings.MiniGlossRoi = hex; break;
			case AesthetixOverlay.SpecGloss: settings.SpecGloss = hex; break;
			case AesthetixOverlay.DrillCircles: settings.DrillCircles = hex; break;
			case AesthetixOverlay.Feature: settings.Feature = hex; break;
			case AesthetixOverlay.Scratch: settings.Scratch = hex; break;
			case AesthetixOverlay.ScratchHorizontal: settings.ScratchHorizontal = hex; break;
			case AesthetixOverlay.ScratchVertical: settings.ScratchVertical = hex; break;
			case AesthetixOverlay.CrossCutFound: settings.CrossCutFound = hex; break;
			case AesthetixOverlay.CrossCutFull: settings.CrossCutFull = hex; break;
			// Overlays without a settings property are not saved and raise no Changed.
			default: return;
		}

		// The event is static, so the sender is always null and handlers get the overlay as the
		// argument.
		Changed?.Invoke(null, overlay);
	}

	/// <summary>
	/// The built-in colour, which a user's saved colours fall back to.
	/// </summary>
	public static Color Default(AesthetixOverlay overlay) => overlay switch
	{
		AesthetixOverlay.TextureRoi => Colors.OrangeRed,
		AesthetixOverlay.ScratchRoi => Colors.Blue,
		AesthetixOverlay.CrossCutGrid => Color.FromArgb(100, 0, 0, 255),
		AesthetixOverlay.SparkleRoi => Colors.Blue,
		AesthetixOverlay.StandardGlossRoi => Colors.OrangeRed,
		AesthetixOverlay.MiniGlossRoi => Colors.OrangeRed,
		AesthetixOverlay.SpecGloss => Colors.OrangeRed,
		AesthetixOverlay.DrillCircles => Colors.Red,
		AesthetixOverlay.ScratchHorizontal => Colors.SeaGreen,
		AesthetixOverlay.ScratchVertical => Colors.DarkBlue,
		AesthetixOverlay.CrossCutFound => Colors.SeaGreen,
		_ => Colors.Crimson,
	};

	/// <summary>
	/// The complementary colour of a colour — the opposite hue at the same
	/// saturation, brightness and alpha — for emphasis against that colour.
	/// Colours with almost no hue get cyan.
	/// </summary>
	public static Color Highlight(Color colour)
	{
		// Channels are scaled to 0..1 for the HSV maths.
		double red = colour.R / 255d;
		double green = colour.G / 255d;
		double blue = colour.B / 255d;

		double high = Math.Max(red, Math.Max(green, blue));
		double low = Math.Min(red, Math.Min(green, blue));
		// Chroma is the spread between the highest and lowest channel. Below 0.08, about 20 of 255
		// steps, the colour counts as grey.
		double chroma = high - low;

		// A grey has no hue to turn around, so a fixed cyan is used instead.
		if (chroma < 0.08)
		{
			return Color.FromArgb(colour.A, 0, 255, 255);
		}

		// Hue in degrees. The red branch goes negative when blue exceeds green, and FromHsb wraps
		// it. Here high is at least chroma, so chroma / high never divides by zero. For example,
		// pure red (255,0,0) has hue 0, and turning it 180 gives cyan (0,255,255).
		double hue = 60d * (high == red ? (green - blue) / chroma % 6
			: high == green ? (blue - red) / chroma + 2
			: (red - green) / chroma + 4);

		// The opposite hue at the same saturation, value and alpha.
		return FromHsb(hue + 180, chroma / high, high, colour.A);
	}

	/// <summary>
	/// A colour from hue, saturation and value (HSB).
	/// </summary>
	private static Color FromHsb(double hue, double saturation, double brightness, byte alpha)
	{
		// Clamps floating-point drift just outside 0..1 before scaling to a byte.
		static byte Channel(double value) => (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);

		// Wraps any hue, negative included, into 0..360: -30 becomes 330 and 540 becomes 180.
		hue = (hue % 360 + 360) % 360;

		double chroma = brightness * saturation;
		// The middle-sized component, which ramps between 0 and chroma within each 60-degree
		// sector.
		double second = chroma * (1 - Math.Abs(hue / 60 % 2 - 1));
		// Added to every channel so the smallest one equals brightness minus chroma.
		double shift = brightness - chroma;

		(double red, double green, double blue) = hue switch
		{
			< 60 => (chroma, second, 0d),
			< 120 => (second, chroma, 0d),
			< 180 => (0d, chroma, second),
			< 240 => (0d, second, chroma),
			< 300 => (second, 0d, chroma),
			_ => (chroma, 0d, second),
		};

		return Color.FromArgb(alpha, Channel(red + shift), Channel(green + shift), Channel(blue + shift));
	}

	/// <summary>
	/// The same picture with its overlay pixels repainted in the given colour, so a
	/// snapshot can use the current overlay colours rather than the ones baked in when
	/// it was captured. Indexed overlays get a palette whose entry 255 is the colour.
	/// </summary>
	public static ImageSource Recolour(ImageSource source, Color colour)
	{
		// Anything that isn't a bitmap, such as a drawing, is passed through as it is.
		if (source is not BitmapSource bitmap)
		{
			return source; // Nothing coloured to repaint.
		}

		// Indexed overlays keep their pixels; only the palette is rebuilt, with the
		// colour at entry 255 and every other entry transparent.
		if (bitmap.Format == PixelFormats.Indexed8)
		{
			const int EntryCount = 256;

			// Indexed8 has one byte per pixel, so a row is exactly the pixel width.
			int stride = bitmap.PixelWidth;
			byte[] indices = new byte[stride * bitmap.PixelHeight];
			bitmap.CopyPixels(indices, stride, 0);

			// Only index 255 gets the colour, so overlay pixels must use index 255. Pixels with
			// any other index turn transparent.
			BitmapPalette palette = ColorPaletteFactory.CreateBitmapPalette(
				[colour],
				[255],
				EntryCount);

			// Frozen so the result can be shared across threads, as with GetBrush.
			return Frozen(BitmapSource.Create(
				bitmap.PixelWidth, bitmap.PixelHeight, bitmap.DpiX, bitmap.DpiY,
				PixelFormats.Indexed8, palette, indices, stride));
		}

		// Formats other than Bgra32 are returned unchanged.
		if (bitmap.Format != PixelFormats.Bgra32)
		{
			return source;
		}

		// Bgra32 stores each pixel as blue, green, red, alpha, hence the byte order below.
		int rowBytes = bitmap.PixelWidth * 4;
		byte[] pixels = new byte[rowBytes * bitmap.PixelHeight];
		bitmap.CopyPixels(pixels, rowBytes, 0);

		for (int i = 0; i < pixels.Length; i += 4)
		{
			if (pixels[i + 3] == 0)
			{
				continue; // Leave the transparent background alone.
			}

			// The alpha follows the colour but never reaches zero, so the pixel stays
			// part of the overlay.
			pixels[i] = colour.B;
			pixels[i + 1] = colour.G;
			pixels[i + 2] = colour.R;
			pixels[i + 3] = Math.Max(colour.A, (byte)1);
		}

		return Frozen(BitmapSource.Create(
			bitmap.PixelWidth, bitmap.PixelHeight, bitmap.DpiX, bitmap.DpiY,
			PixelFormats.Bgra32, null, pixels, rowBytes));
	}

	private static BitmapSource Frozen(BitmapSource bitmap)
	{
		bitmap.Freeze();
		return bitmap;
	}

	private static OverlayColourSettings? Settings
	{
		get
		{
			// No user signed in (or the service failed to build): use the built-in
			// colours.
			try
			{
				// Read afresh on every call, so a change of user applies at once. Only a failed
				// type initialiser is caught; other exceptions propagate.
				return UserService.Instance.CurrentUser?.OverlayColours;
			}
			catch (TypeInitializationException exception)
			{
				RLog.Warning(exception, "UserService not available; using the default overlay colours.");
				return null;
			}
		}
	}

	/// <summary>
	/// Null for an overlay with no settings property or when no user is signed in, so Parse uses
	/// the default.
	/// </summary>
	private static string? Read(AesthetixOverlay overlay)
	{
		OverlayColourSettings? settings = Settings;
		if (settings is null)
		{
			return null;
		}

		return overlay switch
		{
			AesthetixOverlay.TextureRoi => settings.TextureRoi,
			AesthetixOverlay.ScratchRoi => settings.ScratchRoi,
			AesthetixOverlay.CrossCutGrid => settings.CrossCutGrid,
			AesthetixOverlay.SparkleRoi => settings.SparkleRoi,
			AesthetixOverlay.StandardGlossRoi => settings.StandardGlossRoi,
			AesthetixOverlay.MiniGlossRoi => settings.MiniGlossRoi,
			AesthetixOverlay.SpecGloss => settings.SpecGloss,
			AesthetixOverlay.DrillCircles => settings.DrillCircles,
			AesthetixOverlay.Feature => settings.Feature,
			AesthetixOverlay.Scratch => settings.Scratch,
			AesthetixOverlay.ScratchHorizontal => settings.ScratchHorizontal,
			AesthetixOverlay.ScratchVertical => settings.ScratchVertical,
			AesthetixOverlay.CrossCutFound => settings.CrossCutFound,
			AesthetixOverlay.CrossCutFull => settings.CrossCutFull,
			_ => null,
		};
	}

	private static Color Parse(string? value, Color fallback)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return fallback;
		}

		try
		{
			// ColorConverter accepts named colours as well as hex forms. Anything that doesn't
			// convert to a Color gets the fallback.
			return ColorConverter.ConvertFromString(value) is Color colour ? colour : fallback;
		}
		catch (FormatException exception)
		{
			// A hand-edited settings file can hold a value that isn't a colour; fall back
			// rather than failing at an overlay render.
			RLog.Warning(exception, "Overlay colour '{Value}' is not a valid colour; using the fallback.", value);
			return fallback;
		}
	}
}
