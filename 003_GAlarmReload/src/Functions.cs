using System;
using Microsoft.Win32;

namespace GAlarmReload
{
	public class Functions {
		/// <summary>
		/// Reads the options under HKCU\Software\syvarel\G-Alarm, each under its member's name; a
		/// missing value keeps the default.
		/// </summary>
		public static void LoadOptions() {
			string path = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm";
			Variables.MidnightWakeUp = Convert.ToBoolean((string)Registry.GetValue(path, "MidnightWakeUp", Convert.ToString(Variables.MidnightWakeUp)));
			Variables.WakeSeconds = (int)Registry.GetValue(path, "WakeSeconds", Variables.WakeSeconds);
		}

		/// <summary>
		/// Local time worked out from UTC.
		/// </summary>
		public static DateTime Now() {
			return DateTime.UtcNow.ToLocalTime();
		}
	}
}
