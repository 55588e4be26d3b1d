namespace View3DStructures
{
    /// <summary>
    /// An import filter: reads a data file and fills a ParticleData with its particles
    /// </summary>
    public interface IStructureDataImport
    {
        /// <summary>
        /// Name of the import filter
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Bounding box of the data read by ReadFile
        /// </summary>
        Box GetStructureBoundingBox();

        /// <summary>
        /// Adds the particles read by ReadFile to pd
        /// </summary>
        void UpdateParticleData(ParticleData pd);

        /// <summary>
        /// Reads the given file and returns the number of particles in it
        /// </summary>
        int ReadFile(string Filename);

        /// <summary>
        /// Dimension of the data read by ReadFile
        /// </summary>
        int GetDimensions();
    }
}
