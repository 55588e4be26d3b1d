using System;
using System.Collections.Generic;
using System.Linq;

namespace View3DStructures {
    /// <summary>
    /// Particle data storage
    /// </summary>
    public class ParticleData {

        /// <summary>
        /// The first header byte; Open rejects any file whose first byte differs.
        /// </summary>
        const byte io_magicNumber = 0x78;
        const byte io_fileVersion = 0x01;
        /// <summary>
        /// Particles are stored in blocks of 65536 so growth adds a new array instead of copying
        /// existing data.
        /// </summary>
        const int blockSize = 0x010000;
        private int dim = 3;

        /// <summary>
        /// Scratch cell coordinates reused by the vector AddParticle to avoid an allocation per
        /// call; this makes that method not reentrant.
        /// </summary>
        int[] cellCursor; // used in AddParticle
        /// <summary>
        /// Position[0][0] is x of particle 0, Position[0][1] is y, 
        /// Position[0][2] is z, Position[0][3] is x of particle 1
        /// </summary>
        internal List<double[]> Position;
        /// <summary>
        /// Species[0][0] is the species of particle 0, Species[0][1] of particle 1
        /// </summary>
        internal List<byte[]> Species;

        /// <summary>
        /// Specific, user defined data
        /// </summary>
        internal List<double[]> Description;

        /// <summary>
        /// where is each particle?
        /// </summary>
        internal List<int[]> CellID;
        /// <summary>
        /// Flat array of cellsPerDimension^dim cells, addressed by cellAddr.
        /// </summary>
        internal Cell[] ParticleCells;
        int cellsPerDimension;
        public Box BoundaryBox;
        private int numParticles = 0;

        /// <summary>
        /// Save current data to a particulary encoded binary file
        /// </summary>
        /// <param name="Filename">Output file</param>
        public void Save(string Filename) {
            // Create truncates an existing file, so it holds exactly what is saved.
            using (System.IO.BinaryWriter str = new System.IO.BinaryWriter(System.IO.File.Open(Filename, System.IO.FileMode.Create))) {
                // header
                // magic number
                str.Write(io_magicNumber);
                // file version
                str.Write(io_fileVersion);
                // number of particles
                str.Write(numParticles);
                // particle dimension
                str.Write(dim);
                // block size
                str.Write(blockSize);
                // box
                for (int d = 0; d < dim; d++) {
                    str.Write(BoundaryBox.Min[d]);
                    str.Write(BoundaryBox.Max[d]);
                }

                // Each record is dim doubles, one species byte and one description double: 8*dim+9
                // bytes, 33 for 3D.
                for (int p = 0; p < numParticles; p++) {
                    int q = p / blockSize;
                    int r = p % blockSize;
                    // save particle positions
                    for(int d=0;d<dim;d++)
                        str.Write(Position[q][dim * r + d]);
                    // save particle species
                    str.Write(Species[q][r]);
                    // save particle description
                    str.Write(Description[q][r]);
                }
            }
        }
        /// <summary>
        /// Open a previously saved binary file
        /// </summary>
        /// <param name="Filename">File to open</param>
        public void Open(string Filename) {
            using (System.IO.BinaryReader str = new System.IO.BinaryReader(System.IO.File.OpenRead(Filename))) {
                // header
                // magic number
                if (str.ReadByte() != io_magicNumber)
                    throw new Exception("file mismatch");
                // file version
                if (str.ReadByte() != io_fileVersion)
                    throw new Exception("file version mismatch");
                // number of particles
                int fileParticles = str.ReadInt32();
                // particle dimension
                int fileDim = str.ReadInt32();
                // block size
                str.ReadInt32();

                // the header must match the data actually present in the file
                long remaining = str.BaseStream.Length - str.BaseStream.Position;
                // Rejects negative counts, blocks too large for one array, and headers claiming
                // more records than the remaining bytes hold; with dim 3 each record needs 33
                // bytes after the 48-byte box.
                if (fileParticles < 0 || fileDim <= 0
                    || (long)blockSize * fileDim * 8 > int.MaxValue
                    || (long)fileDim * 16 > remaining
                    || fileParticles > (remaining - (long)fileDim * 16) / ((long)fileDim * 8 + 9))
                    throw new Exception("file size mismatch");

                // Header values are assigned only after validation so a rejected file leaves the
                // count and dimension unchanged.
                numParticles = fileParticles;
                dim = fileDim;

                BoundaryBox = new Box(dim);
                // SetMinMax throws while CellsPerDimension is zero, so it must be copied before
                // the box is read.
                BoundaryBox.CellsPerDimension = cellsPerDimension;

                // box
                for (int d = 0; d < dim; d++) {
                    BoundaryBox.SetMinMax(d, str.ReadDouble(), str.ReadDouble());
                }

                // CellID and ParticleCells are rebuilt, so every particle read is entered in its
                // cell as AddParticle enters it.
                Position = new List<double[]>();
                Species = new List<byte[]>();
                Description = new List<double[]>();
                CellID = new List<int[]>();
                ParticleCells = new Cell[ipow(cellsPerDimension, dim)];
                for (int c = 0; c < ParticleCells.Length; c++)
                    ParticleCells[c] = new Cell();
                cellCursor = new int[dim];

                // Always allocates one spare block; 65536 particles gives 2 blocks.
                int nBlocks = numParticles / blockSize + 1;
                for (int b = 0; b < nBlocks; b++) {
                    double[] dataPosition = new double[blockSize * dim];
                    byte[] dataSpecies = new byte[blockSize];
                    double[] dataDescription = new double[blockSize];

                    Position.Add(dataPosition);
                    Species.Add(dataSpecies);
                    Description.Add(dataDescription);
                    CellID.Add(new int[blockSize]);
                }

                for (int p = 0; p < numParticles; p++) {
                    int q = p / blockSize;
                    int r = p % blockSize;
                    // read particle positions
                    for (int d = 0; d < dim; d++) {
                        Position[q][dim * r + d] = str.ReadDouble();
                        cellCursor[d] = (int)((Position[q][dim * r + d] - BoundaryBox.Min[d]) / BoundaryBox.CellSize[d]);
                    }
                    // enter the particle in its cell
                    CellID[q][r] = cellAddr(cellCursor);
                    ParticleCells[CellID[q][r]].Add(p);
                    // read particle species
                    Species[q][r] = str.ReadByte();
                    // read particle description
                    Description[q][r] = str.ReadDouble();
                }
            }
        }

        /// <summary>
        /// Create a new particle data set
        /// </summary>
        /// <param name="Dimension">Dimension of the space</param>
        /// <param name="CellsPerDimension">Granularity for the search algorithms</param>
        public ParticleData(int Dimension, int CellsPerDimension) {
            dim = Dimension;
            cellsPerDimension = CellsPerDimension;
            Position = new List<double[]>();
            Species = new List<byte[]>();
            CellID = new List<int[]>();
            Description = new List<double[]>();
            // allocate this much space...
            ParticleCells = new Cell[ipow(cellsPerDimension, dim)];
            cellCursor = new int[dim];
            for (int p = 0; p < ParticleCells.Length; p++)
                ParticleCells[p] = new Cell();

            // The box starts with zero extent and CellSize of zero; particles added before
            // SetMinMax divide by zero when locating their cell.
            BoundaryBox = new Box();
            BoundaryBox.CellsPerDimension = cellsPerDimension;

            createBlock();
        }

        /// <summary>
        /// All four per-particle arrays grow together so one block index addresses the same
        /// particle in each.
        /// </summary>
        void createBlock() {
            Position.Add(new double[blockSize * dim]);
            Species.Add(new byte[blockSize]);
            Description.Add(new double[blockSize]);
            CellID.Add(new int[blockSize]);
        }

        /// <summary>
        /// Fast algorithm for integer power
        /// </summary>
        /// <param name="p">numeric base</param>
        /// <param name="exp">unsigned exponent &gt;= 0</param>
        public static int ipow(int p, int exp) {
            // can't be bothered to fish the algorithm up... trivial cases:
            if (exp == 0) return 1;
            else if (exp == 1) return p;
            else if (exp == 2) return p * p;
            else {
                // Multiplies exp times in total; exp 4 gives p*p then two more factors of p. Large
                // results overflow int silently.
                int product = p * p;
                // trivial cases:
                if (exp == 3)
                    return product * p;

                for (int i = 0; i < exp - 2; i++) product *= p;
                return product;
            }
        }

        /// <summary>
        /// Add a particle to the data, variable dimension version
        /// </summary>
        /// <param name="PPosition">Position vector</param>
        /// <param name="PSpecies">Specie identified</param>
        /// <param name="PDescription">Description floating point number (free for user)</param>
        public void AddParticle(double[] PPosition, byte PSpecies, double PDescription = 0) {
            // A new block is needed only when the count lands exactly on a block boundary, such as
            // particle 65536 starting block 1.
            int block = numParticles / blockSize;
            if (block >= Position.Count)
                createBlock();

            int blockOffset = numParticles % blockSize;

            Species[block][blockOffset] = PSpecies;
            Description[block][blockOffset] = PDescription;

            // BoundaryBox
            for (int dimension = 0; dimension < dim; dimension++) {
                // Truncation toward zero maps positions slightly below Min to cell 0 as well;
                // positions at or above Max give index cellsPerDimension, which cellAddr takes to
                // the last cell.
                double cellIndex = (PPosition[dimension] - BoundaryBox.Min[dimension]) / BoundaryBox.CellSize[dimension];
                cellCursor[dimension] = (int)cellIndex;

                Position[block][dim * blockOffset + dimension] = PPosition[dimension];
            }

            // cell address 
            int cellAddress = cellAddr(cellCursor);
            // The particle id is its insertion index, numParticles before the increment.
            ParticleCells[cellAddress].Add(numParticles);
            CellID[block][blockOffset] = cellAddress;
            // Particle address
            numParticles++;
        }

        /// <summary>
        /// Add a particle to the data
        /// </summary>
        /// <param name="Particle">Particle</param>
        public void AddParticle(Particle3D Particle) {
            // Fixed to three dimensions: X, Y and Z are written to offsets 0, 1 and 2 whatever dim
            // is.
            int block = numParticles / blockSize;
            if (block >= Position.Count)
                createBlock();

            int blockOffset = numParticles % blockSize;
            Species[block][blockOffset] = Particle.Species;
            Description[block][blockOffset] = Particle.Description;

            Position[block][dim * blockOffset] = Particle.X;
            int cellXIndex = (int)((Particle.X - BoundaryBox.Min[0]) / BoundaryBox.CellSize[0]);
            Position[block][dim * blockOffset + 1] = Particle.Y;
            int cellYIndex = (int)((Particle.Y - BoundaryBox.Min[1]) / BoundaryBox.CellSize[1]);
            Position[block][dim * blockOffset + 2] = Particle.Z;
            int cellZIndex = (int)((Particle.Z - BoundaryBox.Min[2]) / BoundaryBox.CellSize[2]);

            int cellAddress = cellAddr(new int[]{cellXIndex,cellYIndex,cellZIndex});
            ParticleCells[cellAddress].Add(numParticles);
            CellID[block][blockOffset] = cellAddress;
            // Particle address
            numParticles++;
        }

        /// <summary>
        /// Row-major address with the first coordinate varying fastest; with 10 cells per axis,
        /// (1,2,3) maps to 1+20+300=321. A coordinate outside the grid, from a particle on or
        /// beyond the box's faces, is taken to the nearest border cell.
        /// </summary>
        internal int cellAddr(int[] ci) {
            int address = 0;
            int offset = 1;
            // SUM 
            for(int index=0;index<ci.Length;index++) {
                address += Math.Min(Math.Max(ci[index], 0), cellsPerDimension - 1) * offset;
                offset *= cellsPerDimension;
            }
            return address;
        }

        /// <summary>
        /// Inverse of cellAddr. The loop stops once addr reaches 0, so higher coordinates keep the
        /// 0 the new array starts with; address 0 still yields one coordinate.
        /// </summary>
        internal int[] cellId(int addr) {
            int index = 0;
            int[] coordinates = new int[dim];
            do {
                int ci = addr % cellsPerDimension;
                addr /= cellsPerDimension;
                coordinates[index++] = ci;
            } while (addr > 0);

            return coordinates;
        }
        /// <summary>
        /// Unlike cellId, coordinates above the last nonzero digit are left from the previous call.
        /// </summary>
        internal void setCellCursor(int addr) {
            int index = 0;
            do {
                int ci = addr % cellsPerDimension;
                addr /= cellsPerDimension;

                cellCursor[index++] = ci;
            } while (addr > 0);
        }

        /// <summary>
        /// Number of particles
        /// </summary>
        public int Count {
            get { return this.numParticles; }
        }

        /// <summary>
        /// Get a specific particle's information
        /// </summary>
        /// <param name="Pid">Particle id</param>
        /// <returns>Particle data as of Pid</returns>
        public Particle3D GetParticle(int Pid) {
            if(dim!=3)
                throw new Exception("Dimension");

            int block = Pid / blockSize;
            int blockOffset = Pid % blockSize;
            Particle3D particle = new Particle3D() {
                Description = Description[block][blockOffset],
                Species = Species[block][blockOffset],
                X = Position[block][blockOffset * dim],
                Y = Position[block][blockOffset * dim + 1],
                Z = Position[block][blockOffset * dim + 2]
            };
            return particle;
        }

        /// <summary>
        /// Writes a+b-1 into s, so an offset of 0..2 in a selects the neighbour from -1 to +1; it
        /// is true only when every coordinate lies in [0,max). min is not used.
        /// </summary>
        private static bool vecAddCheck(int[] s, int[] a, int[] b, int min, int max) {
            bool ret = true;
            for (int i = 0; i < s.Length; i++) {
                int result = s[i] = a[i] + b[i] - 1;
                if (result < 0 || result >= max) ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The neighbour count must be set before GetNextNeighbors, which sizes its result arrays
        /// from it.
        /// </summary>
        int nextNeighbors; // must be initialized 

        public int NextNeighbors {
            get { return nextNeighbors; }
            set { nextNeighbors = value; }
        }

        /// <summary>
        /// Returns NextNeighbors particle ids sorted by distance, with -1 in unfilled slots. The
        /// particle itself is at distance 0, so it normally takes the first slot.
        /// </summary>
        public int[] GetNextNeighbors(int Pid) {
            int[] neighbors = new int[NextNeighbors];
            double[] neighborsDistance = new double[NextNeighbors];
            int i;
            for (i = 0; i < neighbors.Length; i++) neighbors[i] = -1;
            for (i = 0; i < neighborsDistance.Length; i++) neighborsDistance[i] = double.MaxValue;

            // no more neighbors available
            int elemsMissing = NextNeighbors;
            // Caps the search target at the number of particles.
            if (numParticles < elemsMissing) {
                elemsMissing = numParticles;
            }

            int block = Pid / blockSize;
            int blockOffset = Pid % blockSize;

            int cellAddress = CellID[block][blockOffset];
            // search the cell in which the particle resides

            // get the cell array of the search cell

            int[] sdim = cellId(cellAddress); // search dimensions
            int[] ldim = new int[sdim.Length];
            int[] rdim = new int[sdim.Length];

            double[] position = getPosition(Pid);

            // Odometer over offsets {0,1,2}^dim; the all-zero offset is checked before the loop
            // because the loop increments first.
            int mvt = 0;
            if (vecAddCheck(rdim, ldim, sdim, 0, cellsPerDimension))
                getNeighborsFromCell(position, rdim, neighbors, neighborsDistance, ref elemsMissing);

            // Steps through the remaining 3^dim-1 offsets, visiting the 3x3x3 block around the
            // particle's cell in 3D.
            do {
                ldim[mvt]++;
                if (ldim[mvt] > 2) {
                    ldim[mvt] = 0;
                    mvt++;
                } else {
                    mvt = 0;
                    if (vecAddCheck(rdim, ldim, sdim, 0, cellsPerDimension))
                        getNeighborsFromCell(position, rdim, neighbors, neighborsDistance, ref elemsMissing);
                }
            } while (mvt < ldim.Length);

            // not found in cube, expand search
            // search in all cells, also when the farthest neighbour found lies farther than one
            // cell, as a nearer particle may then lie outside the cube
            if(elemsMissing > 0 || neighborsDistance[neighborsDistance.Length - 1] > BoundaryBox.CellSize.Min()) {
                // Fallback scans every cell more than one step away in Chebyshev distance, so
                // cells already visited are not counted twice; cells lying farther away than the
                // farthest neighbour found are skipped.
                for (int ind = 0; ind < ParticleCells.Length; ind++) {
                    int[] c_sdim = cellId(ind);
                    if (cellDistance(c_sdim, sdim) > 1 && cellGap(c_sdim, sdim) < neighborsDistance[neighborsDistance.Length - 1]) {
                        getNeighborsFromCell(position, c_sdim, neighbors, neighborsDistance, ref elemsMissing);
                    }
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Chebyshev distance: the largest per-axis difference between two cell coordinates.
        /// </summary>
        int cellDistance(int[] cA, int[] cB) {
            int d = 0;
            for (int i = 0; i < cA.Length; i++) {
                int difference = cA[i] - cB[i];
                if (difference < 0) difference = -difference;
                if (difference > d) d = difference;
            }
            return d;
        }

        /// <summary>
        /// Least distance between two cells: whole cells lying between them along each axis.
        /// </summary>
        double cellGap(int[] cA, int[] cB) {
            double gap = 0;
            for (int i = 0; i < cA.Length; i++) {
                double between = (Math.Abs(cA[i] - cB[i]) - 1) * BoundaryBox.CellSize[i];
                if (between > 0) gap += between * between;
            }
            return Math.Sqrt(gap);
        }

        /// <summary>
        /// Keeps neighbors sorted by ascending distance: a closer candidate replaces the last slot,
        /// then bubbles toward the front.
        /// </summary>
        void getNeighborsFromCell(double[] position, int[] q, int[] neighbors, double[] neighborsDistance, ref int missing) {
            int qAddr = cellAddr(q);
            Cell neighborCell = ParticleCells[qAddr];
            for (int nId = 0; nId < neighborCell.numParticles; nId++) {
                int neighbor = neighborCell.particles[nId];
                double distance = getDistance(position, neighbor);

                // missing counts replacements, not distinct new entries, so it can drop below
                // zero.
                if (neighborsDistance[neighborsDistance.Length - 1] > distance) {
                    // place the particle at the end; then sort until at three
                    // places, then count the missing
                    neighborsDistance[neighborsDistance.Length - 1] = distance;
                    neighbors[neighbors.Length - 1] = neighbor;
                    missing--;
                }
                // The bubble pass also runs for candidates not accepted above; they compare
                // against the existing last entry and can swap it upward.
                for (int mvt = neighborsDistance.Length - 2; mvt >= 0; mvt--) {
                    // check if mvt is closer
                    if (neighborsDistance[mvt] > distance) {
                        double backupD = neighborsDistance[mvt];
                        int backupId = neighbors[mvt];

                        neighborsDistance[mvt] = distance;
                        neighbors[mvt] = neighbor;
                        neighborsDistance[mvt + 1] = backupD;
                        neighbors[mvt + 1] = backupId;
                    } else break;
                }
            }
        }

        double getDistance(double[] position, int nId) {
            int block = nId / blockSize;
            int blockOffset = nId % blockSize;
            double dist = 0;
            for (int d = 0; d < dim; ++d) {
                double u = position[d] - Position[block][blockOffset * dim + d];
                dist += u * u;
            }
            return Math.Sqrt(dist);
        }

        /// <param name="pId">(Input) Particle id</param>
        /// <param name="nId">(Input) Other particle's id</param>
        public double GetDistance(int pId, int nId) {
            int nblock = nId / blockSize;
            int nblockOffset = nId % blockSize;

            int pblock = pId / blockSize;
            int pblockOffset = pId % blockSize;

            double dist = 0;
            for (int d = 0; d < dim; ++d) {
                double u = Position[pblock][pblockOffset * dim + d] - Position[nblock][nblockOffset * dim + d];
                dist += u * u;
            }

            return Math.Sqrt(dist);
        }

        /// <param name="pId">Particle number</param>
        /// <param name="nId">Other particle number</param>
        public double[] GetDistanceVec(int pId, int nId) {
            double[] result = new double[dim];
            // nId is right!
            int nblock = nId / blockSize;
            int nblockOffset = nId % blockSize;
            int pblock = pId / blockSize;
            int pblockOffset = pId % blockSize;

            for (int d = 0; d < dim; ++d) {
                result[d] = Position[pblock][pblockOffset * dim + d] - Position[nblock][nblockOffset * dim + d];
            }

            return result;

        }

        internal void getDistanceVec(int pId, int nId, double[] vec) {
            // nId is right!
            int nblock = nId / blockSize;
            int nblockOffset = nId % blockSize;
            int pblock = pId / blockSize;
            int pblockOffset = pId % blockSize;

            for (int d = 0; d < dim; ++d) {
                vec[d] = Position[pblock][pblockOffset * dim + d] - Position[nblock][nblockOffset * dim + d];
            }
        }


        double[] getPosition(int pId) {
            int pblock = pId / blockSize;
            int pblockOffset = pId % blockSize;

            double[] pos = new double[dim];
            // Offsets are in bytes, 8 per double; particle r starts at byte r*dim*8 of its block.
            Buffer.BlockCopy(Position[pblock], pblockOffset * dim * sizeof(double), pos, 0, dim * sizeof(double));
            return pos;
        }

        /// <summary>
        /// Set the particle description
        /// </summary>
        /// <param name="Pid">Particle number (0-based)</param>
        /// <param name="PDescription">New description value</param>
        public void SetParticleDescription(int Pid, double PDescription) {
            if (Pid >= numParticles)
                throw new ArgumentOutOfRangeException("Pid");

            int pblock = Pid / blockSize;
            int pblockOffset = Pid % blockSize;

            Description[pblock][pblockOffset] = PDescription;
        }

        /// <summary>
        /// Sets the particle's specie
        /// </summary>
        /// <param name="Pid">Particle number (0-based)</param>
        /// <param name="PSpecies">New specie value</param>
        public void SetParticleSpecies(int Pid, byte PSpecies) {
            if (Pid >= numParticles)
                throw new ArgumentOutOfRangeException("Pid");

            int pblock = Pid / blockSize;
            int pblockOffset = Pid % blockSize;

            Species[pblock][pblockOffset] = PSpecies;
        }

        public void SetParticle(int Pid, Particle3D Particle) {
            if (Pid >= numParticles)
                throw new ArgumentOutOfRangeException("Pid");
            if (dim != 3)
                throw new Exception("Dimension");

            int pblock = Pid / blockSize;
            int pblockOffset = Pid % blockSize;

            // cell reallocation
            int pCellAddress = CellID[pblock][pblockOffset];
            // The old cell entry is removed before the position changes so the particle is listed
            // in exactly one cell.
            ParticleCells[pCellAddress].Remove(Pid);

            Description[pblock][pblockOffset] = Particle.Description;
            Species[pblock][pblockOffset] = Particle.Species;

            Position[pblock][dim * pblockOffset] = Particle.X;
            int cellXIndex = (int)((Particle.X - BoundaryBox.Min[0]) / BoundaryBox.CellSize[0]);
            Position[pblock][dim * pblockOffset + 1] = Particle.Y;
            int cellYIndex = (int)((Particle.Y - BoundaryBox.Min[1]) / BoundaryBox.CellSize[1]);
            Position[pblock][dim * pblockOffset + 2] = Particle.Z;
            int cellZIndex = (int)((Particle.Z - BoundaryBox.Min[2]) / BoundaryBox.CellSize[2]);

            int cellAddress = cellAddr(new int[] { cellXIndex, cellYIndex, cellZIndex });
            ParticleCells[cellAddress].Add(Pid);
            CellID[pblock][pblockOffset] = cellAddress;
        }

        /// <summary>
        /// Block size value
        /// </summary>
        public int BlockSize {
            get { return blockSize; }
        }

        /// <summary>
        /// Dimension of the space descriptor
        /// </summary>
        public int Dimension {
            get { return dim; }
        }

        /// <summary>
        /// neighbor list enabled flag
        /// </summary>
        public bool IsNeighborListEnabled {
            // Always false here.
            get { return false; }
        }
    }
}
