using SlimDX;

namespace View3DStructures
{
    /// <summary>
    /// Plain data holder for how the particles of one species are drawn.
    /// </summary>
    public class Species
    {
        public Color4 Color;
        public float Radius;
    }
}
