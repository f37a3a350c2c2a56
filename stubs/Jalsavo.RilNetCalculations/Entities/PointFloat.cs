// Stand-in for Jalsavo.RilNetCalculations.Entities.PointFloat of the maker's calculation library:
// a position with single-precision coordinates.
namespace Jalsavo.RilNetCalculations.Entities;

/// <summary>A point with floating-point coordinates.</summary>
public readonly record struct PointFloat(float X, float Y);
