// Stand-in for the phone's error alarm, GAlarmError.exe <id>, which GAlarmScreen starts when the
// alarm screen fails: so that the failed alarm still wakes, it vibrates (the vibrator is the
// phone's last LED) five times and names the alarm on the console.
using System;
using System.Runtime.InteropServices;
using System.Threading;

class GAlarmError
{
	[DllImport("coredll.dll")]
	static extern bool NLedGetDeviceInfo(int nID, ref int count);
	[DllImport("coredll.dll")]
	static extern bool NLedSetDevice(int nID, int[] settings);

	static void Main(string[] args)
	{
		Console.WriteLine("G-Alarm: alarm " + (args.Length > 0 ? args[0] : "0") + " could not be shown");
		int count = 0;
		if (!NLedGetDeviceInfo(0, ref count) || count < 1) return;
		for (int i = 0; i < 10; i++)
		{
			NLedSetDevice(2, new int[] { count - 1, (i + 1) % 2, 0, 0, 0, 0, 0 });
			Thread.Sleep(500);
		}
	}
}
