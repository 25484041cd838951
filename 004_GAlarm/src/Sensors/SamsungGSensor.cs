/*
 * Reads acceleration through the Samsung Mobile SDK call SmiAccelerometerGetVector and exposes it
 * as a GSensorBase. Create probes the sensor once and throws unless the call reports Success, and
 * because the constructor is private that probe is the only way to obtain an instance.
 * GetRawGVector negates z on each read. GetGVector scales the raw vector by the calibration
 * factor, or by 7.8 when the factor is 0.
 */
using System;
using System.Runtime.InteropServices;

namespace Sensors
{
    class SamsungGSensor : GSensorBase
    {
        public delegate void EventHandler(Vector v);

        public enum SmiResultCode : int
        {
            Success = 0,
            Unknown = 1,
            DeviceNotFound = 2,
            DeviceDisabled = 3,
            PermissionDenied = 4,
            InvalidParameter = 5,
            CannotActivateServer = 6,
            HapticsInvalidHandle = 0x10020000,
            HapticsOutOfHandles = 0x10020001,
            LedColorNotSupported = 0x10030000
        }

        public struct Vector
        {
            public float x;
            public float y;
            public float z;
        }

        public const string SamsungMobileSDKDllName = "SamsungMobileSDK_1.dll";

        [DllImport("SamsungMobileSDK_1.dll")]
        static extern SmiResultCode SmiAccelerometerGetVector(ref Vector accel);

        public static SamsungGSensor Create()
        {
            Vector v = new Vector();
            // Any result other than Success, such as DeviceNotFound, aborts creation with an
            // exception.
            if (SmiAccelerometerGetVector(ref v) != SmiResultCode.Success)
                throw new Exception("No Omnia G-Sensor found");
            return new SamsungGSensor();
        }

        private SamsungGSensor()
        {
        }

        public override GVector GetGVector()
        {
            if (CalScaleFactor != 0d)
            {
                GVector raw = GetRawGVector();
                return raw.Scale(CalScaleFactor);
            }
            // Without calibration a fixed factor applies, so a raw z of 1.0 becomes 7.8.
            return GetRawGVector().Scale(7.8);
        }
        
        public override GVector GetRawGVector()
        {
            Vector v = new Vector();
            SmiAccelerometerGetVector(ref v);
            // The z axis is negated; the result code of this read is not checked.
            return new GVector { X = v.x, Y = v.y, Z = -v.z };
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
