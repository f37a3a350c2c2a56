// Stand-in for QuestPDF.Infrastructure.Unit of the QuestPDF library: the units lengths are given in.
namespace QuestPDF.Infrastructure;

/// <summary>The unit of a length.</summary>
public enum Unit
{
    /// <summary>Typographic point, 1/72 inch.</summary>
    Point,

    /// <summary>Millimetre.</summary>
    Millimetre
}

/// <summary>Converts lengths to points.</summary>
internal static class UnitExtensions
{
    /// <summary>The length in points.</summary>
    public static float ToPoints(this float value, Unit unit) => unit == Unit.Millimetre ? value * 72f / 25.4f : value;
}
