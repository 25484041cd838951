using System;

namespace GAlarmReload
{
	class Program {
		/// <summary>
		/// "snooze &lt;seconds&gt;" only registers the snooze wake-up, since a reload clears every
		/// notification of this program. Any other start reloads all alarms, retrying a failed
		/// reload, then removes the notifications the built-in clock set again.
		/// </summary>
		static void Main(string[] args) {
			if (args.Length == 2 && args[0] == "snooze") {
				Reload.CheckHandle(-3, Functions.Now().AddSeconds(Convert.ToInt32(args[1])));
				return;
			}
			do {
				try {
					Reload.ReloadAlarms();
				} catch {}
			} while (Variables.Thread && Reload.RetryCount < 10);
			Reload.ClearClock();
		}
	}
}
