// Stand-in for Jalsavo.RilNetCalculations.Entities.PointInt of the maker's calculation library:
// a pixel position with integer coordinates.
namespace Jalsavo.RilNetCalculations.Entities;

/// <summary>A point with integer coordinates.</summary>
public readonly record struct PointInt(int X, int Y);
