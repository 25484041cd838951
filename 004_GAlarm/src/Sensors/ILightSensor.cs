/*
 * Contract for a disposable light sensor reporting lumens and a brightness level, with an event
 * when that level changes.
 */
using System;


namespace Sensors
{
    public delegate void BrightnessChangedHandler(ILightSensor sender);

    public interface ILightSensor : IDisposable
    {
        double GetLumens();
        Brightness Brightness { get; }

        event BrightnessChangedHandler BrightnessChanged;
    }
}
