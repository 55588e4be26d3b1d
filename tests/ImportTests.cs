/*
 * Checks the importers by running each one through the same read-then-fill sequence as the import
 * helper, then asserting on the particles, species, descriptions and box of the resulting
 * ParticleData. The text importer gets a temporary file with short and long lines. The binary
 * importer gets a file written byte by byte by writeSimErmr, and the demo importer gets no file at
 * all. Values that pass through the box-margin arithmetic are compared with Tolerance.
 */
using System;
using System.IO;
using Xunit;

namespace View3DStructures.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Reads the file and fills a ParticleData as MainWindow.importData does.
        /// </summary>
        static ParticleData import(IStructureDataImport importer, string filename)
        {
            // The importer must read the file before it can report a box or a dimension, so this
            // call comes first.
            int numParticles = importer.ReadFile(filename);
            Box bb = importer.GetStructureBoundingBox();
            int dimension = importer.GetDimensions();
            // The volume is the product of the box extents in each dimension; for the first
            // labcourse file these are 2.04, 6.06 and 8.08.
            double vol = 1;
            for (int n = 0; n < dimension; n++)
                vol *= (bb.GetMax(n) - bb.GetMin(n));
            // The density is particles per volume, and the cast truncates the optimal cell count
            // to an integer before it sizes the grid.
            int optCellsPerDimension = (int)ParticleDataUtilities.GetOptimalCellsPerDimension(numParticles / vol, vol, dimension, 12);
            ParticleData pd = new ParticleData(dimension, optCellsPerDimension);
            // The box is copied across before UpdateParticleData hands over the particles.
            for (int n = 0; n < dimension; n++)
                pd.BoundaryBox.SetMinMax(n, bb.GetMin(n), bb.GetMax(n));
            importer.UpdateParticleData(pd);
            return pd;
        }

        [Fact]
        public void ImportLabcourseSkipsShortLinesAndWidensTheBox()
        {
            string file = Path.GetTempFileName();
            // The line "7.5 8" has only two values and is skipped; the last line has a double
            // space and a fourth value, yet it still gives the particle (3, 4, -5).
            File.WriteAllText(file, "1 -2 3\n7.5 8\n3  4 -5 9\n");

            ParticleData pd = import(new ImportLabcourse(), file);

            Assert.Equal(2, pd.Count);
            Particle3D p = pd.GetParticle(1);
            Assert.Equal(new double[] { 3, 4, -5 }, new[] { p.X, p.Y, p.Z });
            // Each bound moves one percent away from zero: the minima 1, -2 and -5 become 0.99,
            // -2.02 and -5.05, and the maxima 3 and 4 become 3.03 and 4.04.
            Assert.Equal(new double[] { 0.99, -2.02, -5.05 }, new[] { pd.BoundaryBox.GetMin(0), pd.BoundaryBox.GetMin(1), pd.BoundaryBox.GetMin(2) }, new Tolerance());
            Assert.Equal(new double[] { 3.03, 4.04, 3.03 }, new[] { pd.BoundaryBox.GetMax(0), pd.BoundaryBox.GetMax(1), pd.BoundaryBox.GetMax(2) }, new Tolerance());

            // a largest coordinate of 0 gets no margin, so that particle lies on the box's upper faces
            File.WriteAllText(file, "-1 -1 -1\n0 0 0\n");
            pd = import(new ImportLabcourse(), file);
            // Particle 1 at the origin lies on the upper faces, yet its two-entry list holds
            // itself first and then particle 0.
            pd.NextNeighbors = 2;
            Assert.Equal(new[] { 1, 0 }, pd.GetNextNeighbors(1));
            File.Delete(file);
        }

        /// <summary>
        /// Writes a two-particle, three-dimensional file: a leading byte, a second byte, the
        /// particle count, the dimension, another int, the box maxima, all coordinates particle by
        /// particle, then a species byte and a description double for each particle.
        /// </summary>
        static string writeSimErmr(byte magic)
        {
            string file = Path.GetTempFileName();
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write(magic);
                w.Write((byte)2);
                w.Write(2); // particles
                w.Write(3); // dimension
                w.Write(0);
                foreach (double max in new double[] { 10, 20, 30 }) w.Write(max);
                foreach (double x in new double[] { 1, 2, 3, 9, 19, 29 }) w.Write(x);
                w.Write((byte)1);
                w.Write(0.25);
                w.Write((byte)4);
                w.Write(-1.5);
            }
            return file;
        }

        [Fact]
        public void ImportSimErmrReadsItsBinaryLayout()
        {
            // The next test changes only this first byte.
            string file = writeSimErmr(121);

            ParticleData pd = import(new ImportSimErmr(), file);

            Assert.Equal(2, pd.Count);
            Particle3D p = pd.GetParticle(1);
            // Particle 1 gets the second coordinate triple and the second description, and its
            // species comes from the byte written just before that description.
            Assert.Equal(new double[] { 9, 19, 29, -1.5 }, new[] { p.X, p.Y, p.Z, p.Description });
            Assert.Equal(4, p.Species);
            Assert.Equal(30, pd.BoundaryBox.GetMax(2));
            File.Delete(file);
        }

        [Fact]
        public void ImportSimErmrRejectsAWrongFirstByte()
        {
            string file = writeSimErmr(120);

            // ReadFile alone must throw, and the message is checked exactly.
            Exception ex = Assert.Throws<Exception>(() => new ImportSimErmr().ReadFile(file));
            Assert.Equal("file mismatch", ex.Message);
            File.Delete(file);
        }

        [Fact]
        public void DemoImportCreatesTheBlock()
        {
            // DemoImport is handed a null file name and must still build its data.
            ParticleData pd = import(new DemoImport(), null);

            Assert.Equal(64000, pd.Count);
            // This is the last particle, placed at 19 * 0.49 on every axis.
            Particle3D p = pd.GetParticle(63999);
            Assert.Equal(new double[] { 19 * 0.49, 19 * 0.49, 19 * 0.49 }, new[] { p.X, p.Y, p.Z });
        }
    }

    /// <summary>
    /// Compares doubles to 1e-9.
    /// </summary>
    class Tolerance : System.Collections.Generic.IEqualityComparer<double>
    {
        /// <summary>
        /// Two doubles count as equal when they differ by less than 1e-9.
        /// </summary>
        public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
        /// <summary>
        /// Every double hashes to 0 so that values within tolerance never land in different hash
        /// buckets, and comparison falls back to Equals.
        /// </summary>
        public int GetHashCode(double d) { return 0; }
    }
}
