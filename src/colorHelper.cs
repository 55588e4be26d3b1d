using System;
using SlimDX;

namespace View3DStructures
{
    /// <summary>
    /// Colour conversions for the particle species
    /// </summary>
    public static class colorHelper
    {
        /// <summary>
        /// Colour of hue h, saturation s and brightness l, each from 0 to 1. The hue runs from
        /// red at 0 over green at 0.5 to blue at 1; s = 0 gives the gray of level l, and s = 1
        /// with l = 1 the pure hue.
        /// </summary>
        public static Color4 FromHSL(double h, double s, double l)
        {
            // four sectors of 60° each cover red (0°) to blue (240°)
            double sector = 4 * h;
            double x = 1 - Math.Abs(sector % 2 - 1);
            double r = 0, g = 0, b = 0;
            if (sector < 1) { r = 1; g = x; }
            else if (sector < 2) { r = x; g = 1; }
            else if (sector < 3) { g = 1; b = x; }
            else { g = x; b = 1; }

            return new Color4((float)(l * (1 - s + s * r)), (float)(l * (1 - s + s * g)), (float)(l * (1 - s + s * b)));
        }
    }
}
