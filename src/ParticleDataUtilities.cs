using System;

namespace View3DStructures
{
    public static class ParticleDataUtilities
    {
        /// <summary>
        /// Computes the Search Spaces when given rho, volume, dimensions, and next neighbors
        /// </summary>
        public static double GetOptimalCellsPerDimension(double Rho, double Volume, int Dim, int NextNeighbors)
        {
            // Example: Rho 1, Volume 1000, NextNeighbors 10 gives 1000 / 13 ≈ 76.9 cells; with Dim
            // 3 the cube root ≈ 4.25 is rounded up to 5 per dimension.
            var cellCount = Rho * Volume / (1.3 * NextNeighbors);
            return Math.Ceiling(Math.Pow(cellCount, 1d / Dim));
        }

        /// <summary>
        /// Sets the Description to a /value/ for all particles.
        /// </summary>
        public static void SetDescription(ParticleData pd, double Value)
        {
            int i = 0;
            int CountMax = pd.Count;

            foreach (double[] Desc in pd.Description)
            {
                for (int j = 0; j < pd.BlockSize; j++)
                {
                    if (i++ >= CountMax) return;
                    Desc[j] = Value;
                }
            }
        }
    }
}
