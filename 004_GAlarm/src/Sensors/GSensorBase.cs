using System;

namespace Sensors
{
    /// <summary>
    /// What every G-sensor shares: the calibration factor and the orientation read from the
    /// current vector.
    /// </summary>
    public abstract class GSensorBase : IGSensor
    {
        /// <summary>
        /// Multiplies the raw reading into m/s²; 0 leaves each sensor its own default.
        /// </summary>
        public double CalScaleFactor;

        public abstract GVector GetGVector();
        public abstract GVector GetRawGVector();

        /// <summary>
        /// The axis that gravity pulls along most decides.
        /// </summary>
        public ScreenOrientation Orientation
        {
            get
            {
                GVector v = GetGVector();
                if (Math.Abs(v.Z) >= Math.Abs(v.X) && Math.Abs(v.Z) >= Math.Abs(v.Y))
                    return v.Z > 0 ? ScreenOrientation.FaceDown : ScreenOrientation.FaceUp;
                if (Math.Abs(v.Y) >= Math.Abs(v.X))
                    return v.Y > 0 ? ScreenOrientation.Portrait : ScreenOrientation.ReversePortrait;
                return v.X > 0 ? ScreenOrientation.Landscape : ScreenOrientation.ReverseLandscape;
            }
        }

        public event OrientationChangedHandler OrientationChanged;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
