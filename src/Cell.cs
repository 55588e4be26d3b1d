using System;
using System.Linq;

namespace View3DStructures {
    /// <summary>
    /// Cell class for fast nearest neighbor
    /// </summary>
    public class Cell {
        /// <summary>
        /// Capacity grows in steps of 1024 ids.
        /// </summary>
        const int blockSize = 1024;
        /// <summary>
        /// particles in this cell
        /// </summary>
        public int[] particles;
        /// <summary>
        /// number of particles in this cell
        /// </summary>
        public int numParticles;

        /// <summary>
        /// Create a new Cell object
        /// </summary>
        public Cell() {
            particles = new int[blockSize];
        }

        /// <summary>
        /// Add a particle to this cell (Pid)
        /// </summary>
        /// <param name="Pid">New particle in this cell</param>
        public void Add(int Pid) {
            if (numParticles >= particles.Length) {
                Array.Resize(ref particles, numParticles + blockSize);
            }
            particles[numParticles] = Pid;
            numParticles++;
        }

        /// <summary>
        /// Remove a particle from this cell (Pid)
        /// </summary>
        /// <param name="Pid">Doomed particle number</param>
        public void Remove(int Pid) {
            // Swap-with-last removal, so the order of ids is not kept; the last slot is checked
            // separately below. An empty cell makes that check read index -1.
            for(int i=0;i<numParticles-1;i++) {
                if(particles[i]==Pid) {
                    int last = particles[numParticles - 1];
                    particles[i] = last;
                    numParticles--;
                    return;
                }
            }
            if (particles[numParticles - 1] == Pid)
                numParticles--;
        }

        public bool Contains(int Pid) {
            for (int i = 0; i < numParticles; i++)
                if (particles[i] == Pid)
                    return true;
            return false;
        }

        public int Find(int Pid) {
            for (int i = 0; i < numParticles; i++)
                if (particles[i] == Pid)
                    return i;
            return -1;
        }

        /// <summary>
        /// Adds Pid only if it is absent; linear in the cell size.
        /// </summary>
        public void AddCheck(int Pid) {

            for (int i = 0; i < numParticles; i++) {
                if (particles[i] == Pid)
                    return;
            }

            Add(Pid);
        }

        /// <summary>
        /// Sorts and compacts the memory space required
        /// </summary>
        public void Optimize() {
            // Trims to the live entries before sorting so spare slots do not sort into the data,
            // then rounds capacity up to a whole block.
            Array.Resize(ref particles, numParticles);
            Array.Sort(particles);

            int blocksCount = numParticles / blockSize;
            Array.Resize(ref particles, (blocksCount + 1) * blockSize);
        }
    }
}
