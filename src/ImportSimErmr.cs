/*
 * Loads particles from a binary file into flat arrays and later copies them into a ParticleData.
 * The file holds a marker byte, a version byte, an Int32 count, an Int32 dimension, one skipped
 * Int32, the box's upper corner, all positions, then a species byte and description double per
 * particle. ReadFile must run before UpdateParticleData; otherwise the count is zero and nothing
 * is added. Until a file is read, GetDimensions returns 3 and the box has zero extent.
 */
using System;
using System.IO;

namespace View3DStructures
{
    public class ImportSimErmr : IStructureDataImport
    {
        #region IImportStructure Members

        public string Name { get { return "Sim Ermr"; } }

        // Get simulation box bounding box from file:
        public Box GetStructureBoundingBox()
        {
            return box;
        }

        // Update ParticleData from data file.
        // Since we know the format of the file, the following is sufficient:
        public void UpdateParticleData(ParticleData pd)
        {
            // One buffer is refilled for each particle.
            double[] temppos = new double[dim];
            for (int i = 0; i < numparticles; i++)
            {
                // BlockCopy offsets are in bytes; with dim 3, particle 2 starts at byte 2*3*8 = 48
                // and 24 bytes are copied.
                Buffer.BlockCopy(position, i * dim * sizeof(double), temppos, 0, dim * sizeof(double));
                pd.AddParticle(temppos, species[i], description[i]);
            }
        }

        // Read particle data from the given file:
        public int ReadFile(string Filename)
        {

            using (BinaryReader bin = new BinaryReader(File.OpenRead(Filename)))
            {
                // Any other marker or version aborts with an exception; the using block still
                // disposes the reader.
                if (bin.ReadByte() != 121)
                    throw new Exception("file mismatch");
                if (bin.ReadByte() != 2)
                    throw new Exception("file version mismatch");

                numparticles = bin.ReadInt32();
                dim = bin.ReadInt32();

                // Read and discarded to keep the stream aligned with the box values that follow.
                bin.ReadInt32();


                box = new Box(dim);

                for (int i = 0; i < dim; i++)
                {
                    // The lower corner is fixed at zero; only the upper corner is stored in the
                    // file.
                    box.Min[i] = 0;
                    box.Max[i] = bin.ReadDouble();
                }
                position = new double[numparticles * dim];
                // Positions are stored interleaved per particle: x0, y0, z0, x1, and so on.
                for (int i = 0; i < numparticles * dim; i++)
                {
                    position[i] = bin.ReadDouble();
                }
                species = new Byte[numparticles];
                description = new double[numparticles];
                // Species and description alternate, nine bytes per particle.
                for (int i = 0; i < numparticles; i++)
                {
                    species[i] = bin.ReadByte();
                    description[i] = bin.ReadDouble();
                }

            }

            return numparticles;
        }

        #endregion


        #region IStructureDataImport Members

        public int GetDimensions()
        {
            return dim;
        }

        #endregion

        #region private members
        /// <summary>
        /// Returned by GetStructureBoundingBox before any file is read.
        /// </summary>
        private Box box = new Box() { Min = new double[] {0,0,0}, Max = new double[] {0,0,0}}; //Only initial value needed
        private double[] position;
        private Byte[] species;
        private double[] description;
        private int numparticles;
        private int dim = 3;
        #endregion
    }
}
