// Stand-in for QuestPDF.Infrastructure.Color of the QuestPDF library: an ARGB colour, convertible to and from its
// "#RRGGBB" / "#AARRGGBB" text.
using System.Globalization;

namespace QuestPDF.Infrastructure;

/// <summary>
/// A colour with transparency.
/// </summary>
public readonly record struct Color
{
    #region Properties

    /// <summary>The colour as 0xAARRGGBB.</summary>
    public uint Argb { get; }

    /// <summary>Opacity, 0 (transparent) to 255.</summary>
    public byte Alpha => (byte)(Argb >> 24);

    /// <summary>Red.</summary>
    public byte Red => (byte)(Argb >> 16);

    /// <summary>Green.</summary>
    public byte Green => (byte)(Argb >> 8);

    /// <summary>Blue.</summary>
    public byte Blue => (byte)Argb;

    #endregion

    #region Constructors

    private Color(uint argb) => Argb = argb;

    #endregion

    #region Methods

    /// <summary>An opaque colour.</summary>
    public static Color FromRGB(byte red, byte green, byte blue) => FromARGB(255, red, green, blue);

    /// <summary>A colour with the given opacity.</summary>
    public static Color FromARGB(byte alpha, byte red, byte green, byte blue) =>
        new((uint)alpha << 24 | (uint)red << 16 | (uint)green << 8 | blue);

    /// <summary>The same colour with another opacity.</summary>
    public Color WithAlpha(byte alpha) => FromARGB(alpha, Red, Green, Blue);

    /// <summary>Reads "#RRGGBB" or "#AARRGGBB" (the '#' may be left out).</summary>
    /// <exception cref="FormatException">The text is no such colour.</exception>
    public static Color Parse(string text)
    {
        var hex = text.TrimStart('#');
        // Only six- or eight-digit hex is read here; QuestPDF also accepts the short "#RGB" and
        // "#ARGB" forms.
        if (hex.Length is not (6 or 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
        {
            throw new FormatException($"'{text}' is not a colour of the form #RRGGBB or #AARRGGBB.");
        }

        return new Color(hex.Length == 6 ? 0xFF000000 | value : value);
    }

    /// <inheritdoc/>
    public override string ToString() => Alpha == 255 ? $"#{Argb & 0xFFFFFF:X6}" : $"#{Argb:X8}";

    public static implicit operator Color(string text) => Parse(text);

    public static implicit operator string(Color color) => color.ToString();

    #endregion
}
