/*
 * Builds a cube spanning 0 to 1 on every axis, with one flat colour per face, as position, colour
 * and normal buffers recorded in a vertex array object. Initialise creates that vertex array and
 * must run first. GenerateGeometry then fills the three buffers and the 36 indices (two triangles
 * per face) that the renderer draws.
 */
using SharpGL.VertexBuffers;
using SharpGL.WPF;

namespace AppearanceElementsApp.UI.Resources.Shared.Visuals_3D.Objects
{
    /// <summary>
    /// A unit cube with one colour per face, drawn in place of the surface map to check the 3D view's
    /// transforms and lighting.
    /// </summary>
    public class TestCube
    {
        // For each face: its normal, and the two axes that span it
        private static readonly float[][] _faces =
        [
            [0, 0, 1, 1, 0, 0, 0, 1, 0],
            [0, 0, -1, 0, 1, 0, 1, 0, 0],
            [1, 0, 0, 0, 1, 0, 0, 0, 1],
            [-1, 0, 0, 0, 0, 1, 0, 1, 0],
            [0, 1, 0, 0, 0, 1, 1, 0, 0],
            [0, -1, 0, 1, 0, 0, 0, 0, 1]
        ];

        /// <summary>
        /// One RGB colour per face, in the order of _faces. All four corners of a face get the same
        /// colour, so colour never varies across a face.
        /// </summary>
        private static readonly float[][] _faceColours =
        [
            [1, 0, 0], [0, 1, 1], [0, 1, 0], [1, 0, 1], [0, 0, 1], [1, 1, 0]
        ];

        private VertexBuffer _vertexDataBuffer;
        private VertexBuffer _colourDataBuffer;
        private VertexBuffer _normalDataBuffer;
        private uint[] _indices;

        public VertexBufferArray VertexBufferArray { get; set; } = new VertexBufferArray();

        public uint[] Indices => _indices;

        public float Width => 1;

        public float Height => 1;

        public float ZMod => 1;

        /// <summary>
        /// Also drops any earlier buffers, so the next GenerateGeometry creates new ones rather
        /// than refilling old handles.
        /// </summary>
        public void Initialise(OpenGLControl openGlControl)
        {
            VertexBufferArray.Create(openGlControl.OpenGL);
            _vertexDataBuffer = null;
            _colourDataBuffer = null;
            _normalDataBuffer = null;
        }

        public void GenerateGeometry(OpenGLControl openGlControl, uint vertexAttributeLocation, uint colourAttributeLocation, uint normalAttributeLocation)
        {
            // Without a render context nothing is built, and Indices keeps its last value, which
            // is null before the first successful call.
            if (openGlControl.IsInitialized == false || openGlControl.OpenGL.RenderContextProvider == null)
                return;

            var vertices = new float[_faces.Length * 4 * 3];
            var colours = new float[vertices.Length];
            var normals = new float[vertices.Length];
            _indices = new uint[_faces.Length * 6];

            for (int face = 0; face < _faces.Length; face++)
            {
                float[] f = _faces[face];
                for (int corner = 0; corner < 4; corner++)
                {
                    // Corners of the face in the order (0,0), (1,0), (1,1), (0,1) along its two axes
                    float u = corner is 1 or 2 ? 1 : 0;
                    float v = corner is 2 or 3 ? 1 : 0;
                    int vertex = (face * 4 + corner) * 3;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        // The centre sits on the face's side: 0.5 on the face's own axes, and 0 or
                        // 1 along the normal. For face 0 (normal +z) the centre is (0.5, 0.5, 1),
                        // corner 0 gives (0, 0, 1) and corner 2 gives (1, 1, 1).
                        float centre = 0.5f + f[axis] * 0.5f;
                        vertices[vertex + axis] = centre + (u - 0.5f) * f[3 + axis] + (v - 0.5f) * f[6 + axis];
                        normals[vertex + axis] = f[axis];
                        colours[vertex + axis] = _faceColours[face][axis];
                    }
                }

                // The quad becomes triangles (0,1,2) and (0,2,3). In every row of _faces the first
                // axis crossed with the second equals the normal, so both triangles wind
                // counter-clockwise when seen from outside.
                uint first = (uint)face * 4;
                new uint[] { first, first + 1, first + 2, first, first + 2, first + 3 }.CopyTo(_indices, face * 6);
            }

            // The buffers are filled while the vertex array is bound, so their attribute setup is
            // stored in it.
            VertexBufferArray.Bind(openGlControl.OpenGL);
            _vertexDataBuffer = SetData(openGlControl, _vertexDataBuffer, vertexAttributeLocation, vertices);
            _colourDataBuffer = SetData(openGlControl, _colourDataBuffer, colourAttributeLocation, colours);
            _normalDataBuffer = SetData(openGlControl, _normalDataBuffer, normalAttributeLocation, normals);
            VertexBufferArray.Unbind(openGlControl.OpenGL);
        }

        private static VertexBuffer SetData(OpenGLControl openGlControl, VertexBuffer buffer, uint attributeLocation, float[] data)
        {
            if (buffer == null)
            {
                buffer = new VertexBuffer();
                buffer.Create(openGlControl.OpenGL);
            }

            buffer.Bind(openGlControl.OpenGL);
            buffer.SetData(openGlControl.OpenGL, attributeLocation, data, false, 3);
            return buffer;
        }
    }
}
