/*
 * Gives the LED capability record a managed shape; with sequential layout the fields must stay in
 * this order, since the native call writes them by position.
 */
using System.Runtime.InteropServices;

namespace MellaFen
{
    public partial class AHaptic
    {
        internal partial class Led
        {
            /// <summary>
            /// What an LED supports, as NLedGetDeviceInfo fills it for NLED_SUPPORTS_INFO_ID.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct NLED_SUPPORTS_INFO
            {
                public uint LedNum;
                public int lCycleAdjust;
                /// <summary>
                /// Each bool marshals as a four-byte Win32 BOOL.
                /// </summary>
                public bool fAdjustTotalCycleTime;
                public bool fAdjustOnTime;
                public bool fAdjustOffTime;
                public bool fMetaCycleOn;
                public bool fMetaCycleOff;
            }
        }
    }
}
