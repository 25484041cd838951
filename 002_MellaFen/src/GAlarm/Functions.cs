/*
 * Shared static helpers for the alarm app. They resolve the program folder and local time, and
 * read per-alarm values under HKCU\Software\syvarel\G-Alarm\<id> plus global values from that
 * parent key. They also load the skin's foreground colour, localize weekday codes and scale Y
 * coordinates. GetAlarm builds a full Alarm by calling the GetAlReg overloads, which choose how to
 * parse by the type of the default passed in, so each field's current value is also its fallback.
 * LoadColors and ScY read Variables.Skin and Variables.RatRat, which must be set before they run.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using Microsoft.WindowsMobile.Status;
using System.Reflection;
using System.IO;

namespace GAlarm
{
	partial class Functions
	{
        /// <summary>
        /// Directory of the assembly that calls this getter, taken from its CodeBase URI and
        /// converted to a local path; skin folders are looked up under it.
        /// </summary>
        public static string StartupPath
        {
            get
            {
                return Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
            }
        }

        /// <summary>
        /// Local time derived from UTC, so the result carries DateTimeKind.Local.
        /// </summary>
        public static DateTime Now()
        {
            return DateTime.UtcNow.ToLocalTime();
        }

        #region GetReg
        /// <summary>
        /// All per-alarm reads open HKCU\Software\syvarel\G-Alarm\&lt;id&gt; read-only and expect
        /// that key to exist; GetAlarm checks for it before calling them. The bool is stored as
        /// text and passed through Convert.ToBoolean, so "True" and "False" round-trip.
        /// </summary>
        public static bool GetAlReg(long id, string val, bool value)
        {
            string appkey = "Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
            RegistryKey k = Registry.CurrentUser.OpenSubKey(appkey, false);
            string s = (string)k.GetValue(val, Convert.ToString(value));
            k.Close();
            return Convert.ToBoolean(s);
        }
        static double GetAlReg(long id, string val, double value)
        {
            string appkey = "Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
            RegistryKey k = Registry.CurrentUser.OpenSubKey(appkey, false);
            string s = (string)k.GetValue(val, Convert.ToString(value));
            k.Close();
            return Convert.ToDouble(s);
        }
        /// <summary>
        /// Unlike the bool and double overloads, this one expects a DWORD: the boxed value is cast
        /// straight to int.
        /// </summary>
        public static int GetAlReg(long id, string val, int value)
        {
            string appkey = "Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
            RegistryKey k = Registry.CurrentUser.OpenSubKey(appkey, false);
            int i = (int)k.GetValue(val, value);
            k.Close();
            return i;
        }
        /// <summary>
        /// Reads the same DWORD as the int overload and widens it; the default is narrowed with
        /// Convert.ToInt32, so it must fit in an int.
        /// </summary>
        static long GetAlReg(long id, string val, long value)
        {
            string appkey = "Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
            RegistryKey k = Registry.CurrentUser.OpenSubKey(appkey, false);
            int i = (int)k.GetValue(val, Convert.ToInt32(value));
            k.Close();
            return i;
        }
        /// <summary>
        /// "Playlist" is handled specially. When a Playlist subkey exists, its values are joined
        /// into one '|'-terminated string; any other name reads a plain string value.
        /// </summary>
        public static string GetAlReg(long id, string val, string value)
        {
            string appkey = "Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
            RegistryKey k = Registry.CurrentUser.OpenSubKey(appkey, false);
            string s = "";
            if (val == "Playlist")
            {
                RegistryKey playlistk = k.OpenSubKey("Playlist", false);
                if (playlistk != null)
                {
                    System.Collections.ArrayList Playlistv = new System.Collections.ArrayList();
                    // Each entry is built as "name|path" so that sorting orders the entries by
                    // value name; the name is then dropped again.
                    foreach (string pval in playlistk.GetValueNames())
                    {
                        string strPlay = pval + "|" + playlistk.GetValue(pval, "");
                        Playlistv.Add(strPlay);
                    }
                    // This is a string sort, so value names "10" and "2" put the "10" entry first.
                    // Entries with an empty path are skipped, and paths a then b give "a|b|".
                    Playlistv.Sort();
                    for (int i = 0; i < Playlistv.Count; ++i)
                    {
                        string curplay = (string)Playlistv[i];
                        string[] arrplay = curplay.Split('|');
                        if ((arrplay[1] != null) && (arrplay[1].Length > 0))
                            s += arrplay[1] + "|";
                    }
                }
                else
                {
                    // Without the subkey, a single "Playlist" string value is read, defaulting to
                    // empty rather than to the caller's value.
                    s = (string)k.GetValue(val, "");
                }
            }
            else
                s = (string)k.GetValue(val, value);
            k.Close();
            return s;
        }

        /// <summary>
        /// Global settings sit directly under G-Alarm, not under an alarm id, and are read by full
        /// HKCU path so no key has to be opened first.
        /// </summary>
        public static bool GetReg(string val, bool value)
        {
            string HKCUpath = @"HKEY_CURRENT_USER\Software\syvarel\G-Alarm";
            // A missing or unparsable value, or a missing key (null), gives back the caller's
            // default.
            string s = (string)Registry.GetValue(HKCUpath, val, Convert.ToString(value));
            try
            {
                return bool.Parse(s);
            }
            catch { return value; }
        }
        /// <summary>
        /// Same fallback rule as the bool overload: missing or unparsable text returns the given
        /// default.
        /// </summary>
        static double GetReg(string val, double value)
        {
            string HKCUpath = @"HKEY_CURRENT_USER\Software\syvarel\G-Alarm";
            string s = (string)Registry.GetValue(HKCUpath, val, Convert.ToString(value));
            try
            {
                return double.Parse(s);
            }
            catch { return value; }
        }
        /// <summary>
        /// No parsing is done, so the registry text comes back as stored.
        /// </summary>
        public static string GetReg(string val, string value)
        {
            string HKCUpath = @"HKEY_CURRENT_USER\Software\syvarel\G-Alarm";
            string s = (string)Registry.GetValue(HKCUpath, val, value);
            return s;
        }
        #endregion
        
        #region Settings XML Helpers
        /// <summary>
        /// Strips one element's opening and closing tags from a trimmed line: "
        /// &lt;ForegroundRed&gt;200&lt;/ForegroundRed&gt;" gives "200". This only works when the
        /// element sits on a single line with no attributes.
        /// </summary>
        public static string GetXMLValue(string line, string value) 
        {
            return line.Trim().Replace(string.Format("<{0}>", value), "").Replace(string.Format("</{0}>", value), "");
        }

        /// <summary>
        /// Sets Variables.FGColor from the current skin's settings.xml, read line by line. Each
        /// channel starts at 247 and keeps that value when the file or its line is absent.
        /// </summary>
        public static void LoadColors()
        {
            int rf = 247, gf = 247, bf = 247;
            if (System.IO.File.Exists(StartupPath + @"\skins\" +
                Variables.Skin + @"\settings.xml"))
            {
                using (System.IO.StreamReader objReader = new System.IO.StreamReader(
                    Functions.StartupPath + @"\skins\" + Variables.Skin +
                    @"\settings.xml",
                    System.Text.Encoding.Default))
                {
                    string sLine = "";
                    while ((sLine = objReader.ReadLine()) != null)
                    {
                        if (sLine.Length > 0)
                        {
                            // The replace-and-compare works as a contains test. Only the first
                            // matching channel is read from a line, and a channel that appears on
                            // several lines takes its last value.
                            if (!sLine.Replace("ForegroundRed", "").Equals(sLine))
                            {
                                rf = Convert.ToInt32(Functions.GetXMLValue(sLine, "ForegroundRed"));
                            }
                            else if (!sLine.Replace("ForegroundGreen", "").Equals(sLine))
                            {
                                gf = Convert.ToInt32(Functions.GetXMLValue(sLine, "ForegroundGreen"));
                            }
                            else if (!sLine.Replace("ForegroundBlue", "").Equals(sLine))
                            {
                                bf = Convert.ToInt32(Functions.GetXMLValue(sLine, "ForegroundBlue"));
                            }
                        }

                    }
                }
            }
            // Each channel must be in the range 0–255 for Color.FromArgb.
            Variables.FGColor = Color.FromArgb(rf, gf, bf);
        }
        #endregion
        #region Localization Helpers
        /// <summary>
        /// Turns two-letter English weekday codes in s into the current culture's abbreviations,
        /// cut to three characters.
        /// </summary>
        public static string LocalizeWeekdays(string s)
        {
            // These seven fixed dates fall on Monday through Sunday in order, so formatting them
            // with "ddd" yields each abbreviated day name.
            DateTime Mo = new DateTime(2008, 9, 22, 8, 8, 8);
            DateTime Tu = new DateTime(2008, 9, 23, 8, 8, 8);
            DateTime We = new DateTime(2008, 9, 24, 8, 8, 8);
            DateTime Th = new DateTime(2008, 9, 25, 8, 8, 8);
            DateTime Fr = new DateTime(2008, 9, 26, 8, 8, 8);
            DateTime Sa = new DateTime(2008, 9, 27, 8, 8, 8);
            DateTime Su = new DateTime(2008, 9, 28, 8, 8, 8);

            string smo = Mo.ToString("ddd");
            string stu = Tu.ToString("ddd");
            string swe = We.ToString("ddd");
            string sth = Th.ToString("ddd");
            string sfr = Fr.ToString("ddd");
            string ssa = Sa.ToString("ddd");
            string ssu = Su.ToString("ddd");

            if (smo.Length > 3) smo = smo.Substring(0, 3);
            if (stu.Length > 3) stu = stu.Substring(0, 3);
            if (swe.Length > 3) swe = swe.Substring(0, 3);
            if (sth.Length > 3) sth = sth.Substring(0, 3);
            if (sfr.Length > 3) sfr = sfr.Substring(0, 3);
            if (ssa.Length > 3) ssa = ssa.Substring(0, 3);
            if (ssu.Length > 3) ssu = ssu.Substring(0, 3);

            // The replacements run in sequence, so replacement text that contains a later code
            // would be rewritten again. For an English culture, "Mo,Fr" becomes "Mon,Fri".
            return s.Replace("Mo", smo).Replace("Tu", stu).Replace("We", swe)
                .Replace("Th", sth).Replace("Fr", sfr).Replace("Sa", ssa)
                .Replace("Su", ssu);
        }
        #endregion
        /// <summary>
        /// Horizontal coordinates are returned unchanged; only vertical ones are scaled.
        /// </summary>
        public static int ScX(int x)
        {
            return x;
        }
        /// <summary>
        /// Scales by Variables.RatRat and rounds half up for positive values: with a ratio of 1.5,
        /// y = 45 gives 67.5 + 0.5 = 68.
        /// </summary>
        public static int ScY(int y)
        {
            return (int)((Variables.RatRat * y) + 0.5);
        }

        /// <summary>
        /// Returns a default Alarm, with ID left unset, when the key can't be opened; otherwise
        /// every field is read with its current default as the fallback.
        /// </summary>
        public static Alarm GetAlarm(long Id)
        {
            Alarm a = new Alarm();
            RegistryKey k;
            try
            {
                // The key is opened only to test that it exists. It is closed right away, and each
                // field read opens it again.
                k = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm\\" + Convert.ToString(Id), true);
                if (k == null)
                {
                    k.Close();
                    return a;
                }
            }
            catch { return a; }
            k.Close();
            
            a.ID = Id;
            a.StartTime = GetAlReg(Id, "StartTime", a.StartTime);
            a.Active = GetAlReg(Id, "Active", a.Active);
            a.Weekdays = GetAlReg(Id, "Weekdays", a.Weekdays);
            a.Description = GetAlReg(Id, "Description", a.Description);

            // A blank description is replaced by a localized string from Variables.Languages.
            if (a.Description.Trim().Length < 1)
                a.Description = Variables.Languages[1];
            a.Playlist = GetAlReg(Id, "Playlist", a.Playlist);
            a.Random = GetAlReg(Id, "Random", a.Random);
            a.Snooze = GetAlReg(Id, "Snooze", a.Snooze);
            a.Volume = GetAlReg(Id, "Volume", a.Volume);
            a.FadeIn = GetAlReg(Id, "FadeIn", a.FadeIn);
            a.Labyrinth = GetAlReg(Id, "Labyrinth", a.Labyrinth);
            a.ForceVolume = GetAlReg(Id, "ForceVolume", a.ForceVolume);
            a.ConfirmClose = GetAlReg(Id, "ConfirmClose", a.ConfirmClose);
            a.ConfirmSnooze = GetAlReg(Id, "ConfirmSnooze", a.ConfirmSnooze);
            a.ConfirmCloseMode = GetAlReg(Id, "ConfirmCloseMode",
                a.ConfirmCloseMode);
            a.ConfirmSnoozeMode = GetAlReg(Id, "ConfirmSnoozeMode",
                a.ConfirmSnoozeMode);
            a.Vibrate = GetAlReg(Id, "Vibrate", a.Vibrate);
            a.VibrateDelay = GetAlReg(Id, "VibrateDelay", a.VibrateDelay);
            a.Maths = GetAlReg(Id, "Maths", a.Maths);
            a.NoMazeAfterSnooze = GetAlReg(Id, "NoMazeAfterSnooze", a.NoMazeAfterSnooze);
            a.RepeatMinutes = GetAlReg(Id, "RepeatMinutes", a.RepeatMinutes);
            a.RepeatTimes = GetAlReg(Id, "RepeatTimes", a.RepeatTimes);
            a.AlarmType = GetAlReg(Id, "AlarmType", a.AlarmType);
            // OneTime is stored as dot-separated year, month, day, hour, minute and second;
            // StartTime is stored as "HH:mm:ss".
            string stmp = GetAlReg(Id, "OneTime", "1984.06.04.16.23.0");
            string[] OneTime = stmp.Split('.');
            string[] StartTime = a.StartTime.Split(':');
            // The date comes from OneTime and the time of day from StartTime, with seconds set to
            // zero.
            try
            {
                a.OneTime = new DateTime(
                    Convert.ToInt32(OneTime[0]),
                    Convert.ToInt32(OneTime[1]),
                    Convert.ToInt32(OneTime[2]),
                    Convert.ToInt32(StartTime[0]),
                    Convert.ToInt32(StartTime[1]),
                    0, DateTimeKind.Local);
            }
            catch {
                // Second attempt, used if StartTime can't be parsed. It takes the stored hour
                // and minute.
                try
                {
                    a.OneTime = new DateTime(
                        Convert.ToInt32(OneTime[0]),
                        Convert.ToInt32(OneTime[1]),
                        Convert.ToInt32(OneTime[2]),
                        Convert.ToInt32(OneTime[3]),
                        Convert.ToInt32(OneTime[4]),
                        0, DateTimeKind.Local);
                }
                catch
                {
                    // When OneTime itself can't be parsed, the one-time alarm defaults to 08:00
                    // today, or to tomorrow if that moment has already passed.
                    a.OneTime = new DateTime(Functions.Now().Year,
                        Functions.Now().Month, Functions.Now().Day, 8, 0, 0);
                    if (a.OneTime < Functions.Now())
                        a.OneTime = a.OneTime.AddDays(1);
                }
            }
            a.DeleteAfterExecution = GetAlReg(Id, "DeleteAfterExecution", a.DeleteAfterExecution);
            a.AutoSnooze = GetAlReg(Id, "AutoSnooze", a.AutoSnooze);
            a.Every = GetAlReg(Id, "Every", a.Every);
            a.FadeInDuration = GetAlReg(Id, "FadeInDuration", a.FadeInDuration);
            a.SnoozeMode = GetAlReg(Id, "SnoozeMode", a.SnoozeMode);
            // The value names here differ from the field names: "SnoozeDecrease" and
            // "SnoozeRandom".
            a.DecreaseSnooze = GetAlReg(Id, "SnoozeDecrease", a.DecreaseSnooze);
            a.RandomMinSnooze = GetAlReg(Id, "SnoozeRandom", a.RandomMinSnooze);
            a.MazesNumber = GetAlReg(Id, "MazesNumber", a.MazesNumber);
            // The sign is flipped on read, and a missing value flips the default as well, so a
            // stored 6 becomes -6.
            a.PreAmp = -1 * GetAlReg(Id, "PreAmp", a.PreAmp);
            a.Program = GetAlReg(Id, "Program", a.Program);
            a.ProgramPath = GetAlReg(Id, "ProgramPath", a.ProgramPath);
            a.ProgramArg = GetAlReg(Id, "ProgramArg", a.ProgramArg);
            a.Pause = GetAlReg(Id, "Pause", a.Pause);
            a.LastExecution = GetAlReg(Id, "LastExecution", a.LastExecution);
            a.QuizDifficulty = GetAlReg(Id, "QuizDifficulty", a.QuizDifficulty);
            a.ConfirmNeeded = GetAlReg(Id, "ConfirmNeeded", a.ConfirmNeeded);
            a.SnoozeInRelation = GetAlReg(Id, "SnoozeInRelation", a.SnoozeInRelation);
            a.TalkingAlarm = GetAlReg(Id, "TalkingAlarm", a.TalkingAlarm);
            a.TalkingAlarmDelay = GetAlReg(Id, "TalkingAlarmDelay", a.TalkingAlarmDelay);
            a.TalkingAlarmInterval = GetAlReg(Id, "TalkingAlarmInterval", a.TalkingAlarmInterval);
            a.TalkingAlarmLocation = GetAlReg(Id, "TalkingAlarmLocation", a.TalkingAlarmLocation);
            a.Cron = GetAlReg(Id, "Cron", a.Cron);
            a.ShowNextAlarmInfo = GetAlReg(Id, "ShowNextAlarmInfo", a.ShowNextAlarmInfo);
            a.ExeVibrate = GetAlReg(Id, "ExeVibrate", a.ExeVibrate);
            a.ExeBacklight = GetAlReg(Id, "ExeBacklight", a.ExeBacklight);
            return a;
        }
	}
}
