/*
 * Plain holder of two angle pairs and a radius as public fields, with no behaviour.
 */
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace View3DStructures
{
    internal class ViewData
    {
        public double Theta;
        public double Phi;

        public double ThetaCam;
        public double PhiCam;

        public double Radius;
    }
}
