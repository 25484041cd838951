/*
 * Runs GAlarmReload.exe under Mono on alarms written to the registry and checks what it leaves
 * behind. The notification table in the device state folder holds one line per scheduled start:
 * handle, type, program, arguments and start time, tab-separated. Notes drops the handle so
 * expected lines can be built with Note, Ring and WakeUp. The tests also read the clock's alarm
 * values and the shell's next-alarm time, and Dispose removes every alarm subkey whose name starts
 * with 3 along with IDs and NextAlarmID after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Reload.Tests
{
    // Runs GAlarmReload.exe itself on alarms put into the registry, and reads what it scheduled from
    // the device stand-in's notification table. Every key is opened and closed again, so that Mono
    // reads what the program wrote.
    public class ReloadTests : IDisposable
    {
        const string GA = @"Software\syvarel\G-Alarm";
        const string App = @"\Application Data\syvarel\G-Alarm\";
        /// <summary>
        /// Today's midnight, fixed once so all expected times share the same day.
        /// </summary>
        static readonly DateTime D = DateTime.Now.Date;
        /// <summary>
        /// Index matches DayOfWeek, so Codes[0] is Sunday.
        /// </summary>
        static readonly string[] Codes = { "Su", "Mo", "Tu", "We", "Th", "Fr", "Sa" };

        static string State(string name)
        {
            string dir = Environment.GetEnvironmentVariable("DEVICE_STATE_DIR");
            // Same folder rule as the parts tests, but nothing is created here.
            return Path.Combine(string.IsNullOrEmpty(dir) ? Environment.GetEnvironmentVariable("HOME") + "/.device" : dir, name);
        }

        static void Run(string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GAlarmReload.exe");
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false });
            Assert.True(p.WaitForExit(30000));
        }

        static string[] Table()
        {
            // A missing table reads as no lines.
            return File.Exists(State("notifications")) ? File.ReadAllLines(State("notifications")) : new string[0];
        }

        // The table's lines without their handles: type, application, arguments, start time.
        static List<string> Notes()
        {
            // Cuts at the first tab, removing the handle so lines compare across runs.
            return Table().Select(l => l.Substring(l.IndexOf('\t') + 1)).ToList();
        }

        static string Note(string app, string args, DateTime t)
        {
            // Type 2, then program, arguments and the time in yyyy-MM-dd HH:mm:ss.
            return "2\t" + app + "\t" + args + "\t" + t.ToString("yyyy-MM-dd HH:mm:ss");
        }

        static string Ring(long id, DateTime t) { return Note(App + "GAlarmScreen.exe", id.ToString(), t); }

        /// <summary>
        /// The wake-up is set 15 seconds before the ring.
        /// </summary>
        static string WakeUp(DateTime t) { return Note(App + "GAlarmWakeup.exe", "wakeup", t.AddSeconds(-15)); }

        static void Alarm(long id, int type, string start, string weekdays, DateTime onetime, int every = 1, string cron = "", string last = "", bool show = true)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA + @"\" + id))
            {
                k.SetValue("AlarmType", type, RegistryValueKind.DWord);
                k.SetValue("StartTime", start);
                k.SetValue("Weekdays", weekdays);
                // Unpadded date and time parts, such as 2027.1.2.6.30.0.
                k.SetValue("OneTime", onetime.ToString("yyyy.M.d.H.m.s"));
                k.SetValue("Every", every, RegistryValueKind.DWord);
                k.SetValue("Cron", cron);
                k.SetValue("LastExecution", last);
                k.SetValue("Active", "True");
                k.SetValue("DeleteAfterExecution", "True");
                k.SetValue("ShowNextAlarmInfo", show.ToString());
            }
        }

        static void Set(string ids)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA))
                k.SetValue("IDs", ids);
        }

        static object Get(RegistryKey root, string key, string name)
        {
            using (RegistryKey k = root.OpenSubKey(key))
                return k == null ? null : k.GetValue(name);
        }

        static object Clock(string name) { return Get(Registry.LocalMachine, @"Software\Microsoft\Clock\0", name); }

        static object ShellNext() { return Get(Registry.CurrentUser, @"System\State\Shell\Alarms", "Next"); }

        public void Dispose()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(GA))
            {
                // Every test alarm id starts with 3, so only those keys are removed.
                foreach (string sub in k.GetSubKeyNames().Where(s => s.StartsWith("3")))
                    k.DeleteSubKeyTree(sub);
                k.DeleteValue("IDs", false);
                k.DeleteValue("NextAlarmID", false);
            }
        }

        [Fact]
        public void SchedulesTheAlarmsAndWritesTheNextOneForTheClock()
        {
            DateTime ring = D.AddDays(2).AddHours(5.5);
            // Weekly alarm on the weekday of the day after tomorrow at 05:30.
            Alarm(301, 0, "05:30:00", Codes[(int)ring.DayOfWeek], D);
            // One-time alarm already past, so the reload deletes it.
            Alarm(302, 1, "06:00:00", "", D.AddDays(-1).AddHours(6));
            // 399 is not listed in IDs, so its key is removed as unknown.
            Alarm(399, 0, "05:30:00", "MoTuWeThFrSaSu", D);
            Set("301,302");
            Directory.CreateDirectory(Path.GetDirectoryName(State("notifications")));
            // Old lines: a ring from yesterday for 301, a clock.exe entry and another program's
            // entry; only the last must survive.
            File.WriteAllLines(State("notifications"), new[] {
                "901\t2\t" + App + "GAlarmScreen.exe\t301\t" + D.AddDays(-1).ToString("yyyy-MM-dd") + " 05:30:00",
                "902\t2\t\\Windows\\clock.exe\t\t" + D.AddDays(1).ToString("yyyy-MM-dd") + " 07:00:00",
                "903\t2\t\\Windows\\other.exe\tx\t" + D.AddDays(1).ToString("yyyy-MM-dd") + " 07:00:00" });

            Run("");

            // The reload reschedules itself for 23:59:50, moved to tomorrow when that has passed;
            // its midnight wake-up comes five seconds earlier.
            DateTime midnight = D.AddHours(24).AddSeconds(-10);
            Assert.Equal(new[] {
                    Note("\\Windows\\other.exe", "x", D.AddDays(1).AddHours(7)),
                    Note(App + "GAlarmReload.exe", "", midnight < DateTime.Now ? midnight.AddDays(1) : midnight),
                    Note(App + "GAlarmWakeup.exe", "midnight", midnight.AddSeconds(-5)),
                    Ring(301, ring), WakeUp(ring) }, Notes());
            // Event 12 starts the reload.
            Assert.Equal("12\t" + App + "GAlarmReload.exe", File.ReadAllText(State("run_at_event")).Trim());
            Assert.Equal("301", Get(Registry.CurrentUser, GA, "IDs"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(GA + @"\302"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(GA + @"\399"));
            Assert.Equal("301", Get(Registry.CurrentUser, GA, "NextAlarmID"));
            // One bit per weekday with Monday as bit 0: (DayOfWeek + 6) % 7, so a Wednesday ring
            // gives 1 << 2.
            Assert.Equal(new byte[] { (byte)(1 << ((int)(ring.DayOfWeek + 6) % 7)) }, Clock("AlarmDays"));
            Assert.Equal(new byte[] { 1 }, Clock("AlarmFlags"));
            // Minutes after midnight, little-endian: 0x014A is 330, which is 05:30.
            Assert.Equal(new byte[] { 0x4A, 0x01 }, Clock("AlarmTime"));
            // The shell's next alarm is the ring time as a UTC FILETIME in 8 bytes.
            Assert.Equal(BitConverter.GetBytes(ring.ToFileTimeUtc()), ShellNext());
        }

        [Fact]
        public void EachAlarmTypeFindsItsNextTime()
        {
            DateTime once = D.AddDays(3).AddHours(6);
            Alarm(311, 1, "06:00:00", "", once);
            // Two alarms at the same time: the second is moved one minute later.
            Alarm(312, 1, "06:00:00", "", once);
            Alarm(313, 3, "07:00:00", "", D.AddDays(-26).AddHours(7), 2);
            Alarm(314, 4, "", "", D, cron: "15 8 * * *");
            // A cron line of four fields gets no ring, and its alarm line shows -:--.
            Alarm(315, 4, "", "", D, cron: "15 8 * *");
            // Already run today per LastExecution, so the daily alarm rings only from tomorrow.
            Alarm(316, 0, "23:58:00", "MoTuWeThFrSaSu", D, last: D.ToString("yyyyMMdd"));
            Set("311,312,313,314,315,316");

            Run("");

            List<string> notes = Notes();
            Assert.Contains(Ring(311, once), notes);
            Assert.Contains(WakeUp(once), notes);
            Assert.Contains(Ring(312, once.AddMinutes(1)), notes);
            Assert.Contains(Ring(313, D.AddDays(2).AddHours(7)), notes);
            Assert.Single(notes, n => n.Contains("\t314\t") && n.EndsWith(" 08:15:00"));
            Assert.DoesNotContain(notes, n => n.Contains("\t315\t"));
            // Only one ring for 316, tomorrow at 23:58.
            Assert.Equal(new[] { Ring(316, D.AddDays(1).AddHours(23).AddMinutes(58)) }, notes.Where(n => n.Contains("\t316\t")));
            Assert.Equal("08:15", Get(Registry.CurrentUser, GA + @"\314", "PluginAlarmLine"));
            Assert.Equal("15 8 * * *", Get(Registry.CurrentUser, GA + @"\314", "PluginSecondLine"));
            Assert.Equal("-:--", Get(Registry.CurrentUser, GA + @"\315", "PluginAlarmLine"));
        }

        [Fact]
        public void AFarAlarmHasNoDaysAndNoAlarmLeftClearsTheClock()
        {
            Alarm(321, 1, "06:00:00", "", D.AddDays(10).AddHours(6));
            Set("321");
            Run("");
            // Ten days ahead is past the weekday bits, so no day is set, yet the alarm flag stays
            // on.
            Assert.Equal(new byte[] { 0 }, Clock("AlarmDays"));
            Assert.Equal(new byte[] { 1 }, Clock("AlarmFlags"));

            // The same alarm made one-time in the past is deleted, leaving no alarm to schedule.
            Alarm(321, 1, "06:00:00", "", D.AddDays(-1).AddHours(6));
            Run("");
            Assert.Equal("", Get(Registry.CurrentUser, GA, "IDs"));
            Assert.Equal(new byte[] { 0 }, Clock("AlarmFlags"));
            // With no alarm left, the shell's next-alarm value is removed.
            Assert.Null(ShellNext());
            Assert.DoesNotContain(Notes(), n => n.Contains("GAlarmScreen.exe"));
        }

        [Fact]
        public void ARetriedReloadKeepsEachRingAtItsTime()
        {
            DateTime once = D.AddDays(3).AddHours(6);
            Alarm(341, 1, "06:00:00", "", once);
            // A start time without seconds makes the reload fail and run again; 341 must still
            // have one ring at its time.
            Alarm(342, 0, "06:00", "MoTuWeThFrSaSu", D);   // no seconds: the reload fails and is retried
            Set("341,342");
            Run("");
            Assert.Equal(new[] { Ring(341, once) }, Notes().Where(n => n.Contains("GAlarmScreen.exe")));
        }

        [Fact]
        public void SnoozeAddsOnlyItsWakeUp()
        {
            Alarm(331, 1, "06:00:00", "", D.AddDays(3).AddHours(6));
            Set("331");
            Run("");
            string[] before = Table();
            // Snapshot of every file in both Mono registry folders with its content, sorted by
            // path, to detect any registry write.
            Func<string[]> registry = () => new[] { Environment.GetEnvironmentVariable("HOME") + "/.mono/registry", Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") }
                .SelectMany(d => Directory.GetFiles(d, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => f + File.ReadAllText(f))).ToArray();
            string[] values = registry();

            // Taken just before the run, so the snooze wake-up must lie between 1 second before
            // and 5 seconds after it.
            DateTime asked = DateTime.Now.AddSeconds(300);
            Run("snooze 300");

            string[] after = Table();
            // Existing lines keep their order and content, and exactly one line is appended.
            Assert.Equal(before, after.Take(before.Length));
            string[] added = after.Skip(before.Length).Single().Split('\t');
            // Fields after the handle: type 2, the wake-up program and the snooze argument.
            Assert.Equal(new[] { "2", App + "GAlarmWakeup.exe", "snooze" }, added.Skip(1).Take(3));
            Assert.InRange((DateTime.Parse(added[4]) - asked).TotalSeconds, -1, 5);
            // Snooze writes nothing to the registry.
            Assert.Equal(values, registry());
        }
    }
}
