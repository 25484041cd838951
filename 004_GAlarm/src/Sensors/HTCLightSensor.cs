/*
 * Reads ambient light from an HTC sensor driver. Create opens the SEN0: driver once and keeps its
 * handle. Each later reading sends one DeviceIoControl request naming the light sensor and takes
 * the second output word as the value. Brightness takes a fresh reading on every get and buckets
 * it. Dispose closes the handle and zeroes it, so a second call does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Sensors
{
    /// <summary>
    /// Light sensor of HTC phones, read from the sensor driver SEN0: with DeviceIoControl. The
    /// driver reports a luminance from 0 to 255.
    /// </summary>
    public class HTCLightSensor : ILightSensor
    {
        const Int32 IOCTL_SENSOR_GET_DATA = 0x01010004;

        IntPtr handle;

        /// <summary>
        /// Throws when the driver cannot be opened.
        /// </summary>
        public static HTCLightSensor Create()
        {
            IntPtr h = NativeMethods.CreateFile("SEN0:", 0, 0, IntPtr.Zero, ECreationDisposition.OpenExisting, 0, IntPtr.Zero);
            if (h == IntPtr.Zero || h == new IntPtr(-1))
                throw new Exception("No HTC light sensor found");
            return new HTCLightSensor(h);
        }

        private HTCLightSensor(IntPtr handle)
        {
            this.handle = handle;
        }

        public double GetLumens()
        {
            Int32[] input = new Int32[] { (Int32)HTCSensor.Light };
            Int32[] output = new Int32[2];
            Int32 returned = 0;
            // The request sends one Int32 (4 bytes) and expects two back (8 bytes). A failed call
            // returns 0, which Brightness reports as Dark.
            if (!NativeMethods.DeviceIoControl(handle, IOCTL_SENSOR_GET_DATA, input, 4, output, 8, ref returned, IntPtr.Zero))
                return 0;
            HTCLightSensorData data = new HTCLightSensorData();
            data.Reserved0 = output[0];
            // The byte cast keeps only the low 8 bits, so the value always lies from 0 to 255.
            data.Luminance = (byte)output[1];
            return data.Luminance;
        }

        public Brightness Brightness
        {
            get
            {
                double lux = GetLumens();
                // For example, a reading of 5 gives Dark, 50 gives Dim and 200 gives Normal.
                return lux < 10 ? Brightness.Dark : lux < 100 ? Brightness.Dim : lux < 1000 ? Brightness.Normal : Brightness.Bright;
            }
        }

        public event BrightnessChangedHandler BrightnessChanged;

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                NativeMethods.CloseHandle(handle);
            handle = IntPtr.Zero;
        }
    }
}
