/*
 * Checks the binary Save and Open of ParticleData, and its neighbour search. The lattice helper
 * builds a cube of particles whose species and descriptions are derived from their coordinates.
 * One test saves such a cube, reopens it and compares it particle by particle and neighbour list
 * by neighbour list. Other tests check that saving over a longer file leaves no trailing bytes,
 * that Open rejects a corrupted header, and that neighbour lists are sorted by distance and reach
 * past the cells next to a particle.
 */
using System;
using System.IO;
using Xunit;

namespace View3DStructures.Tests
{
    public class ParticleDataTests
    {
        /// <summary>
        /// A 6x6x6 lattice of spacing 1 in a box from -0.5 to 5.5, built as File > Open builds its data.
        /// </summary>
        static ParticleData lattice(int size = 6)
        {
            // Three dimensions with 8 cells per dimension.
            ParticleData pd = new ParticleData(3, 8);
            for (int d = 0; d < 3; d++)
                pd.BoundaryBox.SetMinMax(d, -0.5, size - 0.5);
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                    for (int z = 0; z < size; z++)
                        pd.AddParticle(new double[] { x, y, z }, (byte)(x % 2), x + y + z);
            return pd;
        }

        [Fact]
        public void OpenGivesTheSavedParticlesBoxAndNeighbours()
        {
            ParticleData saved = lattice();
            saved.NextNeighbors = 7;
            string file = Path.GetTempFileName();
            saved.Save(file);

            ParticleData pd = new ParticleData(3, 8);
            pd.Open(file);
            // Both sides use 7 neighbours so that their lists can be compared.
            pd.NextNeighbors = 7;

            Assert.Equal(saved.Count, pd.Count);
            for (int n = 0; n < pd.Count; n++)
            {
                Particle3D a = saved.GetParticle(n), b = pd.GetParticle(n);
                Assert.Equal(new[] { a.X, a.Y, a.Z, a.Species, a.Description }, new[] { b.X, b.Y, b.Z, b.Species, b.Description });
                // Equal neighbour lists show that the reopened particles give the same search
                // results.
                Assert.Equal(saved.GetNextNeighbors(n), pd.GetNextNeighbors(n));
            }
            Assert.Equal(-0.5, pd.BoundaryBox.GetMin(1));
            Assert.Equal(5.5, pd.BoundaryBox.GetMax(2));
            File.Delete(file);
        }

        [Fact]
        public void SaveOverALongerFileGivesTheBytesOfAFreshSave()
        {
            string fresh = Path.GetTempFileName(), over = Path.GetTempFileName();
            ParticleData small = lattice(2);
            small.Save(fresh);
            lattice().Save(over);

            // The 6x6x6 file is longer than the 2x2x2 one, so any bytes left over from it would
            // make the comparison fail.
            small.Save(over);

            Assert.Equal(File.ReadAllBytes(fresh), File.ReadAllBytes(over));
            File.Delete(fresh);
            File.Delete(over);
        }

        [Fact]
        public void OpenRejectsAWrongFirstByteAndAHeaderClaimingMoreParticles()
        {
            string file = Path.GetTempFileName();
            lattice(2).Save(file);
            byte[] bytes = File.ReadAllBytes(file);

            // lattice(2) holds 8 particles.
            bytes[2] = 9; // 9 particles, the file holds 8
            File.WriteAllBytes(file, bytes);
            Assert.Equal("file size mismatch", Assert.Throws<Exception>(() => new ParticleData(3, 8).Open(file)).Message);

            // The count is still wrong, yet the message is "file mismatch", so the first byte is
            // checked before the size.
            bytes[0] = 0x79;
            File.WriteAllBytes(file, bytes);
            Assert.Equal("file mismatch", Assert.Throws<Exception>(() => new ParticleData(3, 8).Open(file)).Message);
            File.Delete(file);
        }

        [Fact]
        public void GetNextNeighborsSortsByDistanceAndSearchesBeyondTheBlock()
        {
            ParticleData pd = new ParticleData(3, 8);
            for (int d = 0; d < 3; d++)
                pd.BoundaryBox.SetMinMax(d, 0, 8);
            pd.AddParticle(new double[] { 0.5, 0.5, 0.5 }, 0);
            pd.AddParticle(new double[] { 1.5, 0.5, 0.5 }, 0);
            pd.AddParticle(new double[] { 7.5, 7.5, 7.5 }, 0); // far outside the 3x3x3 cells around particle 0
            pd.AddParticle(new double[] { 0.5, 1.2, 0.5 }, 0);
            pd.NextNeighbors = 4;

            // From particle 0 the distances are 0.7 to particle 3, 1 to particle 1 and about 12.1
            // to particle 2; the list starts with the particle itself and must reach particle 2,
            // far outside the neighbouring cells.
            Assert.Equal(new[] { 0, 3, 1, 2 }, pd.GetNextNeighbors(0));

            // the block holds enough particles, but a nearer one lies two cells away
            pd = new ParticleData(3, 8);
            for (int d = 0; d < 3; d++)
                pd.BoundaryBox.SetMinMax(d, 0, 8);
            pd.AddParticle(new double[] { 1.9, 0.5, 0.5 }, 0);
            pd.AddParticle(new double[] { 0.0, 0.5, 0.5 }, 0);
            pd.AddParticle(new double[] { 3.1, 0.5, 0.5 }, 0);
            pd.NextNeighbors = 2;
            // Particle 0 is in cell 1 along x; particle 1 in cell 0 is 1.9 away, while particle 2
            // in cell 3 is only 1.2 away.
            Assert.Equal(new[] { 0, 2 }, pd.GetNextNeighbors(0));
        }
    }
}
