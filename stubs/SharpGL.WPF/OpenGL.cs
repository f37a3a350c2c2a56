// Stand-in for SharpGL.OpenGL: the OpenGL calls the 3D plot makes. There is no GL context here, so the
// object keeps the state OpenGL would keep (viewport, clear colour, enabled capabilities, matrix stacks,
// current colour, line width, attribute stack, the open Begin/End block) and rasterises nothing: the frame
// stays the cleared background, which is what ReadPixels returns.
using System.Numerics;
using SharpGL.Enumerations;
using SharpGL.SceneGraph;

namespace SharpGL;

/// <summary>
/// The size of the surface the context renders to.
/// </summary>
public class RenderContextProvider
{
    public int Width { get; private set; }

    public int Height { get; private set; }

    public void SetDimensions(int width, int height)
    {
        Width = width;
        Height = height;
    }
}

/// <summary>
/// An OpenGL context.
/// </summary>
public class OpenGL
{
    #region Constants

    public const uint GL_CURRENT_BIT = 0x0001;
    public const uint GL_LINE_BIT = 0x0004;
    public const uint GL_DEPTH_BUFFER_BIT = 0x0100;
    public const uint GL_STENCIL_BUFFER_BIT = 0x0400;
    public const uint GL_ENABLE_BIT = 0x2000;
    public const uint GL_COLOR_BUFFER_BIT = 0x4000;
    public const uint GL_TRIANGLES = 0x0004;
    public const uint GL_QUADS = 0x0007;
    public const uint GL_SRC_ALPHA = 0x0302;
    public const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
    public const uint GL_FRONT = 0x0404;
    public const uint GL_FRONT_AND_BACK = 0x0408;
    public const uint GL_LIGHTING = 0x0B50;
    public const uint GL_DEPTH_TEST = 0x0B71;
    public const uint GL_VIEWPORT = 0x0BA2;
    public const uint GL_BLEND = 0x0BE2;
    public const uint GL_TEXTURE_2D = 0x0DE1;
    public const uint GL_UNSIGNED_BYTE = 0x1401;
    public const uint GL_FLOAT = 0x1406;
    public const uint GL_MODELVIEW = 0x1700;
    public const uint GL_PROJECTION = 0x1701;
    public const uint GL_DEPTH_COMPONENT = 0x1902;
    public const uint GL_FILL = 0x1B02;
    public const uint GL_BGRA = 0x80E1;

    #endregion

    #region Fields

    private readonly int[] _viewport = new int[4];
    private readonly HashSet<uint> _enabled = new();
    private readonly Dictionary<uint, Stack<Matrix4x4>> _matrixStacks = new()
    {
        [GL_MODELVIEW] = new Stack<Matrix4x4>([Matrix4x4.Identity]),
        [GL_PROJECTION] = new Stack<Matrix4x4>([Matrix4x4.Identity])
    };
    private readonly Stack<(uint Mask, uint[] Enabled, Vector4 Color, float LineWidth)> _attributes = new();
    private readonly List<Vector3> _primitiveVertices = new();
    private uint _matrixMode = GL_MODELVIEW;
    private Vector4 _clearColor;
    private Vector4 _frameColor;
    private (uint Source, uint Destination) _blendFunction;
    private uint _polygonMode = GL_FILL;
    private Vector4 _color = Vector4.One;
    private float _lineWidth = 1f;
    private float _pointSize = 1f;
    private uint? _primitive;

    #endregion

    #region Properties

    /// <summary>Gets the render surface, or null before the context is created.</summary>
    public RenderContextProvider? RenderContextProvider { get; private set; }

    /// <summary>Gets the context that was made current last.</summary>
    public static OpenGL? Current { get; private set; }

    private Matrix4x4 CurrentMatrix
    {
        get => _matrixStacks[_matrixMode].Peek();
        set
        {
            _matrixStacks[_matrixMode].Pop();
            _matrixStacks[_matrixMode].Push(value);
        }
    }

    #endregion

    #region Context and frame

    /// <summary>Creates the context's render surface of the given size.</summary>
    internal void Create(int width, int height)
    {
        RenderContextProvider = new RenderContextProvider();
        RenderContextProvider.SetDimensions(width, height);
    }

    public void MakeCurrent() => Current = this;

    public void Viewport(int x, int y, int width, int height) => (_viewport[0], _viewport[1], _viewport[2], _viewport[3]) = (x, y, width, height);

    /// <summary>Reads integer state; GL_VIEWPORT gives x, y, width, height.</summary>
    public void GetInteger(uint pname, int[] parameters)
    {
        if (pname != GL_VIEWPORT)
        {
            throw new NotSupportedException($"GetInteger(0x{pname:X4}) is not kept by this OpenGL stand-in.");
        }

        Array.Copy(_viewport, parameters, Math.Min(parameters.Length, _viewport.Length));
    }

    public void ClearColor(float red, float green, float blue, float alpha) => _clearColor = new Vector4(red, green, blue, alpha);

    /// <summary>Clears the frame; with GL_COLOR_BUFFER_BIT it takes the clear colour. Nothing is drawn into it
    /// afterwards, so it stays cleared.</summary>
    public void Clear(uint mask)
    {
        if ((mask & GL_COLOR_BUFFER_BIT) != 0)
        {
            _frameColor = _clearColor;
        }
    }

    /// <summary>Reads the frame: BGRA bytes of the colour it was last cleared to, or depth 1 (the cleared depth) as floats.</summary>
    public void ReadPixels(int x, int y, int width, int height, uint format, uint type, byte[] pixels)
    {
        byte[] pixel = (format, type) switch
        {
            (GL_BGRA, GL_UNSIGNED_BYTE) => [ToByte(_frameColor.Z), ToByte(_frameColor.Y), ToByte(_frameColor.X), ToByte(_frameColor.W)],
            (GL_DEPTH_COMPONENT, GL_FLOAT) => BitConverter.GetBytes(1f),
            _ => throw new NotSupportedException($"ReadPixels(0x{format:X4}, 0x{type:X4}) is not kept by this OpenGL stand-in.")
        };

        for (int offset = 0; offset + pixel.Length <= Math.Min(pixels.Length, width * height * pixel.Length); offset += pixel.Length)
        {
            pixel.CopyTo(pixels, offset);
        }
    }

    #endregion

    #region Capabilities and attributes

    public void Enable(uint cap) => _enabled.Add(cap);

    public void Disable(uint cap) => _enabled.Remove(cap);

    public void BlendFunc(uint sourceFactor, uint destinationFactor) => _blendFunction = (sourceFactor, destinationFactor);

    public void LineWidth(float width) => _lineWidth = width;

    public void PointSize(float size) => _pointSize = size;

    /// <summary>Sets how polygons are drawn (the stand-in keeps one mode for both faces).</summary>
    public void PolygonMode(uint face, uint mode) => _polygonMode = mode;

    public void PushAttrib(uint mask) => _attributes.Push((mask, _enabled.ToArray(), _color, _lineWidth));

    /// <summary>Restores the state groups saved by the last PushAttrib.</summary>
    public void PopAttrib()
    {
        (uint mask, uint[] enabled, Vector4 color, float lineWidth) = _attributes.Pop();
        if ((mask & (GL_ENABLE_BIT | GL_DEPTH_BUFFER_BIT)) != 0)
        {
            _enabled.Clear();
            _enabled.UnionWith(enabled);
        }

        if ((mask & GL_CURRENT_BIT) != 0)
        {
            _color = color;
        }

        if ((mask & GL_LINE_BIT) != 0)
        {
            _lineWidth = lineWidth;
        }
    }

    #endregion

    #region Matrices

    public void MatrixMode(uint mode) => _matrixMode = mode;

    public void LoadIdentity() => CurrentMatrix = Matrix4x4.Identity;

    /// <summary>Replaces the current matrix with a column-major OpenGL matrix.</summary>
    public void LoadMatrixf(float[] m) => CurrentMatrix = new Matrix4x4(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);

    public void PushMatrix() => _matrixStacks[_matrixMode].Push(CurrentMatrix);

    public void PopMatrix() => _matrixStacks[_matrixMode].Pop();

    public void Translate(float x, float y, float z) => CurrentMatrix = Matrix4x4.CreateTranslation(x, y, z) * CurrentMatrix;

    public void Translate(double x, double y, double z) => Translate((float)x, (float)y, (float)z);

    /// <summary>Rotates by the given angles in degrees about the x, then y, then z axis.</summary>
    public void Rotate(float angleX, float angleY, float angleZ) => CurrentMatrix =
        Matrix4x4.CreateRotationZ(angleZ * MathF.PI / 180f) * Matrix4x4.CreateRotationY(angleY * MathF.PI / 180f) *
        Matrix4x4.CreateRotationX(angleX * MathF.PI / 180f) * CurrentMatrix;

    public void Scale(float x, float y, float z) => CurrentMatrix = Matrix4x4.CreateScale(x, y, z) * CurrentMatrix;

    /// <summary>Multiplies the current matrix by a 2D orthographic projection (depth from -1 to 1).</summary>
    public void Ortho2D(double left, double right, double bottom, double top)
    {
        Matrix4x4 ortho = Matrix4x4.Identity;
        ortho.M11 = (float)(2 / (right - left));
        ortho.M22 = (float)(2 / (top - bottom));
        ortho.M33 = -1f;
        ortho.M41 = (float)(-(right + left) / (right - left));
        ortho.M42 = (float)(-(top + bottom) / (top - bottom));
        CurrentMatrix = ortho * CurrentMatrix;
    }

    /// <summary>Maps window coordinates back to object coordinates (gluUnProject); returns 1 on success, 0 when
    /// the matrices cannot be inverted.</summary>
    public int UnProject(double winx, double winy, double winz, double[] modelMatrix, double[] projMatrix, int[] viewport, ref double objx, ref double objy, ref double objz)
    {
        if (!Matrix4x4.Invert(ToMatrix(modelMatrix) * ToMatrix(projMatrix), out Matrix4x4 inverse))
        {
            return 0;
        }

        Vector4 ndc = new((float)((winx - viewport[0]) / viewport[2] * 2 - 1), (float)((winy - viewport[1]) / viewport[3] * 2 - 1), (float)(winz * 2 - 1), 1f);
        Vector4 obj = Vector4.Transform(ndc, inverse);
        if (obj.W == 0)
        {
            return 0;
        }

        (objx, objy, objz) = (obj.X / obj.W, obj.Y / obj.W, obj.Z / obj.W);
        return 1;
    }

    #endregion

    #region Drawing

    public void Begin(uint mode)
    {
        if (_primitive is not null)
        {
            throw new InvalidOperationException("Begin called inside a Begin/End block.");
        }

        _primitive = mode;
    }

    public void Begin(BeginMode mode) => Begin((uint)mode);

    /// <summary>Closes the Begin/End block; its vertices are not rasterised (there is no framebuffer here).</summary>
    public void End()
    {
        _primitive = null;
        _primitiveVertices.Clear();
    }

    public void Vertex(float x, float y, float z) => _primitiveVertices.Add(new Vector3(x, y, z));

    /// <summary>Adds a vertex from 2 or 3 integer coordinates.</summary>
    public void Vertex(int[] vertex) => Vertex(vertex[0], vertex[1], vertex.Length > 2 ? vertex[2] : 0);

    public void Color(float red, float green, float blue) => Color(red, green, blue, 1f);

    public void Color(float red, float green, float blue, float alpha) => _color = new Vector4(red, green, blue, alpha);

    /// <summary>Sets the colour from 0–255 components.</summary>
    public void Color(byte red, byte green, byte blue, byte alpha) => Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);

    public void Color(GLColor color) => Color(color.R, color.G, color.B, color.A);

    /// <summary>Draws indexed primitives from the bound vertex arrays (not rasterised here).</summary>
    public void DrawElements(uint mode, int count, uint[] indices) => ArgumentOutOfRangeException.ThrowIfGreaterThan(count, indices.Length);

    /// <summary>Draws 2D text at window position (x, y) in the given colour (not rasterised here).</summary>
    public void DrawText(int x, int y, float r, float g, float b, string faceName, float fontSize, string text) => Color(r, g, b);

    /// <summary>Draws extruded 3D text at the current position (not rasterised here).</summary>
    public void DrawText3D(string faceName, float deviation, float extrusion, string text) => ArgumentNullException.ThrowIfNull(text);

    #endregion

    private static byte ToByte(float component) => (byte)Math.Clamp(MathF.Round(component * 255f), 0, 255);

    private static Matrix4x4 ToMatrix(double[] m) => new(
        (float)m[0], (float)m[1], (float)m[2], (float)m[3], (float)m[4], (float)m[5], (float)m[6], (float)m[7],
        (float)m[8], (float)m[9], (float)m[10], (float)m[11], (float)m[12], (float)m[13], (float)m[14], (float)m[15]);
}
