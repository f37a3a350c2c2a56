// Stand-in for GlmNet's vec3: a 3-component float vector with public x, y, z fields.
using System.Numerics;

namespace GlmNet;

/// <summary>
/// A 3-component vector.
/// </summary>
public struct vec3 : IEquatable<vec3>
{
    public float x;
    public float y;
    public float z;

    public vec3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>Creates a vector with all three components <paramref name="s"/>.</summary>
    public vec3(float s) : this(s, s, s)
    {
    }

    #region Conversions and operators

    internal vec3(Vector3 v) : this(v.X, v.Y, v.Z)
    {
    }

    internal Vector3 ToVector3() => new(x, y, z);

    public static vec3 operator +(vec3 a, vec3 b) => new(a.ToVector3() + b.ToVector3());

    public static vec3 operator -(vec3 a, vec3 b) => new(a.ToVector3() - b.ToVector3());

    public static vec3 operator *(vec3 a, float s) => new(a.ToVector3() * s);

    public static bool operator ==(vec3 a, vec3 b) => a.Equals(b);

    public static bool operator !=(vec3 a, vec3 b) => !a.Equals(b);

    public bool Equals(vec3 other) => x == other.x && y == other.y && z == other.z;

    public override bool Equals(object? obj) => obj is vec3 other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(x, y, z);

    #endregion
}
