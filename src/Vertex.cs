using System.Runtime.InteropServices;
using SlimDX;

namespace View3DStructures
{
    /// <summary>
    /// Vertex of the scene's models, laid out as the input layout of LoadScene reads it:
    /// POSITION as four floats at offset 0, NORMAL as four floats at offset 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct Vertex
    {
        public Vector3 Position;
        public float PositionW;
        public Vector3 Normal;
        public float NormalW;

        public Vertex(Vector3 position, Vector3 normal)
        {
            Position = position;
            PositionW = 1;
            Normal = normal;
            NormalW = 0;
        }
    }
}
