/*
 * Gathers the alarm screen's platform calls as thin static wrappers over coredll and the registry,
 * grouped by power, windows and keys, sound, calls, screen and options. Most methods pass their
 * arguments straight to one native call. The registry readers turn a failed read into a default or
 * -1 instead of throwing. LoadOptions fills Variables from the program's registry key and then
 * settles the skin and the foreground colour that ASkin draws with. ReadLanguage overlays a
 * language file on the current texts, and ProcReload hands rescheduling to GAlarmReload.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GAlarm
{
	/// <summary>
	/// The alarm screen's part of Functions: the phone's power, window, key, sound and call
	/// calls, the options and the texts.
	/// </summary>
	partial class Functions
	{
		#region Power
		/// <summary>
		/// Power policy messages; SHUTDOWN brackets the alarm as unattended mode.
		/// </summary>
		public enum MNPP { SHUTDOWN = 3 }

		public enum CEDevicePowerState { PwrDeviceUnspecified = -1, D0 = 0, D1, D2, D3, D4 }

		[DllImport("coredll.dll", EntryPoint = "PowerPolicyNotify")]
		static extern bool CEPowerPolicyNotify(int dwMessage, int dwData);
		[DllImport("coredll.dll", EntryPoint = "SetPowerRequirement", CharSet = CharSet.Unicode)]
		static extern IntPtr CESetPowerRequirement(string pvDevice, CEDevicePowerState DeviceState, int DeviceFlags, IntPtr pvSystemState, int StateFlags);
		[DllImport("coredll.dll", EntryPoint = "ReleasePowerRequirement")]
		static extern int CEReleasePowerRequirement(IntPtr handle);
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
		[DllImport("coredll.dll", EntryPoint = "SystemIdleTimerReset")]
		static extern void CESystemIdleTimerReset();

		public static void PowerPolicyNotify(MNPP msg, bool on)
		{
			// The flag travels as 1 for on and 0 for off.
			CEPowerPolicyNotify((int)msg, on ? 1 : 0);
		}

		public static IntPtr SetPowerRequirement(string dev, CEDevicePowerState state, int devFlags, IntPtr sysState, int stateFlags)
		{
			// The returned handle is the caller's to pass to ReleasePowerRequirement once the
			// device may power down again.
			return CESetPowerRequirement(dev, state, devFlags, sysState, stateFlags);
		}

		public static void ReleasePowerRequirement(IntPtr h)
		{
			CEReleasePowerRequirement(h);
		}

		/// <summary>
		/// The whole system on (POWER_STATE_ON), forced.
		/// </summary>
		public static void ForcePower()
		{
			SetSystemPowerState(null, 0x10000, 0x1000);
		}

		public static void SystemIdleTimerReset()
		{
			CESystemIdleTimerReset();
		}
		#endregion

		#region Windows and keys
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("coredll.dll")]
		static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("coredll.dll", EntryPoint = "SetForegroundWindow")]
		static extern bool CESetForegroundWindow(IntPtr hWnd);
		[DllImport("coredll.dll")]
		static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("coredll.dll")]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
		[DllImport("coredll.dll")]
		static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

		public static void HideTaskbar(int taskbarHeight)
		{
			// The numbers are the standard ShowWindow codes: 0 hides, 5 shows and 6 minimizes.
			ShowWindow(FindWindow("HHTaskBar", null), 0);
		}

		public static void ShowTaskbar(int taskbarHeight)
		{
			ShowWindow(FindWindow("HHTaskBar", null), 5);
		}

		public static void MinimizeWindow(IntPtr hWnd)
		{
			ShowWindow(hWnd, 6);
		}

		public static void SetForegroundWindow(IntPtr hWnd)
		{
			CESetForegroundWindow(hWnd);
		}

		/// <summary>
		/// Lets the window show above the start-up (lock) screen.
		/// </summary>
		public static void ExtendedStyle(IntPtr hWnd)
		{
			// Index -20 is the extended style; the existing style is read first, so only the one
			// bit is added.
			SetWindowLong(hWnd, -20, GetWindowLong(hWnd, -20) | 0x20000000);
		}

		public static void SendKey(Keys k)
		{
			// A key press followed by its release, with flag 2 marking the key-up.
			keybd_event((byte)k, 0, 0, 0);
			keybd_event((byte)k, 0, 2, 0);
		}
		#endregion

		#region Sound and vibration
		[DllImport("coredll.dll")]
		static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);
		[DllImport("coredll.dll")]
		static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

		const string RingKey = @"HKEY_CURRENT_USER\ControlPanel\SoundCategories\Ring";
		const string ModeKey = @"HKEY_CURRENT_USER\ControlPanel\Notifications\ShellOverrides";

		/// <summary>
		/// The loudspeaker is switched by the phone's own driver; this device has only one.
		/// </summary>
		public static void OverSpeaker(bool on)
		{
		}

		public static void VibrateStart()
		{
			MellaFen.AHaptic.VibrateStart();
		}

		public static void VibrateStop()
		{
			MellaFen.AHaptic.VibrateStop();
		}

		public static long GetStartVolume()
		{
			uint v;
			// -1 signals a failed read, which no real volume can equal, since the volume read is
			// unsigned.
			if (waveOutGetVolume(IntPtr.Zero, out v) != 0) return -1;
			return v;
		}

		public static void SetStartVolume(long v)
		{
			waveOutSetVolume(IntPtr.Zero, (uint)v);
		}

		public static void SetVolume(long v)
		{
			waveOutSetVolume(IntPtr.Zero, (uint)v);
		}

		/// <summary>
		/// The wave volume of the next of the phone's five steps above the percent, both channels.
		/// </summary>
		public static long NextVolume(int percent)
		{
			// Example: 40 percent asks for the level of 41, which is 3; 3 times 0x3333 gives
			// 0x9999, copied into both 16-bit halves as 0x99999999. At 100 percent the level is
			// capped at 5, giving 0xFFFF per channel.
			long v = NextRingVolume(percent + 1) * 0x3333;
			return (v << 16) | v;
		}

		/// <summary>
		/// The ring level (0 to 5) for a percent, rounded up.
		/// </summary>
		public static int NextRingVolume(int percent)
		{
			// Example: 41 gives (205 + 99) / 100 = 3 and 0 gives 0; results above 5 or below 0, as
			// from 101 or -50, are clamped to 5 or 0.
			return Math.Max(0, Math.Min(5, (percent * 5 + 99) / 100));
		}

		public static int GetRingVolume()
		{
			// A missing value reads as 5; a missing key or a value that is not an integer lands in
			// the catch and gives -1.
			try { return (int)Registry.GetValue(RingKey, "InitVol", 5); }
			catch { return -1; }
		}

		public static void SetRingVolume(int level)
		{
			try { Registry.SetValue(RingKey, "InitVol", level); }
			catch { }
		}

		/// <summary>
		/// The ring mode: 0 normal, 1 vibrate, 2 silent.
		/// </summary>
		public static int GetVolumeMode()
		{
			try { return (int)Registry.GetValue(ModeKey, "Mode", 0); }
			catch { return -1; }
		}

		public static void SetVolumeMode(int mode)
		{
			try { Registry.SetValue(ModeKey, "Mode", mode); }
			catch { }
		}
		#endregion

		#region Calls
		/// <summary>
		/// The phone's call state (HKLM\System\State\Phone, Status): incoming, calling or talking.
		/// </summary>
		public static bool IsCalling()
		{
			// A missing Status value reads as 0, so none of the tested bits is set.
			int status = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\System\State\Phone", "Status", 0);
			return (status & (0x00010000 | 0x00020000 | 0x20000000)) != 0;
		}
		#endregion

		#region Screen
		public static double RationalRatio()
		{
			// Example: a 240 by 320 screen gives 0.75 * 320 / 240 = 1, the same as a 480 by 640
			// screen.
			return 0.75 * Screen.PrimaryScreen.Bounds.Height / Screen.PrimaryScreen.Bounds.Width;
		}

		public static double RatX()
		{
			// Both factors compare the screen with a 240 by 320 layout; a 480 by 640 screen gives
			// 2 on each axis.
			return Screen.PrimaryScreen.Bounds.Width / 240d;
		}

		public static double RatY()
		{
			return Screen.PrimaryScreen.Bounds.Height / 320d;
		}
		#endregion

		#region Options
		public static int GetReg(string val, int value)
		{
			string HKCUpath = @"HKEY_CURRENT_USER\Software\syvarel\G-Alarm";
			try
			{
				// Any failed read or cast, including a missing key, returns the given default.
				return (int)Registry.GetValue(HKCUpath, val, value);
			}
			catch { return value; }
		}

		public static void SetReg(string val, bool value)
		{
			// The bool is stored as text, True or False, which is the form the reload program's
			// Convert.ToBoolean reads back from this key.
			Registry.SetValue(@"HKEY_CURRENT_USER\Software\syvarel\G-Alarm", val, Convert.ToString(value));
		}

		public static void LoadOptions()
		{
			Variables.PhoneStartAt = GetReg("PhoneStartAt", Variables.PhoneStartAt);
			Variables.PhoneAlwaysOn = GetReg("PhoneAlwaysOn", Variables.PhoneAlwaysOn);
			Variables.OverSpeaker = GetReg("OverSpeaker", Variables.OverSpeaker);
			Variables.Language = GetReg("Language", Variables.Language).ToLower();
			Variables.GSensor = GetReg("GSensor", Variables.GSensor);
			Variables.FaceDownMuting = GetReg("FaceDownMuting", Variables.FaceDownMuting);
			Variables.ShakeMuting = GetReg("ShakeMuting", Variables.ShakeMuting);
			Variables.LightOnMuting = GetReg("LightOnMuting", Variables.LightOnMuting);
			Variables.FaceDownMode = GetReg("FaceDownMode", Variables.FaceDownMode);
			Variables.ShakeMode = GetReg("ShakeMode", Variables.ShakeMode);
			Variables.LightOnMode = GetReg("LightOnMode", Variables.LightOnMode);
			Variables.LightSensorSensitivity = GetReg("LightSensorSensitivity", Variables.LightSensorSensitivity);
			Variables.CalX = GetReg("CalX", Variables.CalX);
			Variables.CalY = GetReg("CalY", Variables.CalY);
			Variables.CalZ = GetReg("CalZ", Variables.CalZ);
			Variables.Wallpaper = GetReg("Wallpaper", Variables.Wallpaper);
			Variables.SwapSnooze = GetReg("SwapSnooze", Variables.SwapSnooze);
			Variables.ShowMediaPlayer = GetReg("ShowMediaPlayer", Variables.ShowMediaPlayer);
			Variables.ShowWeather = GetReg("ShowWeather", Variables.ShowWeather);
			Variables.BacklightOffSec = GetReg("BacklightOffSec", Variables.BacklightOffSec);
			Variables.AlarmBacklight = GetReg("AlarmBacklight", Variables.AlarmBacklight);
			Variables.SnoozeBacklight = GetReg("SnoozeBacklight", Variables.SnoozeBacklight);

			// The skin is settled before LoadColors runs, so a skin whose folder under skins is
			// gone falls back to default.
			Variables.Skin = GetReg("Skin", Variables.Skin);
			if (!Directory.Exists(StartupPath + @"\skins\" + Variables.Skin))
				Variables.Skin = "default";
			LoadColors();
			string fg = GetReg("FGColor", "");
			// An FGColor value holds red, green and blue as r,g,b, for example 255,128,0. An empty
			// value keeps the colour set so far, and the brush below is built from whichever
			// colour remains.
			if (fg != "")
			{
				string[] FGc = fg.Split(',');
				Variables.FGColor = Color.FromArgb(Convert.ToInt32(FGc[0]), Convert.ToInt32(FGc[1]), Convert.ToInt32(FGc[2]));
			}
			MellaFen.ASkin.ForeColor = new SolidBrush(Variables.FGColor);
		}

		public static void LoadLanguage(string name)
		{
			Variables.Languages = ReadLanguage(Variables.Languages, name);
		}

		/// <summary>
		/// Lays the texts of languages\&lt;name&gt;.txt ("index=text" lines, "#" comments, "\n" a
		/// new line) over the given ones; a missing file leaves them as they are.
		/// </summary>
		public static string[] ReadLanguage(string[] texts, string name)
		{
			string file = StartupPath + @"\languages\" + name.ToLower() + ".txt";
			// The same array is written and returned, so indices the file lacks keep their earlier
			// text.
			if (!File.Exists(file)) return texts;
			foreach (string line in File.ReadAllLines(file, System.Text.Encoding.UTF8))
			{
				int eq = line.IndexOf('=');
				int i;
				// Lines are skipped when they are comments, have no '=' or start with it, or name
				// an index that is not a number or lies outside the array. For example,
				// 12=Snooze\nnow puts Snooze and now on two lines at index 12.
				if (line.TrimStart().StartsWith("#") || eq < 1 || !int.TryParse(line.Substring(0, eq).Trim(), out i) || i < 0 || i >= texts.Length)
					continue;
				texts[i] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
			return texts;
		}
		#endregion

		/// <summary>
		/// Shows a song in the media panel: a path by its file name without the extension, a
		/// title as it is, "" clears.
		/// </summary>
		public static void DisplayTrack(string Track)
		{
			// Example: \Music\song.mp3 becomes song. A text without a slash is kept whole, dots
			// included, and a file name whose only dot is its first character keeps that dot.
			int i = Track.LastIndexOfAny(new char[] { '\\', '/' });
			if (i >= 0)
			{
				Track = Track.Substring(i + 1);
				if (Track.LastIndexOf('.') > 0)
					Track = Track.Substring(0, Track.LastIndexOf('.'));
			}
			Variables.CurrentSong = Track;
		}

		#region After the alarm
		/// <summary>
		/// Reschedules every alarm.
		/// </summary>
		public static void ProcReload()
		{
			// Started with no arguments, the reload program reloads every alarm rather than
			// registering a snooze.
			System.Diagnostics.Process.Start(@"\Application Data\syvarel\G-Alarm\GAlarmReload.exe", "");
		}

		/// <summary>
		/// Nothing is left to do on this device once the alarm has ended.
		/// </summary>
		public static void AfterAlarm()
		{
		}
		#endregion
	}
}
