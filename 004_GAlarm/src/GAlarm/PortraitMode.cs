/*
 * Reads and sets the display orientation through the native ChangeDisplaySettingsEx call, using a
 * managed copy of DEVMODE. CheckMode first asks for the current orientation with the CDS_TEST flag
 * and writes a new one only when it differs. GetMode maps the reported value to degrees and
 * otherwise falls back to comparing screen width and height.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace GAlarm
{
    class PortraitMode
    {
        public const int CDS_TEST = 2;


        /// <summary>
        /// Field order and sizes mirror the native structure; the private fields are kept so that
        /// the later display fields land at the right offsets.
        /// </summary>
        public struct DEVMODE
        {

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            short dmOrientation;
            short dmPaperSize;
            short dmPaperLength;
            short dmPaperWidth;
            short dmScale;
            short dmCopies;
            short dmDefaultSource;
            short dmPrintQuality;
            short dmColor;
            short dmDuplex;
            short dmYResolution;
            short dmTTOption;
            short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;

            public int dmDisplayOrientation;
        }


        public enum DM_Fields
        {
            DM_DISPLAYORIENTATION = 0x00800000,
            DM_DISPLAYQUERYORIENTATION = 0x01000000,
        }

        [DllImport("coredll.dll")]
        static extern int ChangeDisplaySettingsEx(string lpszDeviceName,
              ref DEVMODE lpDevMode, IntPtr hwnd, int dwflags,
              IntPtr lParam);

        public static void CheckMode(DMD Mode)
        {
            DEVMODE dm = new DEVMODE();
            // The native side uses dmSize to know how much of the structure the caller passed.
            dm.dmSize = (short)Marshal.SizeOf(dm);
            dm.dmFields = (int)DM_Fields.DM_DISPLAYORIENTATION;
            ChangeDisplaySettingsEx(null, ref dm, IntPtr.Zero, CDS_TEST, IntPtr.Zero);
            // dmDisplayOrientation comes back filled in by the CDS_TEST call; the second call,
            // with flags 0, applies the requested DMD value.
            if (dm.dmDisplayOrientation != (int)Mode)
            {
                dm.dmDisplayOrientation = (int)Mode;
                ChangeDisplaySettingsEx(null, ref dm, IntPtr.Zero, 0, IntPtr.Zero);
            }
        }

        public static int GetMode()
        {
            try
            {
                DEVMODE dm = new DEVMODE();
                dm.dmSize = (short)Marshal.SizeOf(dm);
                dm.dmFields = (int)DM_Fields.DM_DISPLAYORIENTATION;
                ChangeDisplaySettingsEx(null, ref dm, IntPtr.Zero, CDS_TEST, IntPtr.Zero);
                if (dm.dmDisplayOrientation == (int)DMD.DMDO_90)
                    return 90;
                else if (dm.dmDisplayOrientation == (int)DMD.DMDO_270)
                    return 270;
            }
            catch
            {
            }

            // Reached for 0 and 180 degrees as well as on failure: a 320 by 240 screen is wider
            // than tall and gives 90, while a 240 by 320 one gives 0.
            Rectangle r = Screen.PrimaryScreen.Bounds;
            if (r.Width > Screen.PrimaryScreen.Bounds.Height)
                return 90;
            else
                return 0;
        }




    }
}
