using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GAlarm;
using Microsoft.Win32;
using Xunit;

namespace Screen.Tests
{
	// Runs GAlarmScreen.exe itself, as the phone does when an alarm is due.
	public class ScreenJobTests
	{
		const string GA = @"Software\syvarel\G-Alarm";
		static string Out = AppDomain.CurrentDomain.BaseDirectory;

		static Process Start(string file, string args)
		{
			return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
		}

		static string State(string name)
		{
			string dir = Environment.GetEnvironmentVariable("DEVICE_STATE_DIR") ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".device");
			string f = Path.Combine(dir, name);
			return File.Exists(f) ? File.ReadAllText(f).Trim() : "";
		}

		// What another process left in the registry: Mono keeps a key it has read in memory, so it is read from its file.
		static string Reg(string key, string name)
		{
			string f = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser", key.ToLower().Replace('\\', '/'), "values.xml");
			try
			{
				foreach (System.Xml.Linq.XElement v in System.Xml.Linq.XElement.Load(f).Elements("value"))
					if ((string)v.Attribute("name") == name) return v.Value;
			}
			catch (IOException) { }
			catch (System.Xml.XmlException) { }	// not written yet, or being written
			return "";
		}

		static bool Until(Func<bool> done, int seconds)
		{
			for (int i = 0; i < seconds * 4 && !done(); i++) Thread.Sleep(250);
			return done();
		}

		[Fact]
		public void AnAlarmRingsSnoozesByItselfAndEndsAtTheCloseFileThenItIsRecordedAndTheAlarmsReloaded()
		{
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA + @"\9701"))
			{
				k.SetValue("Description", "Job test");
				k.SetValue("StartTime", "06:30:00");
				k.SetValue("AlarmType", 0);
				k.SetValue("OneTime", "2026.1.1.6.30.0");
				k.SetValue("Active", "True");
				k.SetValue("ForceVolume", "True");
				k.SetValue("Volume", 50);
				k.SetValue("AutoSnooze", 6);
				k.SetValue("Playlist", Path.Combine(Out, "emergency.wav") + "|");
			}
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA))
				k.SetValue("IDs", "9701");
			string today = DateTime.Now.ToString("yyyyMMdd");
			File.Delete(Path.Combine(Out, "close"));
			Process player = Start("mono", "\"" + Path.Combine(Out, "MediaPlayer.exe") + "\"");
			Process fake = null;
			try
			{
				Process screen = Start("mono", "\"" + Path.Combine(Out, "GAlarmScreen.exe") + "\" 9701");
				Assert.True(Until(() => Reg(GA, "Running") == "1", 60));
				// rings at the alarm's volume: half of the wave volume's five steps rounded up, ring level 3
				Assert.True(Until(() => State("wave_volume") == "2576980377", 30));
				Assert.True(Until(() => Reg(@"ControlPanel\SoundCategories\Ring", "InitVol") == "3", 10));
				Assert.NotEqual(today, Reg(GA + @"\9701", "LastExecution"));

				// auto-snooze: GAlarmReload sets the wake-up for the end of the snooze, the volumes go back
				Assert.True(Until(() => Array.Exists(State("notifications").Split('\n'), l => l.Contains("\tsnooze\t")
					&& Math.Abs((DateTime.Parse(l.Substring(l.LastIndexOf('\t') + 1)) - DateTime.Now).TotalSeconds - 165) < 10), 40));
				Assert.True(Until(() => State("wave_volume") == "4294967295", 10));

				fake = Start("bash", "-c \"sleep 60; :\" GAlarmScreen.exe");	// stands for a hung screen that ga_clean ends
				File.WriteAllText(Path.Combine(Out, "close"), "");
				Assert.True(screen.WaitForExit(60000));

				Assert.Equal("0", Reg(GA, "Running"));
				Assert.Equal(today, Reg(GA + @"\9701", "LastExecution"));
				Assert.False(File.Exists(Path.Combine(Out, "close")));
				Assert.Equal("4294967295", State("wave_volume"));	// the volumes it found are back
				Assert.Equal("5", Reg(@"ControlPanel\SoundCategories\Ring", "InitVol"));
				Assert.Equal("1", State("taskbar"));
				Assert.DoesNotContain("BKL1", State("power_requirements"));	// backlight and audio power are let go
				Assert.DoesNotContain("SDK1", State("power_requirements"));
				Assert.True(fake.WaitForExit(20000));	// ga_clean ran
				Assert.True(Until(() => State("notifications").Contains("GAlarmReload.exe"), 30));	// GAlarmReload ran and set its midnight run
			}
			finally
			{
				if (fake != null && !fake.HasExited) fake.Kill();
				if (!player.HasExited) player.Kill();
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA))
				{
					k.DeleteSubKeyTree("9701", false);
					k.DeleteValue("IDs", false);
				}
			}
		}

		[Fact]
		public void AnyRegistrationKeyIsRefusedAndTheAlarmDoesNotRing()
		{
			string name = Variables.Numbers[17] + Variables.Numbers[4] + Variables.Numbers[6] + Variables.Numbers[10] + Variables.Numbers[4] + Variables.Numbers[24];
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA + @"\9702"))
				k.SetValue("Description", "Key test");
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA))
				k.SetValue(name, "ABCD-1234-EFGH");
			File.Delete(ReadAlarms.JD84r());
			try
			{
				Process screen = Start("mono", "\"" + Path.Combine(Out, "GAlarmScreen.exe") + "\" 9702 test");
				Assert.True(screen.WaitForExit(30000));	// it ends by itself, without a window
				Assert.False(File.Exists(ReadAlarms.JD84r()));	// and without starting a trial
			}
			finally
			{
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA))
				{
					k.DeleteSubKeyTree("9702", false);
					k.DeleteValue(name, false);
				}
			}
		}
	}
}
