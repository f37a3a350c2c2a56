// Stand-in for Jalsavo.Sdk.Devices.Business.Models._3DPlotData of the maker's device SDK: a height map (TAMS map,
// Aesthetix texture and gloss maps) with its size and scale.
namespace Jalsavo.Sdk.Devices.Business.Models;

/// <summary>A height map of <see cref="Columns"/> × <see cref="Rows"/> values, row by row.</summary>
public class _3DPlotData
{
    #region Constructors

    /// <summary>Makes plot data over the given heights.</summary>
    /// <param name="heightData">The heights, row by row.</param>
    public _3DPlotData(float[] heightData)
    {
        HeightData = heightData;
    }

    #endregion

    #region Properties

    /// <summary>The heights, row by row.</summary>
    public float[] HeightData { get; set; }

    /// <summary>Number of values per row.</summary>
    public int Columns { get; set; }

    /// <summary>Number of rows.</summary>
    public int Rows { get; set; }

    /// <summary>Size of a pixel along a row.</summary>
    public double PixelSizeX { get; set; }

    /// <summary>Size of a pixel along a column.</summary>
    public double PixelSizeY { get; set; }

    /// <summary>Smallest height.</summary>
    public double MinValue { get; set; }

    /// <summary>Largest height.</summary>
    public double MaxValue { get; set; }

    /// <summary>Scale of one height unit.</summary>
    public float DataUnit { get; set; }

    /// <summary>Numeric type the device measured the heights in.</summary>
    public int NumericType { get; set; }

    /// <summary>The algorithm that produced the map.</summary>
    public int AlgoType { get; set; }

    /// <summary>True when the map was cropped.</summary>
    public bool CropOccured { get; set; }

    #endregion
}
