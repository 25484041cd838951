/*
 * Tests the alarm popup form and the alarm, reload and cron helpers it uses, through alarm keys
 * under the program's registry root. Alarm writes a test alarm, Value reads a value back and
 * Remove deletes the alarm's key. Tap presses and releases at a layout point through the form's
 * protected mouse handlers, pumping messages while held so repeat timers run. Saving tries to
 * start GAlarmReload.exe; when that file exists the test waits for the reload to finish, and
 * otherwise expects the failed start.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using GAlarm;
using MellaFen;
using Microsoft.Win32;
using Xunit;

public class PopupTests
{
    const string Root = @"HKEY_CURRENT_USER\Software\syvarel\G-Alarm";
    const string Reload = "/Application Data/syvarel/G-Alarm/GAlarmReload.exe";

    public PopupTests()
    {
        // Mono releases a COM image through the forms context it was made in, which is gone
        // when the test domain unloads.
        WindowsFormsSynchronizationContext.AutoInstall = false;
    }

    static void Alarm(long id, int type, string startTime, string oneTime)
    {
        Registry.SetValue(Root + @"\" + id, "StartTime", startTime);
        Registry.SetValue(Root + @"\" + id, "AlarmType", type);
        Registry.SetValue(Root + @"\" + id, "OneTime", oneTime);
    }

    static object Value(long id, string name)
    {
        // An id of 0 reads a value on the root key itself.
        return Registry.GetValue(Root + (id > 0 ? @"\" + id : ""), name, null);
    }

    static void Remove(long id)
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel\G-Alarm\" + id);
    }

    static void Mouse(Form f, string handler, int x, int y)
    {
        // OnMouseDown and OnMouseUp are protected on Control, so they are called through
        // reflection.
        MethodInfo m = typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
        try { m.Invoke(f, new object[] { new MouseEventArgs(MouseButtons.Left, 1, AScale.Scale(x), AScale.Scale(y), 0) }); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }

    // A tap at a point of the 180 by 150 layout, through the form's own mouse handlers.
    static void Tap(Form f, int x, int y, int holdMs = 0)
    {
        Mouse(f, "OnMouseDown", x, y);
        // Messages are pumped every 10 ms during the hold so the form's timers can fire.
        for (DateTime end = DateTime.Now.AddMilliseconds(holdMs); DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
        Mouse(f, "OnMouseUp", x, y);
    }

    static bool ReloadRunning()
    {
        // Looks for any process whose /proc command line names the reload; processes that end or
        // cannot be read mid-scan count as not matching.
        return Directory.GetDirectories("/proc").Any(d =>
        {
            try { return File.ReadAllText(d + "/cmdline").Contains("GAlarmReload.exe"); } catch { return false; }
        });
    }

    [Fact]
    public void StepsHoldsTapsTheClockAndSavesOnOk()
    {
        DateTime past = DateTime.Now.AddDays(-3);
        // The one-time date lies three days back, so saving must move it forward.
        Alarm(9101, 1, "07:15:00", past.Year + "." + past.Month + "." + past.Day + ".7.15.0");
        // A KilledApps value is planted so the reload can be seen removing it.
        Registry.SetValue(Root, "KilledApps", "x");
        PopupForm f = new PopupForm(9101);
        f.Show();
        Tap(f, 67, 68);        // hour up: 08:15
        Tap(f, 112, 68);       // minute down: 08:14
        // Held 1300 ms: one step on the press, then one minute per tick after 800 ms, so the
        // minute ends above 15.
        Tap(f, 157, 68, 1300); // minute up, held: 08:15, then a minute a tick after 800 ms
        Tap(f, 90, 22);        // the clock: 20:xx
        // The reload exists only where the program is installed; otherwise the OK tap must fail on
        // starting it.
        if (File.Exists(Reload))
        {
            Tap(f, 135, 125);
            Assert.True(f.IsDisposed);
            // Waits up to 30 seconds, 300 checks 100 ms apart, for the reload to end.
            for (int i = 0; i < 300 && ReloadRunning(); i++)
                Thread.Sleep(100);
            // The reload built with this tree deletes KilledApps as it starts its work.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "GAlarmReload.exe"))
                Assert.Null(Value(0, "KilledApps"));
        }
        else
            Assert.Throws<Win32Exception>(() => Tap(f, 135, 125));   // the start of the reload was tried

        string[] st = ((string)Value(9101, "StartTime")).Split(':');
        Assert.Equal("20", st[0]);
        // At least 16, since the held button stepped past 15.
        Assert.True(Convert.ToInt32(st[1]) >= 16);
        Assert.Equal("00", st[2]);
        DateTime next = DateTime.Today.AddHours(20).AddMinutes(Convert.ToInt32(st[1]));
        // 20:mm already passed today moves the next alarm to tomorrow.
        if (next < DateTime.Now) next = next.AddDays(1);
        Assert.Equal(next.Year + "." + next.Month + "." + next.Day + ".20." + st[1] + ".0", Value(9101, "OneTime"));
        Assert.Equal(next.ToString(Variables.TimeFormat), Value(9101, "PluginAlarmLine"));
        Assert.Equal(next.ToShortDateString(), Value(9101, "PluginSecondLine"));
        // With no description stored, the saved one is Alarm.
        Assert.Equal("Alarm", Value(9101, "Description"));
        // The alarm's id is added at the end of the IDs list.
        Assert.EndsWith("9101", (string)Value(0, "IDs"));
        Remove(9101);
    }

    [Fact]
    public void CancelWritesNothing()
    {
        Alarm(9102, 0, "06:30:00", "2027.1.2.6.30.0");
        PopupForm f = new PopupForm(9102);
        f.Show();
        Tap(f, 67, 68);
        // The left button at the bottom cancels; the hour step is not saved.
        Tap(f, 45, 125);
        Assert.True(f.IsDisposed);
        Assert.Equal("06:30:00", Value(9102, "StartTime"));
        Assert.Null(Value(9102, "PluginAlarmLine"));
        Remove(9102);
    }

    [Fact]
    public void AnUnknownIdEndsWithoutAWindow()
    {
        // A form for an id with no key disposes itself during construction.
        Assert.True(new PopupForm(9199).IsDisposed);
        // The program's entry point must also return, not hang, for an unknown id.
        typeof(PopupForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "9199" } });
    }

    [Fact]
    public void GetAlarmTakesTheStoredHourAndMinuteWhenStartTimeIsUnreadable()
    {
        // Hour and minute are taken from OneTime, 6:45, when StartTime cannot be parsed.
        Alarm(9103, 1, "x:y:z", "2027.3.4.6.45.0");
        Alarm a = Functions.GetAlarm(9103);
        Assert.Equal(new DateTime(2027, 3, 4, 6, 45, 0), a.OneTime);
        // An alarm without a description reads as Alarm.
        Assert.Equal("Alarm", a.Description);
        Remove(9103);
    }

    [Fact]
    public void CronGivesFalseForADayThatNoListedMonthHasAndReadsLeadingZeros()
    {
        DateTime next = DateTime.MinValue;
        // Fields are minute, hour, day, month and weekday; February 30, April or June 31, hour 24,
        // minute 60 and weekday 8 can never match.
        Assert.False(Cron.NextExecution("0 7 30 2 *", DateTime.Now, ref next));
        Assert.False(Cron.NextExecution("0 7 31 4,6 *", DateTime.Now, ref next));
        Assert.False(Cron.NextExecution("0 24 * * *", DateTime.Now, ref next));
        Assert.False(Cron.NextExecution("60 7 * * *", DateTime.Now, ref next));
        Assert.False(Cron.NextExecution("0 7 * * 8", DateTime.Now, ref next));
        // February 29 matches only in a leap year, so the result lands on such a year's 29th.
        Assert.True(Cron.NextExecution("0 7 29 2 *", DateTime.Now, ref next));
        Assert.Equal(new DateTime(next.Year, 2, 29, 7, 0, 0), next);
        // Leading zeros in every field are read as plain numbers.
        Assert.True(Cron.NextExecution("00 07 01 * *", DateTime.Now, ref next));
        Assert.Equal(new DateTime(next.Year, next.Month, 1, 7, 0, 0), next);
    }
}
