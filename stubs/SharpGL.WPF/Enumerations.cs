// Stand-in for SharpGL.Enumerations.BeginMode and SharpGL.SceneGraph.GLColor.
namespace SharpGL.Enumerations
{
    /// <summary>The primitive a Begin/End block draws (values are the OpenGL constants).</summary>
    public enum BeginMode : uint
    {
        /// <summary>
        /// SharpGL also defines the triangle and quad modes; this stub has only these three.
        /// </summary>
        Points = 0x0000,
        Lines = 0x0001,
        Polygon = 0x0009
    }
}

namespace SharpGL.SceneGraph
{
    /// <summary>An RGBA colour with components from 0 to 1.</summary>
    public class GLColor(float r, float g, float b, float a)
    {
        public float R { get; set; } = r;

        public float G { get; set; } = g;

        public float B { get; set; } = b;

        public float A { get; set; } = a;
    }
}
