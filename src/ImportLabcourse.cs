/*
 * Reads particle positions from a text file and hands them to the viewer as three-dimensional
 * particles. ReadFile must run first: it fills the position list and the padded bounding box,
 * which GetStructureBoundingBox and UpdateParticleData then read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Globalization;

namespace View3DStructures
{
    public class ImportLabcourse : IStructureDataImport
    {
        public string Name { get { return "MIVIZA F-Praktikum"; } }

        public Box GetStructureBoundingBox()
        {
            return this.box;
        }
        List<double[]> particleData;
        /// <summary>
        /// Filled in place by ReadFile; before that call both corners are (0,0,0).
        /// </summary>
        Box box = new Box { Min = new double[3], Max = new double[3] };

        public void UpdateParticleData(ParticleData pd)
        {
            // particleData is null until ReadFile has run, so this loop needs ReadFile first.
            foreach (var particle in this.particleData)
            {
                pd.AddParticle(particle, 0, 0.0);
            }
        }

        public int ReadFile(string Filename)
        {
            int numAtoms = 0;

            particleData = new List<double[]>();
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

            using (StreamReader sr = new StreamReader(Filename))
            {
                while (!sr.EndOfStream)
                {
                    String line = sr.ReadLine();
                    // Only spaces separate fields; any field after the third is ignored.
                    String[] Data = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Lines with fewer than three fields, including blank lines, are skipped and
                    // not counted.
                    if (Data.Length < 3) continue;
                    double x = 0, y = 0, z = 0;
                    NumberFormatInfo n = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
                    // A field that fails to parse gives 0, because TryParse sets its out value to
                    // 0 on failure.
                    double.TryParse(Data[0], System.Globalization.NumberStyles.Any, n, out x);
                    double.TryParse(Data[1], System.Globalization.NumberStyles.Any, n, out y);
                    double.TryParse(Data[2], System.Globalization.NumberStyles.Any, n, out z);
                    updateMinMax(ref maxX, ref minX, x);
                    updateMinMax(ref maxY, ref minY, y);
                    updateMinMax(ref maxZ, ref minZ, z);

                    particleData.Add(new double[] { x , y , z  });

                    numAtoms++;
                }
            }


            // set box dimensions to make sure that each particle is within the bounds
            box.Min[0] = minX - 0.01 * Math.Abs(minX);
            // Each bound is pushed out by 1% of its magnitude: minX -5 gives -5.05 and maxX 10
            // gives 10.1, but a bound of 0 stays at 0. With no data lines the extremes keep their
            // starting values, near double.MaxValue and double.MinValue.
            box.Min[1] = minY - 0.01 * Math.Abs(minY);
            box.Min[2] = minZ - 0.01 * Math.Abs(minZ);
            box.Max[0] = maxX + 0.01 * Math.Abs(maxX);
            box.Max[1] = maxY + 0.01 * Math.Abs(maxY);
            box.Max[2] = maxZ + 0.01 * Math.Abs(maxZ);

            return numAtoms;
        }

        void updateMinMax(ref double max, ref double min, double val)
        {
            // The two checks are independent, so the first value sets both max and min.
            if (max < val)
                max = val;
            if (min > val)
                min = val;
        }

        public int GetDimensions()
        {
            return 3;
        }
    }

}
