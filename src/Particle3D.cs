namespace View3DStructures
{
    /// <summary>
    /// Plain data holder for one particle in three dimensions.
    /// </summary>
    public class Particle3D
    {
        public double X;
        public double Y;
        public double Z;

        public byte Species;

        public double Description;
    }
}
