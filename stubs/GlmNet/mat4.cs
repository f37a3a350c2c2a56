// Stand-in for GlmNet's mat4 and mat3: OpenGL-style matrices (column vectors, column-major arrays) kept as
// System.Numerics matrices. A System.Numerics matrix uses row vectors, so it holds the transpose of the
// OpenGL matrix: its rows, read in order, are the OpenGL column-major array, and the OpenGL product A * B
// is B * A here.
using System.Numerics;

namespace GlmNet;

/// <summary>
/// A 4×4 matrix.
/// </summary>
public struct mat4
{
    internal Matrix4x4 _m;

    internal mat4(Matrix4x4 m)
    {
        _m = m;
    }

    /// <summary>Creates a matrix with <paramref name="scale"/> on the diagonal and zeros elsewhere.</summary>
    public mat4(float scale)
    {
        _m = new Matrix4x4(scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, scale);
    }

    /// <summary>Returns the identity matrix.</summary>
    public static mat4 identity() => new(Matrix4x4.Identity);

    public static mat4 operator *(mat4 a, mat4 b) => new(b._m * a._m);

    /// <summary>Returns the 16 elements in column-major order, as glLoadMatrixf and glUniformMatrix4fv take them.</summary>
    public float[] to_array() =>
    [
        _m.M11, _m.M12, _m.M13, _m.M14,
        _m.M21, _m.M22, _m.M23, _m.M24,
        _m.M31, _m.M32, _m.M33, _m.M34,
        _m.M41, _m.M42, _m.M43, _m.M44
    ];

    /// <summary>Returns the upper-left 3×3 part.</summary>
    public mat3 to_mat3() => new([_m.M11, _m.M12, _m.M13, _m.M21, _m.M22, _m.M23, _m.M31, _m.M32, _m.M33]);
}

/// <summary>
/// A 3×3 matrix.
/// </summary>
public struct mat3
{
    private readonly float[] _columnMajor;

    internal mat3(float[] columnMajor)
    {
        _columnMajor = columnMajor;
    }

    /// <summary>Returns the 9 elements in column-major order.</summary>
    public float[] to_array() => (float[])_columnMajor.Clone();
}
