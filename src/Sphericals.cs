using System;
using System.Numerics;

namespace View3DStructures {
    /// <summary>
    /// This class gives methods that compute orbital density,
    /// more specifically the Spherical Harmonic orbitals
    /// </summary>
    public static class Sphericals {

        /// <summary>
        /// Computes the spherical harmonics for given l,m,theta,phi
        /// </summary>
        /// <param name="l">Rotational quantum number</param>
        /// <param name="m">Magnetic quantum number</param>
        /// <param name="theta">Polar angle</param>
        /// <param name="phi">Azimuthal angle</param>
        /// <returns>Complex Ylm orbitals</returns>
        public static Complex SphericalHarmonics(int l, int m, double theta, double phi) {
            double cosTheta = Math.Cos(theta);
            double sinmphi = Math.Sin(m * phi);
            double cosmphi = Math.Cos(m * phi);

            // Now compute Legendre polynome:
            double legr = LegendreP(l, m, cosTheta);

            // Trivial small value case
            if (legr == 0.0)
                return 0;

            // Now compute Ylm
            double Ylm = (2 * l + 1) * factorial(l - m) / (4 * Math.PI * factorial(l + m));
            double re = Math.Sqrt(Ylm) * legr;
            // Y = sqrt(norm)·P_l^m(cos θ)·e^{imφ}, written as cos and sin parts.
            return new Complex(re * cosmphi, re * sinmphi);
        }

        /// <summary>
        /// Computes the Imaginary part of the SpericalHarmonics
        /// </summary>
        /// <param name="l">Rotational quantum number</param>
        /// <param name="m">Magnetic quantum number</param>
        /// <param name="theta">Polar angle</param>
        /// <param name="phi">Azimuthal angle</param>
        /// <returns>Imaginary part of Ylm</returns>
        public static double SphericalHarmonicsIm(int l, int m, double theta, double phi) {
            return SphericalHarmonics(l, m, theta, phi).Imaginary;
        }

        /// <summary>
        /// Computes the real part of the SpericalHarmonics
        /// </summary>
        /// <param name="l">Rotational quantum number</param>
        /// <param name="m">Magnetic quantum number</param>
        /// <param name="theta">Polar angle</param>
        /// <param name="phi">Azimuthal angle</param>
        /// <returns>Re part of Ylm</returns>
        public static double SphericalHarmonicsRe(int l, int m, double theta, double phi) {
            return SphericalHarmonics(l, m, theta, phi).Real;
        }

        internal static void getSphericalCoordinates(double[] cartesian, double[] polar) {
            double x = cartesian[0];
            double y = cartesian[1];
            double z = cartesian[2];

            double r = Math.Sqrt(x * x + y * y + z * z);
            double phi;
            // Quadrant-corrected arctangent giving φ in (-π, π]; this matches Math.Atan2(y, x).
            if (x > 0) {
                phi = Math.Atan(y / x);
            } else if (x == 0) {
                phi = Math.Sign(y) * Math.PI / 2;
            } else {
                if (y < 0)
                    phi = Math.Atan(y / x) - Math.PI;
                else
                    phi = Math.Atan(y / x) + Math.PI;
            }

            double theta;
            // At the origin θ is set to 0 to avoid 0/0.
            if (r != 0) {
                theta = Math.Acos(z / r);
            } else
                theta = 0;
            polar[0] = r;
            polar[1] = theta;
            polar[2] = phi;
        }

        /// <summary>
        /// Get the 3-D spherical coordinates
        /// </summary>
        /// <param name="cartesian">x,y,z</param>
        /// <returns>r,theta,phi</returns>
        public static double[] SphericalCoordinates(double[] cartesian) {
            double[] polar = new double[3];
            getSphericalCoordinates(cartesian, polar);

            return polar;
        }

        /// <summary>
        /// Get 3-D spherica coordinates
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <returns>r,theta,phi</returns>
        public static double[] SphericalCoordinates(double x, double y, double z) {
            double[] polar = new double[3];
            getSphericalCoordinates(new double[] { x, y, z }, polar);

            return polar;
        }

        static double legendrePll(int l, double x) {
            // P_m^m(x) = (-1)^m (2m-1)!! (1-x²)^{m/2}; m=1 gives -sqrt(1-x²).
            double ret = dfactorial(2 * l - 1) * Math.Pow(1 - x * x, l / 2.0);
            if (l % 2 == 0)
                return ret;
            else return -ret;
        }

        /// <summary>
        /// Computes the associated legendre polynomes
        /// </summary>
        /// <param name="l">Rotational quantum number</param>
        /// <param name="m">Magnetic quantum number</param>
        /// <param name="x">Independent variable</param>
        /// <returns>P_l^m(x)</returns>
        public static double LegendreP(int l, int m, double x) {
            // Compute associate Legendre Functions. Based on the office recursive polynomial
            if (l < 0) return LegendreP(-l - 1, m, x);
            else if (m == 0) return LegendreP(l, x);
            else if (m > 0) {
                if (m > l) return 0;
                else if (m == l) {
                    return legendrePll(l, x);
                } else {
                    // compute P(l+1,m)
                    double pJm2 = 0; // init for P(l-1 m) 
                    double pJm1 = legendrePll(m, x);
                    double pJm = Double.NaN;
                    for (int i = m; i < l; i++) {
                        // Upward recurrence in degree at fixed m: (i-m+1)P_{i+1} = (2i+1)xP_i -
                        // (i+m)P_{i-1}, starting from P_m^m with P_{m-1}^m = 0.
                        pJm = ((2 * i + 1) * x * pJm1 - (i + m) * pJm2) / (i - m + 1.0);
                        pJm2 = pJm1;
                        pJm1 = pJm;
                    }
                    return pJm;
                }
            } else {
                // Negative order: P_l^{-m} = (-1)^m (l-m)!/(l+m)! P_l^m, applied here with m
                // negative.
                double pl_m = factorial(l + m) / factorial(l - m) * LegendreP(l, -m, x);
                if (m % 2 == 0) return pl_m;
                else return -pl_m;
            }
        }

        /// <summary>
        /// Computes the n_th Legendre Polynomial of type l at the location x
        /// </summary>
        /// <param name="n">Magnetic polynomial</param>
        /// <param name="x">Independent variable</param>
        /// <returns>P_n(x)</returns>
        public static double LegendreP(int n, double x) {
            if (n < 0) return LegendreP(-n - 1, x);
            else if (n == 0) return 1;
            else if (n == 1) return x;
            else {
                double Ptmin2 = 1; // this is going to be P(t-2) with respect to iteration variable t
                double Ptmin1 = x; // P(t-1)
                double Pt = Double.NaN; // P_t, will be P_n in the end
                for (int i = 2; i <= n; i++) {
                    // Bonnet recurrence: i·P_i = (2i-1)x·P_{i-1} - (i-1)P_{i-2}; for n=2 this
                    // gives (3x²-1)/2.
                    Pt = ((2 * i - 1) * x * Ptmin1 - (i - 1) * Ptmin2) / (i);
                    Ptmin2 = Ptmin1;
                    Ptmin1 = Pt;
                }
                return Pt;
            }
        }

        /// <summary>
        /// Double factorial, e.g. 7!! = 7·5·3·1 = 105; n=-1 gives -1 from the loop start value.
        /// </summary>
        static double dfactorial(int n) {
            double ret;
            if (n == 0) ret = 1; // this is wrong, its just for the convention 0! * 1! = 1
            else {
                double cumulativeResult = n;

                while (((n = n - 2) > 0)) {
                    cumulativeResult *= n;
                }

                ret = cumulativeResult;
            }

            return ret;
        }

        /// <summary>
        /// Computed as a double, so results stay finite up to 170!; negative n returns 1.
        /// </summary>
        static double factorial(int n) {
            if (n == 0) return 1;
            else {
                double cumulativeResult = 1.0;
                for (int i = 1; i <= n; i++) {
                    cumulativeResult *= i;
                }
                return cumulativeResult;
            }
        }

        public static double Wigner3JSymbol(int j1, int j2, int j3, int m1, int m2, int m3) {
            // The symbol is zero unless the m values sum to zero.
            if (m1 + m2 + m3 != 0) return 0;

            // Summation range keeps every factorial argument in the Racah formula non-negative.
            int minIndex = 0;
            int maxIndex = j1 - m1;
            int d = -m1 + j2 - j3;
            if (d > minIndex) minIndex = d;
            d = j1 + m2 - j3;
            if (d > minIndex) minIndex = d;
            d = j2 + m2;
            if (d < maxIndex) maxIndex = d;
            d = j1 + j2 - j3;
            if (d < maxIndex) maxIndex = d;

            // Starting sign is (-1)^minIndex, flipped each term.
            int mvt = minIndex % 2 != 0 ? -1 : +1;

            double result = 0;
            for (int i = minIndex; i <= maxIndex; i++) {
                result += mvt / (factorial(j1 - m1 - i) * factorial(j3 - j2 + m1 + i) * factorial(j2 + m2 - i) * factorial(j3 - j1 - m2 + i) * factorial(i) * factorial(j1 + j2 - j3 - i));
                mvt = -mvt;
            }

            result *= Math.Sqrt(factorial(j1 + j2 - j3) * factorial(j1 + j3 - j2) * factorial(j2 + j3 - j1) / factorial(j1 + j2 + j3 + 1));
            result *= Math.Sqrt(factorial(j1 + m1) * factorial(j2 + m2) * factorial(j3 + m3) * factorial(j1 - m1) * factorial(j2 - m2) * factorial(j3 - m3));
            // Overall phase factor (-1)^(j1-j2-m3).
            if (Math.Abs(j1 - j2 - m3) % 2 != 0) result = -result;

            return result;
        }
    }
}
