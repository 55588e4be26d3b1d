/*
 * Supplies a fixed demo data set: UpdateParticleData adds a 40 by 40 by 40 grid of particles
 * spaced 0.49 apart, all with species 0 and description 0. ReadFile ignores the file name and
 * returns 64000, the count that grid produces.
 */
namespace View3DStructures {
    public class DemoImport : IStructureDataImport {
        #region IStructureDataImport Members

        public string Name {
            get { return "Demo"; }
        }

        public Box GetStructureBoundingBox() {
            return new Box() {
                Min = new double[] { -10, -10, -10 },
                Max = new double[] { 10, 10, 10 }
            };
        }

        public void UpdateParticleData(ParticleData pd) {
            for (int x = -20; x < 20; x++) {
                for (int y = -20; y < 20; y++) {
                    for (int z = -20; z < 20; z++) {
                        // Indices −20 to 19 give coordinates −9.8 to 9.31, so every point lies
                        // inside the ±10 box.
                        pd.AddParticle(new double[] { x * 0.49, y * 0.49, z * 0.49 }, 0, 0);
                    }
                }
            }
        }

        public int ReadFile(string Filename) {
            return 64000;
        }

        public int GetDimensions() {
            return 3;
        }
        #endregion
    }

}
