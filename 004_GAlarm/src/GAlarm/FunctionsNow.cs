using System;

namespace GAlarm
{
	// Until 002's Functions.cs (which holds Now) is linked into GAlarmScreen: drop this file then.
	partial class Functions
	{
		public static DateTime Now()
		{
			return DateTime.UtcNow.ToLocalTime();
		}
	}
}
