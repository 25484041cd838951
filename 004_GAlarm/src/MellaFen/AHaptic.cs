/*
 * Produces vibration by switching the device's highest-numbered notification LED on and off
 * through the native NLed functions. VibrateOnce blocks for two short buzzes, and ClickVibrate
 * gives a 25 ms buzz on a background thread. VibratePatternStart and VibratePatternStop run and
 * end a repeating pattern on one shared thread. TimerVibrate tells that thread to finish, and
 * PatternActive tells callers that a pattern is running.
 */
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace MellaFen
{
	public class AHaptic
	{
		public static bool Enabled = false;

		/// <summary>
		/// Blocks the caller for about 600 ms: on 200, off 200, on 200, then off.
		/// </summary>
		public static void VibrateOnce()
		{
			VibrateStart();
			Thread.Sleep(200);
			VibrateStop();
			Thread.Sleep(200);
			VibrateStart();
			Thread.Sleep(200);
			VibrateStop();
		}

		/// <summary>
		/// A new Led is created on each call to read the LED count. Any failure, including a failed
		/// count query, is swallowed, so vibration is skipped without notice.
		/// </summary>
		public static void VibrateStart()
		{
			try
			{
				Led led = new Led();
				int ledNum = led.Count -1;
				led.SetLedStatus(ledNum, Led.LedState.On);
			}
			catch {}
		}

		public static void VibrateStop()
		{
			try
			{
				Led led = new Led();

				int ledNum = led.Count -1;

				led.SetLedStatus(ledNum, Led.LedState.Off);
			}
			catch {}
		}

		/// <summary>
		/// Runs on its own background thread, so the caller does not wait for the pulse.
		/// </summary>
		public static void ClickVibrate()
		{
			Thread tx = new Thread(new ThreadStart(ClickVibrateThread));
			tx.IsBackground = true;
            tx.Priority = ThreadPriority.Highest;
			tx.Start();
		}

		static void ClickVibrateThread()
		{
			VibrateStart();
			System.Threading.Thread.Sleep(25);
			VibrateStop();
		}

		private static bool TimerVibrate = false;

		static Thread PatternThread;
		public static bool PatternActive = false;
		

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
		/// Turns the motor off and clears PatternActive even when no thread was running, since
		/// Abort can land while the motor is on. The motor is turned off once the thread has
		/// ended, as an abort waits for a native call to return.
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
		/// One cycle is three 200 ms pulses with 200 ms gaps, then 2 s off, so 3 s in all.
		/// TimerVibrate is checked after each short sleep, so a cleared flag is seen within 200 ms,
		/// or after the 2 s pause.
		/// </summary>
		static void VibratePatternThread()
		{
			while (TimerVibrate)
			{
				VibrateStart();
				System.Threading.Thread.Sleep(200);
				if (TimerVibrate == false)
					return;
				VibrateStop();
				System.Threading.Thread.Sleep(200);
				if (TimerVibrate == false)
					return;
				VibrateStart();
				System.Threading.Thread.Sleep(200);
				if (TimerVibrate == false)
					return;
				VibrateStop();
				System.Threading.Thread.Sleep(200);
				if (TimerVibrate == false)
					return;
				VibrateStart();
				System.Threading.Thread.Sleep(200);
				if (TimerVibrate == false)
					return;
				VibrateStop();

				System.Threading.Thread.Sleep(2000);
			}
		}

		/// <summary>
		/// Thin wrapper around the NLed device calls; the constructor throws Win32Exception when
		/// the LED count cannot be read.
		/// </summary>
		internal class Led
		{
			private int m_count;
			private const int NLED_COUNT_INFO_ID = 0;
			private const int NLED_SUPPORTS_INFO_ID = 1;
			private const int NLED_SETTINGS_INFO_ID = 2;

			[DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError = true)] 
			private static extern bool NLedGetDeviceCount(short nID, ref NLED_COUNT_INFO pOutput); 

			[DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError = true)] 
			private static extern bool NLedGetDeviceSupports(short nID, ref NLED_SUPPORTS_INFO pOutput); 

			[DllImport("coredll.dll", SetLastError = true)] 
			private static extern bool NLedSetDevice(short nID, ref NLED_SETTINGS_INFO pOutput);

			internal struct NLED_COUNT_INFO
			{
				public uint cLeds;
			}

			internal struct NLED_SUPPORTS_INFO
			{
				public int LedNum;
			}

			internal struct NLED_SETTINGS_INFO
			{
				public int LedNum; 
				public int OffOnBlink; 
				public int TotalCycleTime; 
				public int OnTime; 
				public int OffTime; 
				public int MetaCycleOn;
				public int MetaCycleOff;
			}

			public enum LedState
			{
				Off = 0,
				On = 1,
				Blink = 2
			};

			public Led()
			{
				NLED_COUNT_INFO NledCountInfo = new NLED_COUNT_INFO();

				if (false == NLedGetDeviceCount(NLED_COUNT_INFO_ID, ref NledCountInfo)) 
				{ 
					throw new Win32Exception(Marshal.GetLastWin32Error(), "Error Initialising LED's"); 
				}
					
				m_count = (int) NledCountInfo.cLeds;
			}

			/// <summary>
			/// Sets only the LED number and its off, on or blink state; the other timing fields are
			/// left at zero.
			/// </summary>
			public void SetLedStatus(int led, LedState newState)
			{
				NLED_SETTINGS_INFO NledTmpSettings = new NLED_SETTINGS_INFO();

				NledTmpSettings.LedNum = led;
				NledTmpSettings.OffOnBlink = (int)newState;
				NLedSetDevice(NLED_SETTINGS_INFO_ID, ref NledTmpSettings);
			}

			public int Count
			{
				get
				{
					return m_count;
				}
			}
		}
	}
}
