/*
 * Native declarations for opening a sensor device with CreateFile, talking to it through
 * DeviceIoControl and closing it with CloseHandle, plus the layouts of tilt and light sensor
 * readings.
 */
using System;
using System.Runtime.InteropServices;

namespace Sensors
{
    /// <summary>
    /// Values match the Win32 creation disposition constants, from CREATE_NEW at 1 to
    /// TRUNCATE_EXISTING at 5.
    /// </summary>
    internal enum ECreationDisposition : uint
    {
        New = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5
    }

    internal enum HTCAPIMode : uint
    {
        Gesture = 4
    }

    /// <summary>
    /// Sequential layout: the three tilt shorts and a fourth short place the angle fields on a
    /// four-byte boundary, so no field may be moved.
    /// </summary>
    internal struct HTCGSensorData
    {
        public short TiltX;
        public short TiltY;
        public short TiltZ;
        public short Unknown1;
        public int AngleY;
        public int AngleX;
        public int Unknown2;
    }

    public struct HTCLightSensorData
    {
        public int Reserved0;
        public byte Luminance;
    }

    internal enum HTCSensor : uint
    {
        Something = 0,
        GSensor = 1,
        Light = 2,
        Another = 3
    }

    internal static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("coredll", CharSet = CharSet.None, ExactSpelling = true, EntryPoint = "CloseHandle")]
        extern public static bool CloseHandle(System.IntPtr handle);

        /// <summary>
        /// Both buffers are Int32 arrays, and the count of bytes written comes back through
        /// pBytesReturned.
        /// </summary>
        [DllImport("coredll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean DeviceIoControl(IntPtr hDevice, Int32 dwIoControlCode, [In] Int32[] inBuffer, Int32 nInBufferSize, [Out] Int32[] outBuffer, Int32 nOutBufferSize, ref Int32 pBytesReturned, IntPtr lpOverlapped);

        [DllImport("coredll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "CreateFile", SetLastError=false)]
        extern public static IntPtr CreateFile(string filename, Int32 desiredAccess, Int32 shareMode, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] ECreationDisposition creationDisposition, Int32 flags, IntPtr template);
    }
}
