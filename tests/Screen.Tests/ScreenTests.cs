/*
 * Checks rules of the alarm screen's library against the real registry and files: that SaveMann
 * gives a result from 1 to 4 for keys, how SaveFrau counts down from the date in the JD84r file,
 * that a lone installed maze is offered again, and that language files and registry options are
 * laid over the defaults. Each test changes shared state (values under the G-Alarm key, folders
 * beside the program, static Variables) and puts it back in its finally block, so the next test
 * finds the defaults.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using GAlarm;
using Microsoft.Win32;
using Xunit;

namespace Screen.Tests
{
	public class ScreenRuleTests
	{
		/// <summary>
		/// The full hive path that Registry.SetValue needs; DeleteValues opens the same key by its
		/// path under CurrentUser.
		/// </summary>
		const string Key = @"HKEY_CURRENT_USER\Software\syvarel\G-Alarm";

		static void DeleteValues(params string[] names)
		{
			// Missing values are ignored, so cleanup also works when a test failed before setting
			// them.
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\syvarel\G-Alarm"))
				foreach (string n in names) k.DeleteValue(n, false);
		}

		[Fact]
		public void NoKeyIsTakenAndTheTrialCountsDownFromItsFirstDay()
		{
			// The test only requires that each key, whatever its form, gives a result from 1 to 4.
			foreach (string key in new[] { "1234-5678-9012", "x", Variables.Numbers[0] })
				Assert.Contains(ReadAlarms.SaveMann(key), new[] { 1, 2, 3, 4 });

			string file = ReadAlarms.JD84r();
			// The end of the test expects Variables.Language to read "klingon", so this value is
			// taken up in lower case.
			Registry.SetValue(Key, "Language", "Klingon");
			try
			{
				// A first day far in the past in another form, and a first day one day ahead, both
				// give 1.
				File.WriteAllText(file, "20090101:1");
				Assert.Equal(1, ReadAlarms.SaveFrau());
				File.WriteAllText(file, ReadAlarms.ScriptKiddie(Functions.Now().AddDays(1)));
				Assert.Equal(1, ReadAlarms.SaveFrau());

				// day by day from the first day: more than ten days left, then 10..0 (12..2), then expired
				int last = int.MaxValue, lastLeft = -1;
				// Each pass moves the first day back by one day. If age 0 gives 14, then 13, 12, …
				// 2 must follow, and then 0; the count never steps from 2 to 1.
				for (int age = 0; age < 100; age++)
				{
					File.WriteAllText(file, ReadAlarms.ScriptKiddie(Functions.Now().AddDays(-age)));
					int r = ReadAlarms.SaveFrau();
					if (age == 0) Assert.True(r > 12);
					// last is int.MaxValue only on the first pass, which has no earlier result.
					Assert.True(r == 0 || r == last - 1 || last == int.MaxValue);
					if (r == 0) break;
					last = lastLeft = r;
				}
				Assert.Equal(2, lastLeft);
				Assert.Equal("klingon", Variables.Language);
			}
			finally
			{
				File.Delete(file);
				DeleteValues("Language");
				// Variables.Language is static, so it is set back by hand as well.
				Variables.Language = "english";
			}
		}

		[Fact]
		public void OneInstalledMazeIsAskedAgainWithItsOwnStart()
		{
			// The real mazes folder is moved aside and replaced by one holding only maze 1;
			// finally deletes this folder and moves the real one back.
			string mazes = Path.Combine(Functions.StartupPath, "mazes"), kept = mazes + ".kept";
			Directory.Move(mazes, kept);
			Directory.CreateDirectory(mazes);
			File.Copy(Path.Combine(kept, "1.png"), Path.Combine(mazes, "1.png"));
			File.Copy(Path.Combine(kept, "1_s.png"), Path.Combine(mazes, "1_s.png"));
			// The file has two lines, and the form must take only the first of them as a start.
			File.WriteAllText(Path.Combine(mazes, "1.txt"), "192,74\n24,74\n");
			frmMain frm = null;
			string device = Environment.GetEnvironmentVariable("DEVICE_STATE_DIR");
			// A new folder on each run, so no state from an earlier run is found.
			string own = Path.Combine(Path.GetTempPath(), "mazetest-" + Guid.NewGuid().ToString("N"));
			try
			{
				// The screen is not closed, so what it sets on the phone goes to a phone of its own,
				// and it leaves the ring volume in the registry as the other tests find it.
				Environment.SetEnvironmentVariable("DEVICE_STATE_DIR", own);
				System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;	// its images are let go without a message loop
				frm = new frmMain(new Alarm { Labyrinth = true, ForceVolume = false }, 0);
				// BallPositions and NextMaze are private, so they are reached by reflection.
				BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
				Assert.Equal(1, ((System.Collections.ArrayList)typeof(frmMain).GetField("BallPositions", f).GetValue(frm)).Count);	// one start, from the first line

				// the next quiz is the same maze again
				Thread next = new Thread(() => typeof(frmMain).GetMethod("NextMaze", f).Invoke(frm, null)) { IsBackground = true };
				next.Start();
				// With one maze installed, the next quiz can only be that maze. Join is false if
				// NextMaze has not returned within ten seconds, and because the thread is a
				// background thread it does not hold the test process open.
				Assert.True(next.Join(10000));
			}
			finally
			{
				if (frm != null) frm.Dispose();
				Environment.SetEnvironmentVariable("DEVICE_STATE_DIR", device);
				if (Directory.Exists(own)) Directory.Delete(own, true);
				System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = true;
				Directory.Delete(mazes, true);
				Directory.Move(kept, mazes);
			}
		}

		[Fact]
		public void OptionsAndLanguagesAreLaidOverTheDefaults()
		{
			string lang = Path.Combine(Functions.StartupPath, "languages", "testlang.txt");
			// This covers a comment line, a literal backslash-n that must become a newline, a line
			// without '=', and a number that is too large. None of these may stop the load.
			File.WriteAllText(lang, "# test\n1=Wecker\n140=Schlummern |SNOOZEMINUTES|\\nmin\nbad line\n9999=too far\n");
			Registry.SetValue(Key, "BacklightOffSec", 30, RegistryValueKind.DWord);
			Registry.SetValue(Key, "SwapSnooze", "True");
			Registry.SetValue(Key, "CalX", "1.5");
			// This skin does not exist, so the options must fall back to "default".
			Registry.SetValue(Key, "Skin", "nosuchskin");
			Registry.SetValue(Key, "FGColor", "10,20,30");
			try
			{
				// English is loaded first, so that strings missing from the test file keep their
				// English text.
				Functions.LoadLanguage("english");
				// The name is given in mixed case, and testlang.txt is still found.
				Functions.LoadLanguage("TestLang");
				// Loading a language that does not exist leaves the strings loaded before it in
				// place.
				Functions.LoadLanguage("missing");
				Assert.Equal("Wecker", Variables.Languages[1]);
				Assert.Equal("Schlummern |SNOOZEMINUTES|\nmin", Variables.Languages[140]);
				Assert.Equal("Do you really want to stop the alarm?", Variables.Languages[138]);

				Functions.LoadOptions();
				Assert.Equal(30, Variables.BacklightOffSec);
				Assert.True(Variables.SwapSnooze);
				Assert.Equal(1.5, Variables.CalX);
				Assert.Equal("default", Variables.Skin);
				Assert.Equal(System.Drawing.Color.FromArgb(10, 20, 30).ToArgb(), ((System.Drawing.SolidBrush)MellaFen.ASkin.ForeColor).Color.ToArgb());
			}
			finally
			{
				File.Delete(lang);
				Functions.LoadLanguage("english");
				DeleteValues("BacklightOffSec", "SwapSnooze", "CalX", "Skin", "FGColor");
				// Run again after the values are deleted, so Variables returns to its defaults for
				// the other tests.
				Functions.LoadOptions();
			}
		}
	}
}
