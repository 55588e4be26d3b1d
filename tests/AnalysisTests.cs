/*
 * Checks the spherical-function maths of Sphericals and the colour ramp of colorHelper.FromHSL
 * against known values, comparing doubles to 12 decimal places and colours exactly through
 * Color4's equality operator.
 */
using System;
using SlimDX;
using Xunit;

namespace View3DStructures.Tests
{
    public class AnalysisTests
    {
        [Fact]
        public void LegendrePolynomials()
        {
            Assert.Equal(-0.125, Sphericals.LegendreP(2, 0.5), 12);
            Assert.Equal(-0.2890625, Sphericals.LegendreP(4, 0.5), 12);
            // P_2^-1(x) = x sqrt(1 - x²) / 2
            Assert.Equal(0.5 * Math.Sqrt(0.75) / 2, Sphericals.LegendreP(2, -1, 0.5), 12);
        }

        [Fact]
        public void SphericalHarmonicsY00()
        {
            System.Numerics.Complex y = Sphericals.SphericalHarmonics(0, 0, 1.1, 2.3);
            Assert.Equal(1 / Math.Sqrt(4 * Math.PI), y.Real, 12);
            Assert.Equal(0, y.Imaginary, 12);
        }

        [Fact]
        public void Wigner3JSymbol()
        {
            Assert.Equal(-1 / Math.Sqrt(3), Sphericals.Wigner3JSymbol(1, 1, 0, 0, 0, 0), 12);
            Assert.Equal(0, Sphericals.Wigner3JSymbol(1, 1, 1, 1, 0, 0));
        }

        [Fact]
        public void FromHSLRunsFromRedToBlueAndGivesGrayWithoutSaturation()
        {
            // With h = 1 the sector is 4, so x = 1 - |0 - 1| = 0 and the last branch gives blue; h
            // = 0 gives sector 0, x = 0 and red; s = 0 leaves l = 0.5 in every channel.
            Assert.Equal(new Color4(0, 0, 1), colorHelper.FromHSL(1, 1, 1));
            Assert.Equal(new Color4(1, 0, 0), colorHelper.FromHSL(0, 1, 1));
            Assert.Equal(new Color4(0.5f, 0.5f, 0.5f), colorHelper.FromHSL(1, 0, 0.5));
        }
    }
}
