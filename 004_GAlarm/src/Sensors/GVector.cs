using System;

namespace Sensors
{
    /// <summary>
    /// An acceleration in m/s²: X to the right, Y down the screen, Z positive when the screen faces
    /// down.
    /// </summary>
    public struct GVector
    {
        public double X;
        public double Y;
        public double Z;

        public GVector Scale(double factor)
        {
            return new GVector { X = X * factor, Y = Y * factor, Z = Z * factor };
        }

        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }
    }
}
