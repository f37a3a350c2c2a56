// Stand-in for GlmNet's glm functions: angles, vector maths and the transforms (translate, rotate, scale,
// perspective projection) in OpenGL conventions.
using System.Numerics;

namespace GlmNet;

/// <summary>
/// OpenGL maths functions.
/// </summary>
public static class glm
{
    /// <summary>Converts degrees to radians.</summary>
    public static float radians(float degrees) => degrees * MathF.PI / 180f;

    public static vec3 cross(vec3 a, vec3 b) => new(Vector3.Cross(a.ToVector3(), b.ToVector3()));

    /// <summary>Returns <paramref name="v"/> scaled to length 1.</summary>
    public static vec3 normalize(vec3 v) => new(Vector3.Normalize(v.ToVector3()));

    /// <summary>Returns <paramref name="m"/> followed by a translation by <paramref name="v"/> (m * T).</summary>
    public static mat4 translate(mat4 m, vec3 v) => new(Matrix4x4.CreateTranslation(v.ToVector3()) * m._m);

    /// <summary>Returns <paramref name="m"/> followed by a rotation of <paramref name="angle"/> radians about
    /// <paramref name="axis"/> (m * R).</summary>
    public static mat4 rotate(mat4 m, float angle, vec3 axis) =>
        new(Matrix4x4.CreateFromAxisAngle(Vector3.Normalize(axis.ToVector3()), angle) * m._m);

    /// <summary>Returns <paramref name="m"/> followed by a scaling by <paramref name="v"/> (m * S).</summary>
    public static mat4 scale(mat4 m, vec3 v) => new(Matrix4x4.CreateScale(v.ToVector3()) * m._m);

    /// <summary>Returns an OpenGL perspective projection (depth to [-1, 1]) with vertical field of view
    /// <paramref name="fov"/> radians for a <paramref name="width"/> × <paramref name="height"/> viewport.</summary>
    public static mat4 perspectiveFov(float fov, float width, float height, float zNear, float zFar)
    {
        float h = MathF.Cos(0.5f * fov) / MathF.Sin(0.5f * fov);
        float w = h * height / width;
        Matrix4x4 m = default;
        m.M11 = w;
        m.M22 = h;
        m.M33 = -(zFar + zNear) / (zFar - zNear);
        m.M34 = -1f;
        m.M43 = -(2f * zFar * zNear) / (zFar - zNear);
        return new mat4(m);
    }
}
