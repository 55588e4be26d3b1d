/*
 * Renders a scene of coloured spheres, one per item and sized by its species, plus optional
 * coordinate bars, into a shared Direct3D 11 texture. A constructor runs InitD3D, which creates
 * the device, the depth texture and the immediate context. LoadScene then packs a cube model and
 * an icosphere model into one vertex buffer and one index buffer and compiles the effect.
 * RenderD3D, called once per frame, binds the shared texture and sets the camera. It then draws
 * each instance through Render, which finds a model's index range from the running totals kept in
 * modelOffsetIndices.
 */
using System;
using System.Runtime.InteropServices;
using SlimDX;
using SlimDX.Direct3D11;
using SlimDX.D3DCompiler;
using SlimDX.Windows;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using Resource = SlimDX.Direct3D11.Resource;
using View3DStructures;
using System.Collections.Generic;
using System.Linq;

namespace View3DStructures
{
    /// <summary>
    /// One face as three 16-bit vertex indices, the same width as the R16_UInt index buffer.
    /// </summary>
    struct triangle
    {
        public short a;
        public short b;
        public short c;

        public triangle(short iA, short iB, short iC)
        {
            this.a = iA;
            this.b = iB;
            this.c = iC;
        }
    }

    /// <summary>
    /// This class provides the main class of the 3D scene, including some initalization and rendering
    /// information. This is the main entry point for rendering.
    /// </summary>
    public partial class Scene : IDisposable
    {
        /// <summary>
        /// A collection of scene items. Each item corresponds to one atom
        /// </summary>
        public List<SceneDataItem> Items = new List<SceneDataItem>();
        /// <summary>
        /// A Collection of the available species
        /// </summary>
        public List<Species> Species = new List<Species>();

        private Device device; // Device access object
        /// <summary>
        /// One sample by default; InitD3D replaces it only when RenderQualityLevel is above 0.
        /// </summary>
        private SampleDescription desc = new SampleDescription(1, 0); // Controls DirectX multisampling
        internal int WindowWidth; // Width of the visible window, not 3D scene
        internal int WindowHeight; // Height of the visible winodw, not 3D scene
        Texture2D depthTexture; // DirectX 3D depth stencil data. Is needed within the render process
        RenderTargetView sampleRenderView; // DirectX data used internally to render one frame
        DepthStencilView sampleDepthView; // DirectX data used internally to render one frame

        /// <summary>
        /// Rendering options concerning camera position and rendering details
        /// </summary>
        public SceneOptions Options;

        /// <summary>
        /// Size of the scene, depends on the number/location of the atoms.
        /// </summary>
        public BoundingBox SceneBoundingBox;

        /// <summary>
        /// Creates the 3D scene in the given window dimensions
        /// </summary>
        public Scene(int windowWidth, int windowHeight, SceneOptions options)
        {
            this.WindowWidth = windowWidth;
            this.WindowHeight = windowHeight;
            // Options must be set before InitD3D, which reads RenderQualityLevel.
            this.Options = options;
            InitD3D();
        }

        /// <summary>
        /// Creates the 3D scene with default window dimensions and default settings
        /// </summary>
        public Scene()
        {
            init(1024, 768);
        }

        /// <summary>
        /// Creates the 3D scene in the given window dimensions with default settings
        /// </summary>
        public void init(int windowWidth, int windowHeight)
        {
            this.WindowWidth = windowWidth;
            this.WindowHeight = windowHeight;
            // LookVec is passed to LookAtLH as a target point, not a direction, so these defaults
            // aim from (0,20,0) toward (0,-1,0).
            Options = new SceneOptions();
            Options.ShaderQualityLevel = 1;
            Options.CamPos[0] = 0;
            Options.CamPos[1] = 20;
            Options.CamPos[2] = 0;
            Options.LookVec[0] = 0;
            Options.LookVec[1] = -1;
            Options.LookVec[2] = 0;
            // Two subdivision passes give a sphere of 312 vertices and 320 triangles.
            Options.LevelOfDetail = 2;
            // A level of 0 skips the multisample check in InitD3D, so desc keeps one sample.
            Options.RenderQualityLevel = 0;
            Options.IsOrthogonalProjection = false;
            Options.ShowCoordinates = false;
            InitD3D();
        }

        /// <summary>
        /// Destroys objecs such as DirectX access class
        /// </summary>
        public void Dispose()
        {
            DestroyD3D();
        }

        /// <summary>
        /// Returns a pointer to the interal DirectX device
        /// </summary>
        public IntPtr GetDevice11Ptr()
        {
            // device exists only after InitD3D, so this needs a constructor to have completed.
            return device.ComPointer;
        }

        /// <summary>
        /// Constructs the rendering setup, mainly the directX device and the base rendering texture
        /// </summary>
        public void InitD3D()
        {
            try
            {
                // Any failure here or below is rethrown at the catch with the original as its
                // inner exception.
                device = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport, FeatureLevel.Level_10_0);

                if (Options.RenderQualityLevel > 0)
                {
                    // Both the colour format and the depth format are checked at 4 samples. The
                    // smaller quality count is taken so that one sample description suits both.
                    int qlDXGI_FORMAT_B8G8R8A8_UNORM = device.CheckMultisampleQualityLevels(SlimDX.DXGI.Format.B8G8R8A8_UNorm, 4);
                    int qlDXGI_FORMAT_D32_FLOAT_S8X24_UINT = device.CheckMultisampleQualityLevels(SlimDX.DXGI.Format.D32_Float_S8X24_UInt, 4);
                    int minQualityLevel = qlDXGI_FORMAT_B8G8R8A8_UNORM > qlDXGI_FORMAT_D32_FLOAT_S8X24_UINT ? qlDXGI_FORMAT_D32_FLOAT_S8X24_UINT : qlDXGI_FORMAT_B8G8R8A8_UNORM;
                    // Caps the quality at the user's RenderQualityLevel; valid qualities lie below
                    // the count. With counts of 8 and 4 and a setting of 2, the quality used is 2
                    // at 4 samples; a count of 0 (no 4x sampling) keeps one sample.
                    minQualityLevel = Options.RenderQualityLevel >= minQualityLevel ? minQualityLevel - 1 : Options.RenderQualityLevel;
                    if (minQualityLevel >= 0)
                        desc = new SampleDescription(4, minQualityLevel);
                }

                // The depth buffer is sized to the window and uses the same sample description,
                // since RenderD3D binds it with the shared render target.
                Texture2DDescription texDesc = new Texture2DDescription
                {
                    BindFlags = BindFlags.DepthStencil,
                    Format = SlimDX.DXGI.Format.D32_Float_S8X24_UInt,
                    Width = this.WindowWidth,
                    Height = this.WindowHeight,
                    MipLevels = 1,
                    SampleDescription = desc,
                    Usage = SlimDX.Direct3D11.ResourceUsage.Default,
                    OptionFlags = ResourceOptionFlags.None,
                    CpuAccessFlags = CpuAccessFlags.None,
                    ArraySize = 1
                };
                depthTexture = new Texture2D(device, texDesc);
                // The immediate context takes every state change and draw in Render and RenderD3D.
                context = device.ImmediateContext;
            }
            catch(Exception ex)
            {
                throw new Exception("Initializing DirectX failed", ex);
            }
        }

        #region Scene Loading

        /// <summary>
        /// Fills the vertex and index buffers with a cube model and a sphere model and loads the
        /// shader effect.
        /// </summary>
        public void LoadScene()
        {
            List<Vertex> listVertices = new List<Vertex>();
            List<short> listIndices = new List<short>();
            // Clearing the offsets lets LoadScene run again and rebuild the model table from zero.
            modelOffset.Clear();
            modelOffsetIndices.Clear();

            // The call order fixes the model ids: 0 is the cube, used for the axes, and 1 is the
            // sphere, used for the atoms.
            createModelCube(listVertices, listIndices, modelOffset, modelOffsetIndices);
            createModelSphere(listVertices, listIndices, modelOffset, modelOffsetIndices);

            // transfer to array
            Vertex[] vertices = listVertices.ToArray();
            short[] indices = listIndices.ToArray();



            this.numVertices = vertices.Length;
            this.numIndices = indices.Length;

            // create vertex buffer
            DataStream vstream = new DataStream(numVertices * Marshal.SizeOf(typeof(Vertex)), true, true);
            vstream.WriteRange(vertices);
            vstream.Position = 0;
            // Indices are shorts, 2 bytes each, matching the R16_UInt format set in RenderD3D.
            DataStream istream = new DataStream(numIndices * Marshal.SizeOf(typeof(UInt16)), true, true);
            istream.WriteRange(indices);
            istream.Position = 0;

            BufferDescription vdesc = new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = numVertices * Marshal.SizeOf(typeof(Vertex)),
                Usage = SlimDX.Direct3D11.ResourceUsage.Default
            };
            // With Default usage and no CPU access the contents are fixed at creation; only
            // another LoadScene replaces them.
            vertexBuffer = new Buffer(device, vstream, vdesc);

            BufferDescription idesc = new BufferDescription
            {
                BindFlags = BindFlags.IndexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = numIndices * Marshal.SizeOf(typeof(UInt16)),
                Usage = SlimDX.Direct3D11.ResourceUsage.Default
            };
            indexBuffer = new Buffer(device, istream, idesc);


            // The streams only supply the initial data, so they are closed once both buffers
            // exist.
            vstream.Close();
            istream.Close();

            string shader = "SimpleRendering.fx";
            // The effect file is compiled from source at load time with the fx_5_0 profile. A
            // level above 0 selects the specular variant.
            if (Options.ShaderQualityLevel > 0)
                shader = "SpecRendering.fx";
            var bytecode = ShaderBytecode.CompileFromFile(shader, "fx_5_0",
                SlimDX.D3DCompiler.ShaderFlags.None, EffectFlags.None);
            effect = new Effect(device, bytecode);
            // Only technique 0 and pass 0 are used.
            effectTechnique = effect.GetTechniqueByIndex(0);
            effectPass = effectTechnique.GetPassByIndex(0);
            // These lookups depend on the effect file declaring variables with exactly these
            // names.
            transformWorldVariable = effect.GetVariableByName("World").AsMatrix();
            transformWorldITVariable = effect.GetVariableByName("WorldInverseTranspose").AsMatrix();
            transformViewVariable = effect.GetVariableByName("View").AsMatrix();
            transformProjVariable = effect.GetVariableByName("Projection").AsMatrix();
            diffuseColorVariable = effect.GetVariableByName("DiffuseColor").AsVector();
            camPosVariable = effect.GetVariableByName("CamPos").AsVector();

            // Each vertex is read as two float4 values, position at byte 0 and normal at byte 16,
            // so Vertex must be laid out the same way.
            InputElement[] elements = new[]{
                new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
                new InputElement("NORMAL", 0, Format.R32G32B32A32_Float, 16, 0)    
            };
            // The layout is checked against the input signature of the pass that Render applies.
            vertexLayout = new InputLayout(device, effectPass.Description.Signature, elements);

        }

        /// <summary>
        /// Appends a cube spanning -1..1 on each axis. Each face has its own 4 vertices so that it
        /// carries a flat normal, which makes 24 vertices and 36 indices.
        /// </summary>
        void createModelCube(List<Vertex> listVertices, List<short> listIndices, List<short> modelOffset, List<short> modelOffsetIndices)
        {
            
            short modelOffsetIdx = 0;
            short modelOffsetVtx = 0;
            // The offset lists hold running totals, so their maximum is the current end of the
            // shared lists; when they are empty, both bases are 0.
            if (modelOffsetIndices.Count > 0)
                modelOffsetIdx = modelOffsetIndices.Max();
            if (modelOffset.Count > 0)
                modelOffsetVtx = modelOffset.Max();



            // tv swaps y and z, so a face listed with normal tv(0,-1,0) ends up with normal
            // (0,0,-1).
            Vertex[] vertices = new Vertex[] {
		    // bottom
            new Vertex(tv(-1, -1, -1), tv(0, -1, 0)),
			new Vertex(tv(1, -1, -1), tv(0, -1, 0)),
			new Vertex(tv(1, -1, 1),  tv(0, -1, 0)),
			new Vertex(tv(-1, -1, 1),  tv(0, -1, 0)),

			// top
            new Vertex(tv(-1, 1, -1), tv(0, 1, 0)),
			new Vertex(tv(1, 1, -1), tv(0, 1, 0)),
			new Vertex(tv(1, 1, 1), tv(0, 1, 0)),
			new Vertex(tv(-1, 1, 1), tv(0, 1, 0)),

			//right
			new Vertex(tv(1, -1, -1), tv(1, 0, 0)),
			new Vertex(tv(1, 1, -1), tv(1, 0, 0)),
			new Vertex(tv(1, 1, 1), tv(1, 0, 0)),
			new Vertex(tv(1, -1, 1),  tv(1, 0, 0)),

			//left
			new Vertex(tv(-1, -1, -1), tv(-1, 0, 0)),
			new Vertex(tv(-1, 1, -1), tv(-1, 0, 0)),
			new Vertex(tv(-1, 1, 1), tv(-1, 0, 0)),
			new Vertex(tv(-1, -1, 1), tv(-1, 0, 0)),

			//back
			new Vertex(tv(-1, -1, 1),  tv(0, 0, 1)),
			new Vertex(tv(1, -1, 1),  tv(0, 0, 1)),
			new Vertex(tv(1, 1, 1), tv(0, 0, 1)),
			new Vertex(tv(-1, 1, 1), tv(0, 0, 1)),

			// front
			new Vertex(tv(-1, -1, -1),  tv(0, 0, -1)),
			new Vertex(tv(1, -1, -1),  tv(0, 0, -1)),
			new Vertex(tv(1, 1, -1), tv(0, 0, -1)),
			new Vertex(tv(-1, 1, -1), tv(0, 0, -1))
		};

            // Two triangles per face, with indices local to the 24 vertices above.
            short[] indices = new short[] {
			// bottom
			0,2,1,
			0,3,2,

			// top
			5,7,4,
			5,6,7,

			// right
			9,8,10,
			8,11,10,

			// left
			12,13,15,
			15,13,14,

			// back
			16,18,17,
			16,19,18,

			// front
			20,21,23,
			21,22,23
		};

            // we need to offset each model so that the vertex indices are local to it
            for (int i = 0; i < indices.Length; i++)
            {
                // Shifting by the vertex base makes the indices point into the shared list.
                // Because the cube comes first, the base is 0 here.
                indices[i] += modelOffsetVtx;
            }

            listVertices.AddRange(vertices);
            listIndices.AddRange(indices);
            // Records the running end counts. After the cube alone they are 24 vertices and 36
            // indices.
            modelOffset.Add((short)(modelOffsetVtx + vertices.Length));
            modelOffsetIndices.Add((short)(modelOffsetIdx + indices.Length));
        }

        /// <summary>
        /// Builds a unit icosphere by subdividing an icosahedron, then appends it after the models
        /// already in the lists.
        /// </summary>
        void createModelSphere(List<Vertex> listVertices, List<short> listIndices, List<short> modelOffset, List<short> modelOffsetIndices)
        {
            // The level is clamped to 0..3. Level 3 gives 1272 vertices and 3840 indices, which
            // stays within the range of short indices.
            int recursionLevel = Options.LevelOfDetail;
            if (recursionLevel < 0)
                recursionLevel = 0;
            if (recursionLevel > 3)
                recursionLevel = 3; // more than 3 gets ridiculous
            short modelOffsetIdx = 0;
            short modelOffsetVtx = 0;
            if (modelOffsetIndices.Count > 0)
                modelOffsetIdx = modelOffsetIndices.Max();
            if (modelOffset.Count > 0)
                modelOffsetVtx = modelOffset.Max();

            // t1² + t2² = 2/(5+√5) + 2/(5-√5) = 20/20 = 1, so every vertex below lies on the unit
            // sphere (t1 ≈ 0.526, t2 ≈ 0.851).
            float t1 = (float)Math.Sqrt(2d / (5 + Math.Sqrt(5)));
            float t2 = (float)Math.Sqrt(2d / (5 - Math.Sqrt(5)));

            // The 12 icosahedron vertices are cyclic permutations of (±t1, 0, ±t2).
            List<Vector3> listVertex3D = new List<Vector3> { 
			new Vector3( -t1, 0 , t2),
			new Vector3(  t1, 0 , t2),
			new Vector3( -t1, 0 , -t2),
			new Vector3(  t1, 0 , -t2),
			new Vector3( 0 , t2, t1),
			new Vector3( 0 , t2, -t1),
			new Vector3( 0 , -t2, t1),
			new Vector3( 0 , -t2 , -t1),
			new Vector3(t2,t1,0),
			new Vector3(-t2,t1,0),
			new Vector3(t2,-t1,0),
			new Vector3(-t2,-t1,0),
			};

            // These are the 20 faces, as indices into the vertex list above.
            List<triangle> listTriangles = new List<triangle> { 
			new triangle( 1 , 4,  0 ),
			new triangle( 4 , 9 , 0 ),
			new triangle( 4 , 5 , 9 ),
			new triangle( 8 , 5 , 4 ),
			new triangle( 1 , 8 , 4 ),
			new triangle( 1 , 10 , 8),
			new triangle( 10 , 3 , 8),
			new triangle( 8 , 3 , 5 ),
			new triangle( 3 , 2 , 5 ),
			new triangle( 3 , 7 , 2 ),
			new triangle( 3 , 10 , 7),
			new triangle( 10 , 6 , 7),
			new triangle( 6 , 11 , 7),
			new triangle( 6 , 0 , 11),
			new triangle( 6 , 1 , 0 ),
			new triangle( 10 , 1 , 6 ),
			new triangle( 11 , 0,  9 ),
			new triangle( 2  ,11 , 9 ),
			new triangle( 5 ,  2 , 9 ),
			new triangle( 11,  2 , 7 )
			};
            
            // Each pass splits every triangle into four: 20, 80, 320, then 1280 triangles.
            for (int i = 0; i < recursionLevel; i++)
            {
                subdivideTesselation(ref listVertex3D, ref listTriangles);
            }

            // transform to vertex
            List<Vertex> listVertices3D = new List<Vertex>();
            for (int i = 0; i < listVertex3D.Count; i++)
                listVertices3D.Add(new Vertex(listVertex3D[i], Vector3.Normalize(listVertex3D[i])));
            
            short[] indices = new short[3 * listTriangles.Count];
            for (int i = 0; i < listTriangles.Count; i++)
            {
                indices[i * 3] = listTriangles[i].a;
                indices[i * 3 + 1] = listTriangles[i].b;
                indices[i * 3 + 2] = listTriangles[i].c;
            }

            Vertex[] vertices = listVertices3D.ToArray();
            for (int i = 0; i < indices.Length; i++)
            {
                // After the cube the vertex base is 24, so the sphere's local index 0 becomes 24.
                indices[i] += modelOffsetVtx;
            }
            listVertices.AddRange(vertices);
            listIndices.AddRange(indices);
            // With a cube and a level 2 sphere the totals become modelOffset [24, 336] and
            // modelOffsetIndices [36, 996].
            modelOffset.Add((short)(modelOffsetVtx + vertices.Length));
            modelOffsetIndices.Add((short)(modelOffsetIdx + indices.Length));
        }

        /// <summary>
        /// The normalized sum of two unit vectors is the arc midpoint, which lifts an edge midpoint
        /// onto the sphere.
        /// </summary>
        private Vector3 normalizedAdd(Vector3 a, Vector3 b)
        {
            return Vector3.Normalize(new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z));
        }

        /// <summary>
        /// The old vertices are copied first so that the corner indices stay valid. Each triangle
        /// appends its own three midpoints without sharing them with its neighbours, which adds 3
        /// vertices per old triangle. The four new triangles keep the winding of their parent.
        /// </summary>
        private void subdivideTesselation(ref List<Vector3> icosahedron, ref List<triangle> triangles)
        {
            List<Vector3> newVertices = new List<Vector3>(icosahedron);
            List<triangle> newTriangles = new List<triangle>();

            for (int i = 0; i < triangles.Count; i++)
            {
                triangle t = triangles[i];
                Vector3 vA = icosahedron[t.a];
                Vector3 vB = icosahedron[t.b];
                Vector3 vC = icosahedron[t.c];
                Vector3 vAB = normalizedAdd(vA, vB);
                Vector3 vAC = normalizedAdd(vA, vC);
                Vector3 vBC = normalizedAdd(vB, vC);
                int newIdxStart = newVertices.Count;
                newVertices.Add(vAB);
                newVertices.Add(vAC);
                newVertices.Add(vBC);
                short ptAB = (short)(newIdxStart);
                short ptAC = (short)(newIdxStart + 1);
                short ptBC = (short)(newIdxStart + 2);
                newTriangles.Add(new triangle(t.a, ptAB, ptAC));
                newTriangles.Add(new triangle(ptAB, t.b, ptBC));
                newTriangles.Add(new triangle(ptAC, ptAB, ptBC));
                newTriangles.Add(new triangle(ptAC, ptBC, t.c));
            }
            // Both lists are replaced through ref, so the caller sees the refined mesh.
            icosahedron = newVertices;
            triangles = newTriangles;
        }


        #endregion

        #region Send Draw Commands

        /// <summary>
        /// Renders a model into the texture with a specific transformation and color
        /// </summary>
        public void Render(short model, Matrix world, Color4 col)
        {

            // The entry for this model is its index end, and the one before it is its start. For
            // the sphere above that is 996 - 36 = 960 indices from 36. The base vertex stays 0
            // because the indices were already shifted when the models were built.
            int iStart = modelOffsetIndices[model];
            int iPrev;
            if (model > 0)
                iPrev = modelOffsetIndices[model - 1];
            else
                iPrev = 0;
            
            // Normals need the inverse transpose so that they stay perpendicular under non-uniform
            // scaling, such as the thin axis bars.
            Matrix worldInvTranspose = Matrix.Transpose(Matrix.Invert(world));
            transformWorldVariable.SetMatrix(world);
            transformWorldITVariable.SetMatrix(worldInvTranspose);
            diffuseColorVariable.Set(col);
            // Apply pushes the values set above to the pipeline, so it must follow them and
            // precede the draw.
            effectPass.Apply(context);
            context.DrawIndexed(iStart - iPrev, iPrev, 0);
        }

        #endregion
        
		/// <summary>
        /// Destroys resources which are not managed by the garbage collector.
        /// </summary>
        private void DestroyD3D()
        {
            disposeD3D();
        }

        /// <summary>
        /// Converts to a float vector with y and z swapped. Camera positions, targets and cube
        /// coordinates pass through it.
        /// </summary>
        private Vector3 tv(double x, double y, double z)
        {
            return new Vector3((float)x, (float)z, (float)y);
        }

        private void safeDispose(IDisposable d)
        {
            // A null check lets this run for views and buffers that were never created, as on the
            // first frame.
            if (d != null)
                d.Dispose();

            d = null;
        }

        #region Rendering

        private int numVertices = 0;
        private int numIndices = 0;
        /// <summary>
        /// Running totals of vertices per model: entry 0 is the cube, entry 1 the sphere.
        /// </summary>
        private List<short> modelOffset = new List<short>();
        /// <summary>
        /// Running totals of indices per model, used by Render to find each model's index range.
        /// </summary>
        private List<short> modelOffsetIndices = new List<short>();

        /// <summary>
        /// Main entry point for 3D rendering. Call this function to instruct the scene object to produce a new frame at the current
        /// scene settings including the position of the atoms (SceneDataItems).
        /// </summary>
        public void RenderD3D(IntPtr pDX11TextureShared)
        {
            // The shared surface pointer is recorded for each frame, and the target view is
            // rebuilt around it; the previous frame's views are released first.
            m_pDX11SurfacePreviousNoRef = pDX11TextureShared;

            safeDispose(sampleRenderView);
            safeDispose(sampleDepthView);
            // The wrapper is needed only to create the view over the shared texture, so it is
            // disposed right after.
            using (Texture2D sampleRenderTexture = Texture2D.FromPointer(pDX11TextureShared))
                sampleRenderView = new RenderTargetView(device, sampleRenderTexture);
            // A depth view is built over the same depth texture each frame, so that texture must
            // match the window size set in InitD3D.
            sampleDepthView = new DepthStencilView(device, depthTexture);

            // create query to make sure all operations are finished
            Query query = new Query(device, new QueryDescription { Type = QueryType.Event, Flags = QueryFlags.None });

            context.Begin(query);

            context.OutputMerger.SetTargets(sampleDepthView, sampleRenderView);
            context.Rasterizer.SetViewports(new Viewport(0, 0, WindowWidth, WindowHeight));

            // Depth is cleared to 1.0, the far plane, so any drawn fragment is nearer.
            context.ClearDepthStencilView(sampleDepthView, DepthStencilClearFlags.Depth, 1.0f, 0);
            context.ClearRenderTargetView(sampleRenderView, Options.Background);


            // Set view parameters
            Matrix View = Matrix.LookAtLH(tv(Options.CamPos[0], Options.CamPos[1], Options.CamPos[2]), tv(Options.LookVec[0], Options.LookVec[1], Options.LookVec[2]),
                tv(0, 0, 1));

            Matrix Proj;
            if (Options.IsOrthogonalProjection)
            {
                // The orthographic view height is the camera's distance from the origin. For a
                // camera at (0,20,0) in a 1024×768 window the view is 20 high and about 26.7 wide,
                // with depth from 0.1 to 200.
                double dist = 0;
                for (int i = 0; i < 3; i++)
                {
                    double d=Options.CamPos[i];
                    dist += d * d;
                }
                dist = Math.Sqrt(dist);
                double ratio = (double)this.WindowWidth / (double)this.WindowHeight;
                Proj = Matrix.OrthoLH((float)(dist * ratio), (float)dist, 0.1f, 200.0f);
            }
            else
                Proj = Matrix.PerspectiveFovLH((float)Math.PI / 2.0f, (float)this.WindowWidth / (float)this.WindowHeight, 0.1f, 200.0f);
            transformViewVariable.SetMatrix(View);
            transformProjVariable.SetMatrix(Proj);

            Matrix smallWorld = Matrix.Translation(tv(0, 0, 0));
            camPosVariable.Set(tv(Options.CamPos[0], Options.CamPos[1], Options.CamPos[2]));

            // Graphics pipeline setup and invocation
            context.InputAssembler.InputLayout = vertexLayout;
            context.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
            // 16-bit indices match the short arrays built in LoadScene.
            context.InputAssembler.SetIndexBuffer(indexBuffer, SlimDX.DXGI.Format.R16_UInt, 0);
            context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertexBuffer, Marshal.SizeOf(typeof(Vertex)), 0));

            // Render coordinate axes if enabled
            if (Options.ShowCoordinates)
            {
                // The cube spans -1..1, so scaling by 5 and moving by 5 gives a bar from 0 to 10.
                // The bars are red along X, green along Z and blue along Y, each 0.1 thick.
                smallWorld = Matrix.Scaling(5.0f, 0.05f, 0.05f) * Matrix.Translation(5, 0, 0);
                Render(0, smallWorld, new Color4(1, 0, 0));
                smallWorld = Matrix.Scaling(0.05f, 0.05f, 5.0f) * Matrix.Translation(0, 0, 5);
                Render(0, smallWorld, new Color4(0, 1, 0));
                smallWorld = Matrix.Scaling(0.05f, 5.0f, 0.05f) * Matrix.Translation(0, 5, 0);
                Render(0, smallWorld, new Color4(0, 0, 1));
            }

            // Render particles
            for (int i = 0; i < Items.Count; i++)
            {
                SceneDataItem atom = Items[i];
                // atom.species indexes Species, so every item needs a valid species entry.
                Species species = Species[atom.species];
                // The unit sphere scaled by the species radius gives a sphere of exactly that
                // radius, centred at the atom.
                smallWorld = Matrix.Scaling(species.Radius, species.Radius, species.Radius) * Matrix.Translation(atom.X, atom.Y, atom.Z);
                Render(1, smallWorld, species.Color);
            }

            // Flushing and then blocking on the query means the frame is complete in the shared
            // texture before this method returns.
            context.Flush();

            context.End(query);
            // wait for all operations to finish
            while (!context.GetData<bool>(query)) ;
            query.Dispose();

        }

        private float inRange(float p)
        {
            // Clamps to [0,1]: 1.5 gives 1 and -0.2 gives 0.
            if (p > 1) return 1;
            else if (p < 0) return 0;
            else return p;
        }
        #endregion
    }
}
