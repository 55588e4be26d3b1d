namespace View3DStructures
{
    /// <summary>
    /// Plain data holder for one particle of the scene; species indexes Scene.Species.
    /// </summary>
    public class SceneDataItem
    {
        public float X;
        public float Y;
        public float Z;

        public byte species;
    }
}
