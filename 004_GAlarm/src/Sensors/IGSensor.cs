/*
 * Contract for a disposable tilt sensor that gives gravity vectors and an orientation, with an
 * event raised when the orientation changes.
 */
using System;
using System.Windows.Forms;

namespace Sensors
{
    public delegate void OrientationChangedHandler(IGSensor sender);

    public interface IGSensor : IDisposable
    {
        GVector GetGVector();
        GVector GetRawGVector();
        ScreenOrientation Orientation { get; }

        event OrientationChangedHandler OrientationChanged;
    }
}
