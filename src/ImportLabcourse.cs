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
        Box box = new Box { Min = new double[3], Max = new double[3] };

        public void UpdateParticleData(ParticleData pd)
        {
            foreach (var particle in this.particleData)
            {
                // Every particle is added with species 0.
                pd.AddParticle(particle, 0, 0.0);
            }
        }

        public int ReadFile(string Filename)
        {
            int numAtoms = 0;

            // Each call replaces the previous particles. The box grows from the extremes of the
            // lines that are read.
            particleData = new List<double[]>();
            double min = double.MaxValue, min1 = double.MaxValue, min2 = double.MaxValue;
            double max = double.MinValue, max1 = double.MinValue, max2 = double.MinValue;

            using (StreamReader sr = new StreamReader(Filename))
            {
                while (!sr.EndOfStream)
                {
                    String line = sr.ReadLine();
                    String[] Data = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Lines with fewer than three space-separated fields are skipped. Extra fields
                    // are ignored.
                    if (Data.Length < 3) continue;
                    double x = 0, y = 0, z = 0;
                    NumberFormatInfo n = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
                    // Invariant culture makes a dot the decimal separator. Unparseable fields
                    // become 0 and still count as particles.
                    double.TryParse(Data[0], System.Globalization.NumberStyles.Any, n, out x);
                    double.TryParse(Data[1], System.Globalization.NumberStyles.Any, n, out y);
                    double.TryParse(Data[2], System.Globalization.NumberStyles.Any, n, out z);
                    updateMinMax(ref max, ref min, x);
                    updateMinMax(ref max1, ref min1, y);
                    updateMinMax(ref max2, ref min2, z);

                    particleData.Add(new double[] { x , y , z  });

                    numAtoms++;
                }
            }


            // set box dimensions to make sure that each particle is within the bounds
            box.Min[0] = min - 0.01 * Math.Abs(min);
            box.Min[1] = min1 - 0.01 * Math.Abs(min1);
            box.Min[2] = min2 - 0.01 * Math.Abs(min2);
            box.Max[0] = max + 0.01 * Math.Abs(max);
            box.Max[1] = max1 + 0.01 * Math.Abs(max1);
            box.Max[2] = max2 + 0.01 * Math.Abs(max2);

            return numAtoms;
        }

        void updateMinMax(ref double max, ref double min, double val)
        {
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
