// Stand-in for the phone's error alarm, GAlarmError.exe <id>, which GAlarmScreen starts when the
// alarm screen fails: it names the alarm that could not be shown on the console.
using System;

class GAlarmError
{
	static void Main(string[] args)
	{
		Console.WriteLine("G-Alarm: alarm " + (args.Length > 0 ? args[0] : "0") + " could not be shown");
	}
}
