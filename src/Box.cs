using System;

namespace View3DStructures {
    /// <summary>
    /// Box describing semi-infinite unit cell
    /// </summary>
    public class Box {
        /// <summary>
        /// Is the boundary considered periodic?
        /// </summary>
        public bool PeriodicBoundary = false;

        /// <summary>
        /// Min, Max and CellSize are indexed by dimension; CellSize is set only by SetMinMax.
        /// </summary>
        internal double[] Min;
        internal double[] Max;
        internal double[] CellSize;
        internal int CellsPerDimension;
        private int dim = 3;

        /// <summary>
        /// Create a empty 3D box
        /// </summary>
        public Box() {
            dim = 3;
            Min = new double[dim];
            Max = new double[dim];
            CellSize = new double[dim];
        }

        /// <summary>
        /// Create an empty box with arbitrary dimension
        /// </summary>
        /// <param name="Dim">Dimension, i.e. 3 for 3D space</param>
        public Box(int Dim) {
            dim = Dim;
            Min = new double[dim];
            Max = new double[dim];
            CellSize = new double[dim];
        }

        /// <summary>
        /// Get lowest value along the given dimension
        /// </summary>
        /// <param name="dim">Dimension, i.e. 0 for X, 1 for Y, 2 for Z</param>
        /// <returns>value that is the smallest point along coordinate dim</returns>
        public double GetMin(int dim) {
            return Min[dim];
        }

        /// <summary>
        /// Get highest value along the given dimension
        /// </summary>
        /// <param name="dim">Dimension, i.e. 0 for X, 1 for Y, 2 for Z</param>
        /// <returns>value that is the highest point along coordinate dim</returns>
        public double GetMax(int dim) {
            return Max[dim];
        }

        /// <summary>
        /// Set dimension minimum and maximum along dimension Dim
        /// </summary>
        /// <param name="Dim">Coordinate along which we set the minimum and maximum points</param>
        /// <param name="BoxMin">New lowest point</param>
        /// <param name="BoxMax">New highest point</param>
        public void SetMinMax(int Dim, double BoxMin, double BoxMax) {
            // Without a cell count the division for CellSize would be undefined, so the call is
            // refused.
            if (CellsPerDimension == 0)
                throw new Exception("CellsPerDimension");

            Min[Dim] = BoxMin;
            Max[Dim] = BoxMax;
            // Width of one grid cell, e.g. a box from -10 to 10 with 40 cells per axis gives 0.5.
            CellSize[Dim] = (BoxMax - BoxMin) / CellsPerDimension;
        }
    }
}
