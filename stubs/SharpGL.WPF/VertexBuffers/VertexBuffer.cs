// Stand-in for SharpGL.VertexBuffers.VertexBuffer and VertexBufferArray: vertex data for the shaders,
// kept in memory (there is no GL context to upload it to).
namespace SharpGL.VertexBuffers;

/// <summary>
/// A buffer of vertex attribute data.
/// </summary>
public class VertexBuffer
{
    private bool _created;
    private uint _attributeIndex;
    private int _stride;
    private float[] _data = [];

    public void Create(OpenGL gl) => _created = true;

    public void Bind(OpenGL gl) => EnsureCreated();

    /// <summary>Sets the buffer's data for attribute <paramref name="attributeIndex"/>, <paramref name="stride"/> floats per vertex.</summary>
    public void SetData(OpenGL gl, uint attributeIndex, float[] rawData, bool isNormalised, int stride)
    {
        EnsureCreated();
        _attributeIndex = attributeIndex;
        _stride = stride;
        _data = rawData;
    }

    private void EnsureCreated()
    {
        if (!_created)
        {
            throw new InvalidOperationException("The vertex buffer has not been created.");
        }
    }
}

/// <summary>
/// A vertex array object grouping vertex buffers.
/// </summary>
public class VertexBufferArray
{
    private bool _created;
    private bool _isBound;

    public void Create(OpenGL gl) => _created = true;

    public void Bind(OpenGL gl)
    {
        if (!_created)
        {
            throw new InvalidOperationException("The vertex buffer array has not been created.");
        }

        _isBound = true;
    }

    public void Unbind(OpenGL gl) => _isBound = false;
}
