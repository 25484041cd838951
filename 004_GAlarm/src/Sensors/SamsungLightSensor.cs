using System;
using System.Runtime.InteropServices;

namespace Sensors
{
    /// <summary>
    /// Light sensor backed by the Samsung Mobile SDK native library, reading lux.
    /// </summary>
    public class SamsungLightSensor : ILightSensor
    {
        [DllImport("SamsungMobileSDK_1.dll")]
        static extern SamsungGSensor.SmiResultCode SmiLightSensorGetLux(out uint lux);

        /// <summary>
        /// Probes the SDK once, so a device without the sensor fails here with an exception.
        /// </summary>
        public static SamsungLightSensor Create()
        {
            uint lux;
            if (SmiLightSensorGetLux(out lux) != SamsungGSensor.SmiResultCode.Success)
                throw new Exception("No Samsung light sensor found");
            return new SamsungLightSensor();
        }

        private SamsungLightSensor()
        {
        }

        public double GetLumens()
        {
            uint lux;
            SmiLightSensorGetLux(out lux);
            return lux;
        }

        public Brightness Brightness
        {
            get
            {
                double lux = GetLumens();
                return lux < 10 ? Brightness.Dark : lux < 100 ? Brightness.Dim : lux < 1000 ? Brightness.Normal : Brightness.Bright;
            }
        }

        public event BrightnessChangedHandler BrightnessChanged;

        public void Dispose()
        {
        }
    }
}
