/*
 * Drives vibration through the Windows CE notification LED API, treating the device's last LED as
 * the vibrator. ClickVibrate gives a 25 ms pulse on a short background thread. VibratePatternStart
 * runs a repeating three-pulse pattern on a thread that VibratePatternStop ends. Every start or
 * stop builds a new Led, which reads the LED count again, and failures there are ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;

namespace MellaFen
{
    public partial class AHaptic
    {
        /// <summary>
        /// Checked by AControl.OnMouseUp before a click pulse; the methods here do not read it.
        /// </summary>
        public static bool Enabled = false;
        /// <summary>
        /// Loop flag of the pattern thread; VibratePatternStop clears it.
        /// </summary>
        private static bool TimerVibrate = false;

        /// <summary>
        /// True from VibratePatternStart until VibratePatternStop finishes.
        /// </summary>
        public static bool PatternActive = false;
        private static Thread PatternThread;

        public static void VibrateStart()
        {
            try
            {
                Led led = new Led();
                // The last index is the one switched; with 2 LEDs that is index 1.
                int lastLED = led.Count - 1;
                led.SetLedStatus(lastLED, Led.LedState.On);
            }
            catch
            {
            }
        }

        public static void VibrateStop()
        {
            try
            {
                Led led = new Led();
                int lastLED = led.Count - 1;
                led.SetLedStatus(lastLED, Led.LedState.Off);
            }
            catch
            {
            }
        }

        public static void ClickVibrate()
        {
            // first create a thread
            Thread ThreadVibrate = new Thread(new ThreadStart(ClickVibrateThread));
            // As a background thread it does not keep the process alive.
            ThreadVibrate.IsBackground = true;
            ThreadVibrate.Priority = ThreadPriority.Highest;
            ThreadVibrate.Start();
        }

        private static void ClickVibrateThread()
        {
            VibrateStart();
            System.Threading.Thread.Sleep(25);
            VibrateStop();
        }

        public static void VibratePatternStart()
        {
            PatternActive = true;
            TimerVibrate = true;
            PatternThread = new Thread(new ThreadStart(VibratePatternThread));
            PatternThread.IsBackground = true;
            PatternThread.Priority = ThreadPriority.Highest;
            PatternThread.Start();
        }

        /// <summary>
        /// The flag is cleared before Abort so that a thread between checks still exits.
        /// VibrateStop runs once the thread has ended (an abort waits for a native call to
        /// return), so an abort in mid-pulse does not leave the output on.
        /// </summary>
        public static void VibratePatternStop()
        {
            if (PatternThread != null)
            {
                TimerVibrate = false;
                PatternThread.Abort();
                PatternThread.Join();
                PatternThread = null;
            }
            VibrateStop();
            PatternActive = false;
        }

        /// <summary>
        /// One cycle is on 200, off 200, on 200, off 200, on 200 and off 2000 ms, 3 s in all. The
        /// flag is checked after each short sleep; after the 2 s pause it is checked at the top of
        /// the loop.
        /// </summary>
        private static void VibratePatternThread()
        {
            while (TimerVibrate)
            {
                // short short short
                VibrateStart();
                System.Threading.Thread.Sleep(200);
                if (!TimerVibrate)
                    return;
                VibrateStop();
                System.Threading.Thread.Sleep(200);
                if (!TimerVibrate)
                    return;

                VibrateStart();
                System.Threading.Thread.Sleep(200);
                if (!TimerVibrate)
                    return;
                VibrateStop();
                System.Threading.Thread.Sleep(200);
                if (!TimerVibrate)
                    return;

                VibrateStart();
                System.Threading.Thread.Sleep(200);
                if (!TimerVibrate)
                    return;
                VibrateStop();
                System.Threading.Thread.Sleep(2000);
            }
        }

        internal partial class Led
        {
            /// <summary>
            /// Values written to OffOnBlink.
            /// </summary>
            public enum LedState
            {
                Off = 0,
                On = 1,
                Blink = 2
            }

            // API stuff

            private const int NLED_COUNT_INFO_ID = 0;
            private const int NLED_SUPPORTS_INFO_ID = 1;
            private const int NLED_SETTINGS_INFO_ID = 2;

            /// <summary>
            /// These structs are passed by reference to native calls, so field order and sizes must
            /// match the native layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct NLED_COUNT_INFO
            {
                public uint cLeds;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct NLED_SETTINGS_INFO
            {
                public Int32 LedNum;
                public Int32 OffOnBlink;
                public Int32 TotalCycleTime;
                public Int32 OnTime;
                public Int32 OffTime;
                public Int32 MetaCycleOn;
                public Int32 MetaCycleOff;
            }

            /// <summary>
            /// Two managed names for the single native entry point NLedGetDeviceInfo, each taking
            /// the struct that fits its info ID.
            /// </summary>
            [DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError = true)]
            private static extern bool NLedGetDeviceCount(short nID, ref NLED_COUNT_INFO pOutput);
            [DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError = true)]
            private static extern bool NLedGetDeviceSupports(short nID, ref NLED_SUPPORTS_INFO pOutput);
            [DllImport("coredll.dll", EntryPoint = "NLedSetDevice", SetLastError = true)]
            private static extern bool NLedSetDevice(short nID, ref NLED_SETTINGS_INFO pOutput);

            private int m_count;

            /// <summary>
            /// Throws Win32Exception with the last native error when the count query fails; the
            /// callers in AHaptic catch it.
            /// </summary>
            public Led()
            {
                NLED_COUNT_INFO info = new NLED_COUNT_INFO();
                if (NLedGetDeviceCount(NLED_COUNT_INFO_ID, ref info) == false)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Error Initialising LED's");
                }
                this.m_count = (int)info.cLeds;
            }

            public int Count { get { return m_count; } }

            public void SetLedStatus(int led, LedState newState)
            {
                // Only the LED number and state are set; the cycle and timing fields stay 0, and
                // the native result is not checked.
                NLED_SETTINGS_INFO settings = new NLED_SETTINGS_INFO();

                settings.LedNum = led;
                settings.OffOnBlink = (int)newState;

                NLedSetDevice(NLED_SETTINGS_INFO_ID, ref settings);
            }
        }
    }
}
