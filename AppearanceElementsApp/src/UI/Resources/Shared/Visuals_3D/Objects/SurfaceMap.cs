/*
 * Turns a row-major grid of heights into a triangle mesh and uploads its positions and per-vertex
 * normals to OpenGL buffers held in a SharpGL vertex buffer array. Initialise must run first to
 * create the array on the control's context. GenerateGeometry then recomputes extents, vertices,
 * indices and normals, and writes them into two buffers that are created on the first call and
 * reused afterwards. Indices keeps the triangle list for the caller's indexed draw. The threshold
 * and offset setters raise ZThresholdRangeChanged as well as PropertyChanged, and GenerateGeometry
 * itself triggers that event when it resets the thresholds to the data's range.
 */
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using GlmNet;
using SharpGL;
using SharpGL.VertexBuffers;
using SharpGL.WPF;
using System.ComponentModel;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.Resources.Shared.Visuals_3D.Objects
{
    public class SurfaceMap : INotifyPropertyChanged
    {
        /// <summary>
        /// Triangle indices from the last GenerateGeometry, three per triangle; null until that
        /// method has run.
        /// </summary>
        private uint[] _indices;
        /// <summary>
        /// Spacing of grid vertices along x per column and along y per row. These are read only
        /// when geometry is generated, so a change takes effect on the next GenerateGeometry.
        /// </summary>
        private float _xModifier = 1;
        private float _yModifier = 1;
        private float _zModifier = 0.5f;

        private string _selectedColourScheme = "Rainbow";

        public VertexBufferArray VertexBufferArray { get; set; } = new VertexBufferArray();

        public uint[] Indices
        {
            get { return _indices; }
        }

        /// <summary>
        /// Set by Calculate_Properties to Columns × XModifier, e.g. 10 columns at 0.5 gives 5;
        /// Height is worked out the same way from Rows and YModifier.
        /// </summary>
        public float Width { get; private set; } = 1;

        public float Height { get; private set; } = 1;

        public float XModifier
        {
            get { return _xModifier; }
            set { _xModifier = value; OnPropertyChanged(); }
        }

        public float YModifier
        {
            get { return _yModifier; }
            set { _yModifier = value; OnPropertyChanged(); }
        }

        public float ZModifier
        {
            get { return _zModifier; }
            set { _zModifier = value; OnPropertyChanged(); }
        }

        public string SelectedColourScheme
        {
            get { return _selectedColourScheme; }
            set { _selectedColourScheme = value; OnPropertyChanged(); }
        }

        private float _zMinimum = 1;

        public float ZMinimum
        {
            get { return _zMinimum; }
            set { _zMinimum = value; OnPropertyChanged(); }
        }

        private float _zMaximum = 1;

        public float ZMaximum
        {
            get { return _zMaximum; }
            set { _zMaximum = value; OnPropertyChanged(); }
        }

        private float _zLowerThreshold = 1;

        public float ZLowerThreshold
        {
            get { return _zLowerThreshold; }
            set
            {
                // Changes smaller than 0.001 are ignored and raise no events, e.g. setting 2.0005
                // when the value is 2.0.
                if (Math.Abs(_zLowerThreshold - value) < 0.001)
                    return;

                _zLowerThreshold = value;
                OnPropertyChanged(); OnZThresholdRangeChanged();
            }
        }

        private float _zUpperThreshold = 1;

        public float ZUpperThreshold
        {
            get { return _zUpperThreshold; }
            set
            {
                if (Math.Abs(_zUpperThreshold - value) < 0.001)
                    return;

                _zUpperThreshold = value;
                OnPropertyChanged(); OnZThresholdRangeChanged();
            }
        }

        public event EventHandler ZThresholdRangeChanged;

        private void OnZThresholdRangeChanged()
        {
            ZThresholdRangeChanged?.Invoke(this, EventArgs.Empty);
        }

        private float _zOffset = 0;

        public float ZOffset
        {
            get { return _zOffset; }
            set
            {
                // The offset uses a coarser 0.01 tolerance, so a step of 0.005 is dropped without
                // any event.
                if (Math.Abs(_zOffset - value) < 0.01)
                    return;

                _zOffset = value;
                OnPropertyChanged(); OnZThresholdRangeChanged();
            }
        }

        private LinearGradientBrush _brush;

        public LinearGradientBrush Brush
        {
            get { return _brush; }
            set
            {
                _brush = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Setters call this without a name, so PropertyChanged carries a null property name, which
        /// WPF bindings treat as every property of the object having changed.
        /// </summary>
        private void OnPropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created lazily by GenerateGeometry and reused for later uploads; Initialise nulls them
        /// so the next upload creates new buffers.
        /// </summary>
        private VertexBuffer _vertexDataBuffer;
        private VertexBuffer _normalDataBuffer;

        public void Initialise(OpenGLControl openGlControl)
        {
            // Create needs the control's OpenGL context, and GenerateGeometry binds this array, so
            // this must run first.
            VertexBufferArray.Create(openGlControl.OpenGL);
            _vertexDataBuffer = null;
            _normalDataBuffer = null;
        }

        public void GenerateGeometry(OpenGLControl openGlControl, _3DPlotData plotData, uint vertexAttributeLocation, uint colourAttributeLocation, uint normalAttributeLocation)
        {
            // Without an initialised control and a render context, nothing happens: the previous
            // buffers, Indices and properties stay as they were.
            if (openGlControl.IsInitialized == false)
                return;

            if (openGlControl.OpenGL.RenderContextProvider == null)
                return;

            // The order matters: the normals step reads both the vertices and the indices, and the
            // indices decide which vertices form each triangle.
            Calculate_Properties(plotData);

            Calculate_Vertices(plotData, out var vertices);

            Calculate_Indices(plotData, out _indices);

            Calculate_Normals(_indices, vertices, out var normals);

            // Bind the VBAs
            VertexBufferArray.Bind(openGlControl.OpenGL);

            // Create and bind the vertex buffer.
            if (_vertexDataBuffer == null)
            {
                _vertexDataBuffer = new VertexBuffer();
                _vertexDataBuffer.Create(openGlControl.OpenGL);
            }

            _vertexDataBuffer.Bind(openGlControl.OpenGL);
            // SetData uploads the array and points the attribute location at it with three floats
            // per vertex. Because the vertex buffer array is bound, this attribute setup is
            // recorded in it for later draws.
            _vertexDataBuffer.SetData(openGlControl.OpenGL, vertexAttributeLocation, vertices, false, 3);

            // Create and bind the normal buffer.
            if (_normalDataBuffer == null)
            {
                _normalDataBuffer = new VertexBuffer();
                _normalDataBuffer.Create(openGlControl.OpenGL);
            }

            _normalDataBuffer.Bind(openGlControl.OpenGL);
            _normalDataBuffer.SetData(openGlControl.OpenGL, normalAttributeLocation, normals, false, 3);

            // Unbind the VBAs
            VertexBufferArray.Unbind(openGlControl.OpenGL);
        }

        private void Calculate_Properties(_3DPlotData res)
        {
            Width = res.Columns * XModifier;
            Height = res.Rows * YModifier;

            // Rebuilding the geometry resets both thresholds to the data's full range, upper
            // first, which raises ZThresholdRangeChanged if either one moves. HeightData must be
            // non-empty for Max and Min.
            ZMaximum = res.HeightData.Max();
            ZMinimum = res.HeightData.Min();

            ZUpperThreshold = ZMaximum;
            ZLowerThreshold = ZMinimum;
        }

        private void Calculate_Vertices(_3DPlotData res, out float[] vertices)
        {
            int idx = 0;

            vertices = new float[res.Columns * res.Rows * 3];

            for (int i = 0; i < res.Rows; i++)
            {
                for (int j = 0; j < res.Columns; j++)
                {
                    // Vertices are row-major: vertex i*Columns+j sits at (j*XModifier,
                    // i*YModifier, height), e.g. with 4 columns, row 1 column 2 is vertex 6.
                    // Heights go in unscaled.
                    int pos = i * res.Columns + j;
                    vertices[idx++] = j * XModifier;
                    vertices[idx++] = i * YModifier;
                    vertices[idx++] = res.HeightData[pos];
                }
            }
        }

        private static void Calculate_Indices(_3DPlotData res, out uint[] indices)
        {
            // Each grid cell gives two triangles: (Columns-1)×(Rows-1) cells × 6 indices. For
            // example, 3×3 points give 4 cells and 24 indices, while a single row or column gives
            // none.
            indices = new uint[(res.Columns - 1) * (res.Rows - 1) * 6];

            int index = 0;

            for (int i = 0; i < res.Rows - 1; i++)
            {
                for (float j = 0; j < res.Columns - 1; j++)
                {
                    // With 3 columns, the cell at row 0, column 1 has topLeft 1, topRight 2,
                    // bottomLeft 4 and bottomRight 5, giving triangles (4,1,2) and (4,2,5).
                    uint topLeft = (uint)(i * res.Columns + j);
                    uint topRight = (uint)(i * res.Columns + (j + 1));
                    uint bottomLeft = (uint)((i + 1) * res.Columns + j);
                    uint bottomRight = (uint)((i + 1) * res.Columns + (j + 1));

                    // First triangle
                    indices[index++] = bottomLeft;
                    indices[index++] = topLeft;
                    indices[index++] = topRight;

                    // Second triangle
                    indices[index++] = bottomLeft;
                    indices[index++] = topRight;
                    indices[index++] = bottomRight;
                }
            }
        }

        private static void Calculate_Normals(uint[] indices, float[] vertices, out float[] normals)
        {
            normals = new float[vertices.Length];
            var counter = new int[vertices.Length / 3];

            // Works one triangle at a time. Entries in indices are vertex numbers, so component k
            // of vertex v is at v*3+k in both vertices and normals.
            for (int i = 0; i < indices.Length; i += 3)
            {
                // Load the individual vertices
                vec3 vertex1 = new vec3(vertices[indices[i] * 3],
                                        vertices[indices[i] * 3 + 1],
                                        vertices[indices[i] * 3 + 2]);
                vec3 vertex2 = new vec3(vertices[indices[i + 1] * 3],
                                        vertices[indices[i + 1] * 3 + 1],
                                        vertices[indices[i + 1] * 3 + 2]);
                vec3 vertex3 = new vec3(vertices[indices[i + 2] * 3],
                                        vertices[indices[i + 2] * 3 + 1],
                                        vertices[indices[i + 2] * 3 + 2]);

                // Calculate the cross product of the vectors between vertices
                // and use it to calculate the normal
                vec3 diff1 = vertex2 - vertex1;
                vec3 diff2 = vertex3 - vertex1;
                vec3 normal = new vec3(0, 0, 0);
                // The face normal is (v2−v1)×(v3−v1), normalised. For the flat triangle (4,1,2)
                // with unit spacing, diff1 = (0,−1,0) and diff2 = (1,−1,0), which gives (0,0,1),
                // so Calculate_Indices' winding points flat areas toward +z.
                normal.x += diff1.y * diff2.z - diff1.z * diff2.y;
                normal.y += diff1.z * diff2.x - diff1.x * diff2.z;
                normal.z += diff1.x * diff2.y - diff1.y * diff2.x;
                normal = glm.normalize(normal);

                // Increment the normals that correspond to the triangle's vertices
                normals[indices[i] * 3] += normal.x;
                normals[indices[i] * 3 + 1] += normal.y;
                normals[indices[i] * 3 + 2] += normal.z;
                normals[indices[i + 1] * 3] += normal.x;
                normals[indices[i + 1] * 3 + 1] += normal.y;
                normals[indices[i + 1] * 3 + 2] += normal.z;
                normals[indices[i + 2] * 3] += normal.x;
                normals[indices[i + 2] * 3 + 1] += normal.y;
                normals[indices[i + 2] * 3 + 2] += normal.z;

                // Increment the count for the vertex normals
                counter[indices[i]]++;
                counter[indices[i + 1]]++;
                counter[indices[i + 2]]++;

                // Average
                normals[indices[i] * 3] = normals[indices[i] * 3] / counter[indices[i]];
                normals[indices[i] * 3 + 1] = normals[indices[i] * 3 + 1] / counter[indices[i]];
                normals[indices[i] * 3 + 2] = normals[indices[i] * 3 + 2] / counter[indices[i]];

                normals[indices[i + 1] * 3] = normals[indices[i + 1] * 3] / counter[indices[i + 1]];
                normals[indices[i + 1] * 3 + 1] = normals[indices[i + 1] * 3 + 1] / counter[indices[i + 1]];
                normals[indices[i + 1] * 3 + 2] = normals[indices[i + 1] * 3 + 2] / counter[indices[i + 1]];

                normals[indices[i + 2] * 3] = normals[indices[i + 2] * 3] / counter[indices[i + 2]];
                normals[indices[i + 2] * 3 + 1] = normals[indices[i + 2] * 3 + 1] / counter[indices[i + 2]];
                normals[indices[i + 2] * 3 + 2] = normals[indices[i + 2] * 3 + 2] / counter[indices[i + 2]];

                // Reset the counter
                counter[indices[i]] = 1;
                counter[indices[i + 1]] = 1;
                counter[indices[i + 2]] = 1;
            }
        }
    }
}
