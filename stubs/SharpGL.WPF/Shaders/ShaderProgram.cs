// Stand-in for SharpGL.Shaders.ShaderProgram: a vertex and fragment shader pair with attribute locations
// and uniform values. With no GL context nothing is compiled; the program keeps its sources and the
// uniforms set on it.
namespace SharpGL.Shaders;

/// <summary>
/// A shader program.
/// </summary>
public class ShaderProgram
{
    #region Fields

    private readonly Dictionary<string, float[]> _uniforms = new();
    private Dictionary<uint, string> _attributeLocations = new();
    private string? _vertexShaderSource;
    private string? _fragmentShaderSource;
    private bool _isBound;

    #endregion

    #region Methods

    /// <summary>Creates the program from shader sources, binding the given attribute locations.</summary>
    public void Create(OpenGL gl, string vertexShaderSource, string fragmentShaderSource, Dictionary<uint, string>? attributeLocations)
    {
        _vertexShaderSource = vertexShaderSource;
        _fragmentShaderSource = fragmentShaderSource;
        _attributeLocations = attributeLocations ?? new Dictionary<uint, string>();
    }

    /// <summary>Throws when the program was not created from two non-empty shader sources.</summary>
    public void AssertValid(OpenGL gl)
    {
        if (string.IsNullOrWhiteSpace(_vertexShaderSource) || string.IsNullOrWhiteSpace(_fragmentShaderSource))
        {
            throw new InvalidOperationException("The shader program has no vertex or fragment shader source.");
        }
    }

    /// <summary>Makes this the program the next draws use.</summary>
    public void Bind(OpenGL gl)
    {
        AssertValid(gl);
        _isBound = true;
    }

    public void Unbind(OpenGL gl) => _isBound = false;

    /// <summary>Deletes the program: forgets its sources and uniforms.</summary>
    public void Delete(OpenGL gl)
    {
        _vertexShaderSource = _fragmentShaderSource = null;
        _isBound = false;
        _attributeLocations.Clear();
        _uniforms.Clear();
    }

    public void SetUniform1(OpenGL gl, string uniformName, float v1) => _uniforms[uniformName] = [v1];

    public void SetUniform1(OpenGL gl, string uniformName, int v1) => _uniforms[uniformName] = [v1];

    public void SetUniform3(OpenGL gl, string uniformName, float v1, float v2, float v3) => _uniforms[uniformName] = [v1, v2, v3];

    public void SetUniformMatrix3(OpenGL gl, string uniformName, float[] m) => _uniforms[uniformName] = (float[])m.Clone();

    public void SetUniformMatrix4(OpenGL gl, string uniformName, float[] m) => _uniforms[uniformName] = (float[])m.Clone();

    #endregion
}
