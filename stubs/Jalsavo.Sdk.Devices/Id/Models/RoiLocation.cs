// Stand-in for Jalsavo.Sdk.Devices.Id.Models.RoiLocation and RoiOrientation of the maker's device SDK: where a
// sharpness region of an ID device starts and which way it crosses the edge.
namespace Jalsavo.Sdk.Devices.Id.Models;

/// <summary>Which way a sharpness region runs across its edge.</summary>
public enum RoiOrientation
{
    LeftRight,
    RightLeft,
    TopBottom,
    BottomTop
}

/// <summary>A sharpness region: its anchor point and the way it runs across the edge.</summary>
public sealed class RoiLocation
{
    #region Properties

    /// <summary>Horizontal anchor [px].</summary>
    public int X { get; set; }

    /// <summary>Vertical anchor [px].</summary>
    public int Y { get; set; }

    /// <summary>The way the region runs across the edge.</summary>
    public RoiOrientation Orientation { get; set; }

    #endregion

    #region Methods

    /// <summary>Reads a stored row: X, Y and, optionally, the orientation (default left to right).</summary>
    /// <exception cref="ArgumentException">The row has fewer than two values or an unknown orientation.</exception>
    public static RoiLocation FromRow(int[] row)
    {
        if (row is null || row.Length < 2)
        {
            throw new ArgumentException("A region row needs at least X and Y.", nameof(row));
        }

        var orientation = row.Length > 2 ? (RoiOrientation)row[2] : RoiOrientation.LeftRight;
        if (!Enum.IsDefined(orientation))
        {
            throw new ArgumentException($"Unknown region orientation {row[2]}.", nameof(row));
        }

        return new RoiLocation { X = row[0], Y = row[1], Orientation = orientation };
    }

    /// <summary>The row <see cref="FromRow"/> reads: X, Y, orientation.</summary>
    internal int[] ToRow() => [X, Y, (int)Orientation];

    #endregion
}
