// Plain stand-in for SlimDX (the Direct3D 11 renderer), which NuGet does not serve here and whose
// Direct3D does not exist on Linux. It holds only the types and members that the program calls.
// The Direct3D objects accept the calls and draw nothing; the maths the scene computes with
// (Vector3, Matrix, Color4) is done for real, the Direct3D way: row vectors, left-handed.
using System;
using System.IO;

namespace SlimDX
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Normalize(Vector3 v)
        {
            float length = (float)Math.Sqrt(Dot(v, v));
            return length == 0 ? v : new Vector3(v.X / length, v.Y / length, v.Z / length);
        }

        /// <summary>
        /// Internal in this stub, while SlimDX's Vector3.Dot and Vector3.Cross are public, so code
        /// outside this assembly cannot call them.
        /// </summary>
        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
    }

    /// <summary>
    /// Colour with components from 0 to 1.
    /// </summary>
    public struct Color4
    {
        public float Alpha;
        public float Red;
        public float Green;
        public float Blue;

        /// <summary>
        /// An opaque colour.
        /// </summary>
        public Color4(float red, float green, float blue)
            : this(1f, red, green, blue)
        {
        }

        /// <summary>
        /// Alpha comes first.
        /// </summary>
        public Color4(float alpha, float red, float green, float blue)
        {
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public static bool operator ==(Color4 a, Color4 b)
        {
            return a.Alpha == b.Alpha && a.Red == b.Red && a.Green == b.Green && a.Blue == b.Blue;
        }

        public static bool operator !=(Color4 a, Color4 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color4 && this == (Color4)obj;
        }

        public override int GetHashCode()
        {
            return Alpha.GetHashCode() ^ Red.GetHashCode() ^ Green.GetHashCode() ^ Blue.GetHashCode();
        }
    }

    /// <summary>
    /// 4x4 matrix; a point is a row vector multiplied from the left.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// Private in this stub; SlimDX's Matrix offers this row-and-column indexer publicly.
        /// </summary>
        private float this[int row, int column]
        {
            get
            {
                switch (4 * row + column)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
                }
            }
            set
            {
                switch (4 * row + column)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
                }
            }
        }

        public static Matrix Translation(Vector3 v)
        {
            return Translation(v.X, v.Y, v.Z);
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Scaling(1, 1, 1);
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            Vector3 zAxis = Vector3.Normalize(new Vector3(target.X - eye.X, target.Y - eye.Y, target.Z - eye.Z));
            Vector3 xAxis = Vector3.Normalize(Vector3.Cross(up, zAxis));
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return new Matrix
            {
                M11 = xAxis.X, M12 = yAxis.X, M13 = zAxis.X,
                M21 = xAxis.Y, M22 = yAxis.Y, M23 = zAxis.Y,
                M31 = xAxis.Z, M32 = yAxis.Z, M33 = zAxis.Z,
                M41 = -Vector3.Dot(xAxis, eye), M42 = -Vector3.Dot(yAxis, eye), M43 = -Vector3.Dot(zAxis, eye), M44 = 1
            };
        }

        public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
        {
            float yScale = (float)(1 / Math.Tan(fov / 2));
            return new Matrix
            {
                M11 = yScale / aspect,
                M22 = yScale,
                M33 = zfar / (zfar - znear), M34 = 1,
                M43 = -znear * zfar / (zfar - znear)
            };
        }

        public static Matrix OrthoLH(float width, float height, float znear, float zfar)
        {
            return new Matrix
            {
                M11 = 2 / width,
                M22 = 2 / height,
                M33 = 1 / (zfar - znear),
                M43 = znear / (znear - zfar), M44 = 1
            };
        }

        public static Matrix Transpose(Matrix m)
        {
            Matrix t = new Matrix();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    t[i, j] = m[j, i];
            return t;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting; a singular matrix gives NaN values.
        /// </summary>
        public static Matrix Invert(Matrix m)
        {
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    a[i, j] = m[i, j];
                a[i, 4 + i] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                for (int j = 0; j < 8; j++)
                {
                    double swap = a[c, j];
                    a[c, j] = a[pivot, j];
                    a[pivot, j] = swap;
                }
                double p = a[c, c];
                for (int j = 0; j < 8; j++)
                    a[c, j] /= p;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    for (int j = 0; j < 8; j++)
                        a[r, j] -= f * a[c, j];
                }
            }
            Matrix inverse = new Matrix();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    inverse[i, j] = (float)a[i, 4 + j];
            return inverse;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix product = new Matrix();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        product[i, j] += a[i, k] * b[k, j];
            return product;
        }
    }

    /// <summary>
    /// Empty in this stub; SlimDX's BoundingBox holds Minimum and Maximum corners.
    /// </summary>
    public struct BoundingBox
    {
    }

    /// <summary>
    /// Holds nothing: the stand-in device keeps no data.
    /// </summary>
    public class DataStream
    {
        public DataStream(long sizeInBytes, bool canRead, bool canWrite)
        {
        }

        public long Position { get; set; }

        /// <summary>
        /// Discards the data and leaves Position where it was; SlimDX copies the elements into the
        /// stream and moves Position past them.
        /// </summary>
        public void WriteRange<T>(T[] data) where T : struct
        {
        }

        public void Close()
        {
        }
    }
}

namespace SlimDX.DXGI
{
    public enum Format
    {
        R32G32B32A32_Float,
        R16_UInt,
        B8G8R8A8_UNorm,
        D32_Float_S8X24_UInt,
    }

    public struct SampleDescription
    {
        public int Count;
        public int Quality;

        public SampleDescription(int count, int quality)
        {
            Count = count;
            Quality = quality;
        }
    }
}

namespace SlimDX.D3DCompiler
{
    public enum ShaderFlags { None }

    public enum EffectFlags { None }

    public class ShaderSignature
    {
    }

    public class ShaderBytecode
    {
        internal string Source;

        /// <summary>
        /// Reads the file, so a missing effect file fails as it does with Direct3D; nothing is
        /// compiled.
        /// </summary>
        public static ShaderBytecode CompileFromFile(string fileName, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags)
        {
            return new ShaderBytecode { Source = File.ReadAllText(fileName) };
        }
    }
}

namespace SlimDX.Windows
{
}

namespace SlimDX.Direct3D11
{
    using SlimDX.D3DCompiler;
    using SlimDX.DXGI;

    public enum DriverType { Hardware }

    public enum DeviceCreationFlags { BgraSupport }

    public enum FeatureLevel { Level_10_0 }

    public enum BindFlags { VertexBuffer, IndexBuffer, DepthStencil }

    public enum ResourceUsage { Default }

    public enum ResourceOptionFlags { None }

    public enum CpuAccessFlags { None }

    public enum PrimitiveTopology { TriangleList }

    public enum DepthStencilClearFlags { Depth }

    public enum QueryType { Event }

    public enum QueryFlags { None }

    /// <summary>
    /// Base of the stand-in's Direct3D objects: they hold nothing to release.
    /// </summary>
    public class DeviceChild : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Device : DeviceChild
    {
        /// <summary>
        /// Ignores its arguments and never fails; SlimDX creates a Direct3D 11 device here and
        /// throws when none can be made.
        /// </summary>
        public Device(DriverType driverType, DeviceCreationFlags flags, FeatureLevel featureLevel)
        {
            ImmediateContext = new DeviceContext();
        }

        public DeviceContext ImmediateContext { get; private set; }

        public IntPtr ComPointer
        {
            // Always zero in this stub; SlimDX returns the native interface pointer of the device.
            get { return IntPtr.Zero; }
        }

        /// <summary>
        /// There is no Direct3D 11 behind the stand-in, so no feature level can be read.
        /// </summary>
        public static FeatureLevel GetSupportedFeatureLevel()
        {
            throw new NotSupportedException("Direct3D 11 is not available (SlimDX stand-in)");
        }

        public int CheckMultisampleQualityLevels(Format format, int sampleCount)
        {
            // Always 0 in this stub, which Direct3D uses to mean the sample count is not supported
            // for that format; SlimDX asks the device for the real count.
            return 0;
        }
    }

    public struct Viewport
    {
        /// <summary>
        /// Keeps none of the four values in this stub; SlimDX stores them as X, Y, Width and
        /// Height.
        /// </summary>
        public Viewport(float x, float y, float width, float height)
        {
        }
    }

    public struct Texture2DDescription
    {
        public BindFlags BindFlags { get; set; }
        public Format Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MipLevels { get; set; }
        public SampleDescription SampleDescription { get; set; }
        public ResourceUsage Usage { get; set; }
        public ResourceOptionFlags OptionFlags { get; set; }
        public CpuAccessFlags CpuAccessFlags { get; set; }
        public int ArraySize { get; set; }
    }

    public struct BufferDescription
    {
        public BindFlags BindFlags { get; set; }
        public CpuAccessFlags CpuAccessFlags { get; set; }
        public ResourceOptionFlags OptionFlags { get; set; }
        public int SizeInBytes { get; set; }
        public ResourceUsage Usage { get; set; }
    }

    public struct QueryDescription
    {
        public QueryType Type { get; set; }
        public QueryFlags Flags { get; set; }
    }

    public class Resource : DeviceChild
    {
    }

    public class Texture2D : Resource
    {
        public Texture2D(Device device, Texture2DDescription description)
        {
        }

        private Texture2D()
        {
        }

        /// <summary>
        /// Ignores the pointer and returns an empty texture; SlimDX wraps the Direct3D texture that
        /// the pointer refers to.
        /// </summary>
        public static Texture2D FromPointer(IntPtr pointer)
        {
            return new Texture2D();
        }
    }

    public class Buffer : Resource
    {
        public Buffer(Device device, DataStream data, BufferDescription description)
        {
        }
    }

    public class RenderTargetView : DeviceChild
    {
        public RenderTargetView(Device device, Resource resource)
        {
        }
    }

    public class DepthStencilView : DeviceChild
    {
        public DepthStencilView(Device device, Resource resource)
        {
        }
    }

    public class Query : DeviceChild
    {
        public Query(Device device, QueryDescription description)
        {
        }
    }

    public class InputLayout : DeviceChild
    {
        public InputLayout(Device device, ShaderSignature signature, InputElement[] elements)
        {
        }
    }

    public struct InputElement
    {
        public InputElement(string name, int index, Format format, int offset, int slot)
        {
        }
    }

    public struct VertexBufferBinding
    {
        public VertexBufferBinding(Buffer buffer, int stride, int offset)
        {
        }
    }

    public class OutputMergerWrapper
    {
        public void SetTargets(DepthStencilView depthStencilView, RenderTargetView renderTargetView)
        {
        }
    }

    public class RasterizerWrapper
    {
        public void SetViewports(Viewport viewport)
        {
        }
    }

    public class InputAssemblerWrapper
    {
        public InputLayout InputLayout { get; set; }

        public PrimitiveTopology PrimitiveTopology { get; set; }

        public void SetIndexBuffer(Buffer indexBuffer, Format format, int offset)
        {
        }

        public void SetVertexBuffers(int slot, VertexBufferBinding binding)
        {
        }
    }

    public class DeviceContext : DeviceChild
    {
        public readonly OutputMergerWrapper OutputMerger = new OutputMergerWrapper();
        public readonly RasterizerWrapper Rasterizer = new RasterizerWrapper();
        public readonly InputAssemblerWrapper InputAssembler = new InputAssemblerWrapper();

        public void ClearDepthStencilView(DepthStencilView view, DepthStencilClearFlags flags, float depth, byte stencil)
        {
        }

        public void ClearRenderTargetView(RenderTargetView view, Color4 color)
        {
        }

        /// <summary>
        /// Draws nothing in this stub; in SlimDX this issues the indexed draw call to the device.
        /// </summary>
        public void DrawIndexed(int indexCount, int startIndexLocation, int baseVertexLocation)
        {
        }

        public void Begin(Query query)
        {
        }

        public void End(Query query)
        {
        }

        public void Flush()
        {
        }

        /// <summary>
        /// Nothing is pending, so a query is always done: GetData&lt;bool&gt; answers true.
        /// </summary>
        public T GetData<T>(Query query) where T : struct
        {
            return (T)(object)true;
        }
    }

    public class Effect : DeviceChild
    {
        public Effect(Device device, ShaderBytecode bytecode)
        {
        }

        public EffectTechnique GetTechniqueByIndex(int index)
        {
            return new EffectTechnique();
        }

        public EffectVariable GetVariableByName(string name)
        {
            // Any name gives a fresh variable in this stub; Direct3D returns an invalid variable
            // for a name the effect does not declare.
            return new EffectVariable();
        }
    }

    public class EffectTechnique
    {
        public EffectPass GetPassByIndex(int index)
        {
            return new EffectPass();
        }
    }

    public struct EffectPassDescription
    {
        public ShaderSignature Signature { get; set; }
    }

    public class EffectPass
    {
        public EffectPassDescription Description
        {
            get { return new EffectPassDescription { Signature = new ShaderSignature() }; }
        }

        public void Apply(DeviceContext context)
        {
        }
    }

    public class EffectVariable
    {
        public EffectMatrixVariable AsMatrix()
        {
            return new EffectMatrixVariable();
        }

        public EffectVectorVariable AsVector()
        {
            return new EffectVectorVariable();
        }
    }

    public class EffectMatrixVariable : EffectVariable
    {
        /// <summary>
        /// Ignores the matrix in this stub; SlimDX writes it into the effect variable.
        /// </summary>
        public void SetMatrix(Matrix matrix)
        {
        }
    }

    public class EffectVectorVariable : EffectVariable
    {
        public void Set(Color4 value)
        {
        }

        public void Set(Vector3 value)
        {
        }
    }
}
