/*
 * Stores alarm settings in the current user's registry, one subkey per numeric alarm ID under a
 * shared root whose comma-separated IDs value lists the saved alarms. AddAlarm either deletes an
 * alarm's subkey and drops its ID from that list, or picks an ID, writes each field of an Alarm
 * through the typed SetAlReg overloads, derives two preformatted text lines and appends the ID to
 * the list. ActivateDeactivate flips the Active flag read back through Functions.GetAlReg. Bool,
 * double and string values are stored as text and int and long as DWORD, so anything reading them
 * must parse to match.
 */
using System;
using Microsoft.Win32;

namespace GAlarm
{
    class AlarmWriter
    {
        /// <summary>
        /// Convert.ToString turns the bool into True or False; the static Registry.SetValue with a
        /// full HKEY_CURRENT_USER path creates the alarm subkey when it does not exist yet.
        /// </summary>
        private static void SetAlReg(long id, string val, bool value)
        {
            string t2 = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + (Convert.ToString(id));
            Microsoft.Win32.Registry.SetValue(t2, val, Convert.ToString(value), Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// Convert.ToString follows the current culture, so the decimal separator in the stored
        /// text depends on the user's locale.
        /// </summary>
        private static void SetAlReg(long id, string val, double value)
        {
            string t2 = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + (Convert.ToString(id));
            Microsoft.Win32.Registry.SetValue(t2, val, Convert.ToString(value), Microsoft.Win32.RegistryValueKind.String);
        }

        private static void SetAlReg(long id, string val, int value)
        {
            string t2 = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + (Convert.ToString(id));
            Microsoft.Win32.Registry.SetValue(t2, val, value, Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// The long is written as a 32-bit DWORD; a value outside the Int32 range makes
        /// Registry.SetValue throw an ArgumentException instead of truncating it.
        /// </summary>
        private static void SetAlReg(long id, string val, long value)
        {
            string t2 = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + (Convert.ToString(id));
            Microsoft.Win32.Registry.SetValue(t2, val, value, Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Unlike the other overloads this one opens the key itself with CreateSubKey, which also
        /// creates a missing alarm subkey. The name Playlist is handled apart: its value is a
        /// pipe-separated list spread over separate values in a Playlist subkey rather than one
        /// string.
        /// </summary>
        public static void SetAlReg(long id, string val, string value)
        {
            string t2 = "Software\\syvarel\\G-Alarm\\" + (Convert.ToString(id));
            RegistryKey t = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(t2);
            if (val == "Playlist")
            {
                RegistryKey ylist = t.CreateSubKey("Playlist");
                // Clears every existing entry first so a shorter playlist leaves no stale items
                // behind.
                foreach (String chil in ylist.GetValueNames())
                {
                    ylist.DeleteValue(chil);
                }
                string[] parts = value.Split('|');
                for (int q = 0; q < parts.Length; q++)
                {
                    // Entries are named p plus the zero-padded index, so a|b|c gives p0000, p0001
                    // and p0002; parts that are empty or only spaces are skipped but still use up
                    // their index, so a| |c gives p0000 and p0002.
                    if (parts[q].Replace(" ", "").Length > 0) ylist.SetValue("p" + Convert.ToString(q).PadLeft(4, '0'), parts[q], Microsoft.Win32.RegistryValueKind.String);

                }
                ylist.Close();
                // Removes any Playlist value stored directly on the alarm key so the list exists
                // only in the subkey; the false argument stops this from throwing when there is no
                // such value.
                t.DeleteValue("Playlist",false);
            }
            else
            {
                t.SetValue(val, value, Microsoft.Win32.RegistryValueKind.String);
            }
            t.Close();
        }

        public static void ActivateDeactivate(long EditID)
        {
            // The default of false means an alarm with no Active value becomes active on its first
            // toggle.
            bool t = Functions.GetAlReg(EditID, "Active", false);
            if (t)
            {
                SetAlReg(EditID, "Active", false);
            }
            else
            {
                SetAlReg(EditID, "Active", true);
            }
        }

        /// <summary>
        /// With Remove set, deletes the alarm under EditId and ignores nAlarm; otherwise saves
        /// nAlarm under EditId, allocating a new ID when EditId is negative. It returns true
        /// whenever it completes; failures while deleting keys are swallowed.
        /// </summary>
        public static bool AddAlarm(Alarm nAlarm, long EditId, bool Remove)
        {
            if (Remove)
            {
                try
                {
                    //check for existing childs
                    RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm\\" + EditId.ToString(), true);
                    // Names are collected first and each value is then deleted on its own, with
                    // any failure ignored so the remaining values are still tried.
                    if (k != null)
                    {
                        //delete value in the registry
                        System.Collections.ArrayList tnames = new System.Collections.ArrayList();
                        foreach (String chil in k.GetValueNames())
                        {
                            tnames.Add(chil);
                        }
                        foreach (String chil in tnames)
                        {
                            try
                            {
                                k.DeleteValue(chil, false);
                            }
                            catch
                            {
                            }
                        }
                        k.Flush();
                        k.Close();
                    }

                    //child Playlist
                    k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm\\" + EditId.ToString() + "\\Playlist", true);
                    if (k != null)
                    {
                        //delete value in the registry
                        System.Collections.ArrayList tnames = new System.Collections.ArrayList();
                        foreach (String chil in k.GetValueNames())
                        {
                            tnames.Add(chil);
                        }
                        foreach (String chil in tnames)
                        {
                            try
                            {
                                k.DeleteValue(chil, false);
                            }
                            catch
                            {
                            }
                        }
                        k.Flush();
                        k.Close();
                    }
                    // Deletes the emptied Playlist subkey and then the whole alarm subkey tree;
                    // through the outer catch, a missing key or failure here is ignored and the ID
                    // list is still updated below.
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKey("Software\\syvarel\\G-Alarm\\" + EditId.ToString() + "\\Playlist", false);

                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("Software\\syvarel\\G-Alarm\\" + EditId.ToString());

                }
                catch
                {
                }

                RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm", true);
                if (oKey != null)
                {
                    // Rebuilds IDs without EditId: for 1,3,5 and EditId 3 the loop keeps 1 and 5
                    // and writes 1,5, with olx counting kept entries so commas go only between
                    // them. Empty entries are dropped, and a non-numeric entry makes
                    // Convert.ToInt64 throw out of the method.
                    string mlis = (string)oKey.GetValue("IDs", "");
                    string outp = "";
                    if (mlis.Trim().Length > 0)
                    {
                        string[] t1 = mlis.Split(',');
                        int olx = 0;
                        for (int i = 0; i < t1.Length; i++)
                        {
                            if (t1[i] != null && t1[i].Length > 0 && Convert.ToInt64(t1[i]) != EditId)
                            {
                                olx++;
                                if (olx > 1) outp += ",";
                                outp += t1[i];
                            }
                        }
                    }
                    oKey.SetValue("IDs", outp);
                    oKey.Flush();
                    oKey.Close();
                }

                return true;
            }
            else
            {

                // A negative EditId asks for a new ID: 1 when the list is empty or only commas,
                // otherwise one more than the largest listed ID. For IDs 2,7,4 and EditId -1 it
                // becomes 3, then 8, and stays 8.
                if (EditId < 0)
                {
                    string mlis = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm", "IDs", "");
                    if (mlis.Replace(",", "").Trim().Length < 1)
                    {
                        EditId = 1;
                    }
                    else
                    {
                        foreach (string ti in mlis.Split(','))
                        {
                            if (ti != null && ti.Length > 0 && EditId <= Convert.ToInt64(ti))
                            {
                                EditId = Convert.ToInt64(ti) + 1;
                            }
                        }
                    }

                }


                // Active, LastExecution, Description, the two text lines and the IDs entry are
                // written only for a positive ID; with EditId 0 the other settings still go to
                // subkey 0 but the alarm is not added to IDs. LastExecution is reset to empty on
                // every save.
                if (EditId > 0)
                {
                    SetAlReg(EditId, "Active", nAlarm.Active);
                }
                if (EditId > 0)
                {
                    SetAlReg(EditId, "LastExecution", "");
                }
                // Each call picks its SetAlReg overload from the property's type, which decides
                // whether the value is stored as text or as DWORD.
                SetAlReg(EditId, "StartTime", nAlarm.StartTime);
                SetAlReg(EditId, "Weekdays", nAlarm.Weekdays);

                if (EditId > 0)
                {
                    SetAlReg(EditId, "Description", nAlarm.Description);
                }
                SetAlReg(EditId, "Playlist", nAlarm.Playlist);
                SetAlReg(EditId, "Random", nAlarm.Random);
                SetAlReg(EditId, "Snooze", nAlarm.Snooze);
                SetAlReg(EditId, "Volume", nAlarm.Volume);
                SetAlReg(EditId, "FadeIn", nAlarm.FadeIn);
                SetAlReg(EditId, "Labyrinth", nAlarm.Labyrinth);
                SetAlReg(EditId, "ForceVolume", nAlarm.ForceVolume);
                SetAlReg(EditId, "ConfirmClose", nAlarm.ConfirmClose);
                SetAlReg(EditId, "ConfirmSnooze", nAlarm.ConfirmSnooze);
                SetAlReg(EditId, "ConfirmCloseMode", nAlarm.ConfirmCloseMode);
                SetAlReg(EditId, "ConfirmSnoozeMode", nAlarm.ConfirmSnoozeMode);
                SetAlReg(EditId, "Vibrate", nAlarm.Vibrate);
                SetAlReg(EditId, "VibrateDelay", nAlarm.VibrateDelay);
                SetAlReg(EditId, "Maths", nAlarm.Maths);
                SetAlReg(EditId, "NoMazeAfterSnooze", nAlarm.NoMazeAfterSnooze);
                SetAlReg(EditId, "RepeatMinutes", nAlarm.RepeatMinutes);
                SetAlReg(EditId, "RepeatTimes", nAlarm.RepeatTimes);
                SetAlReg(EditId, "AlarmType", nAlarm.AlarmType);

                // OneTime is stored as year.month.day.hour.minute.0, with hour and minute copied
                // as written from StartTime, so 07:30 contributes 07 and 30 unchanged. A StartTime
                // without a colon throws on Tiarr[1] and the catch uses OneTime's own hour and
                // minute instead.
                string[] Tiarr = nAlarm.StartTime.Split(':');
                string Tis = "";
                try
                {
                    Tis = ((nAlarm.OneTime.Year).ToString() + "." + (nAlarm.OneTime.Month).ToString() + "." + (nAlarm.OneTime.Day).ToString() + "." + Tiarr[0] + "." + Tiarr[1] + ".0");
                }
                catch
                {
                    Tis = ((nAlarm.OneTime.Year).ToString() + "." + (nAlarm.OneTime.Month).ToString() + "." + (nAlarm.OneTime.Day).ToString() + "." + (nAlarm.OneTime.Hour).ToString() + "." + (nAlarm.OneTime.Minute).ToString() + ".0");
                }
                SetAlReg(EditId, "OneTime", Tis);
                SetAlReg(EditId, "DeleteAfterExecution", nAlarm.DeleteAfterExecution);
                SetAlReg(EditId, "Every", nAlarm.Every);
                SetAlReg(EditId, "AutoSnooze", nAlarm.AutoSnooze);
                SetAlReg(EditId, "FadeInDuration", nAlarm.FadeInDuration);
                SetAlReg(EditId, "SnoozeMode", nAlarm.SnoozeMode);
                SetAlReg(EditId, "SnoozeDecrease", nAlarm.DecreaseSnooze);
                SetAlReg(EditId, "SnoozeRandom", nAlarm.RandomMinSnooze);
                SetAlReg(EditId, "MazesNumber", nAlarm.MazesNumber);
                // PreAmp is stored with its sign flipped.
                SetAlReg(EditId, "PreAmp", -1 * nAlarm.PreAmp);
                SetAlReg(EditId, "Program", nAlarm.Program);
                SetAlReg(EditId, "ProgramPath", nAlarm.ProgramPath);
                SetAlReg(EditId, "ProgramArg", nAlarm.ProgramArg);
                SetAlReg(EditId, "Pause", nAlarm.Pause);
                SetAlReg(EditId, "QuizDifficulty", nAlarm.QuizDifficulty);
                SetAlReg(EditId, "ConfirmNeeded", nAlarm.ConfirmNeeded);
                SetAlReg(EditId, "SnoozeInRelation", nAlarm.SnoozeInRelation);
                SetAlReg(EditId, "TalkingAlarm", nAlarm.TalkingAlarm);
                SetAlReg(EditId, "TalkingAlarmDelay", nAlarm.TalkingAlarmDelay);
                SetAlReg(EditId, "TalkingAlarmInterval", nAlarm.TalkingAlarmInterval);
                SetAlReg(EditId, "TalkingAlarmLocation", nAlarm.TalkingAlarmLocation);
                SetAlReg(EditId, "Cron", nAlarm.Cron);

                // PluginAlarmLine and PluginSecondLine hold two preformatted lines chosen by
                // AlarmType: 0 and 2 show StartTime as today's time with localized weekdays, 3
                // also reads seconds and fills a localized every-N template, 1 shows OneTime's
                // time and short date, and 4 the next cron run.
                if (EditId > 0)
                {
                    SetAlReg(EditId, "ShowNextAlarmInfo", nAlarm.ShowNextAlarmInfo);
                    SetAlReg(EditId, "ExeVibrate", nAlarm.ExeVibrate);
                    SetAlReg(EditId, "ExeBacklight", nAlarm.ExeBacklight);

                    if (nAlarm.AlarmType == 0 || nAlarm.AlarmType == 2)
                    {
                        string[] ti = nAlarm.StartTime.Split(':');
                        DateTime dt;
                        // Builds today's date at StartTime's hour and minute; a missing or
                        // non-numeric part or an out-of-range hour or minute throws and falls back
                        // to OneTime's hour and minute.
                        try
                        {
                            dt = new DateTime(Functions.Now().Year, Functions.Now().Month, Functions.Now().Day, Convert.ToInt32(ti[0]), Convert.ToInt32(ti[1]), 0, DateTimeKind.Local);
                        }
                        catch
                        {
                            dt = new DateTime(Functions.Now().Year, Functions.Now().Month, Functions.Now().Day, nAlarm.OneTime.Hour, nAlarm.OneTime.Minute, 0, DateTimeKind.Local);
                        }
                        string res = dt.ToString(Variables.TimeFormat);

                        SetAlReg(EditId, "PluginAlarmLine", res);
                        SetAlReg(EditId, "PluginSecondLine", Functions.LocalizeWeekdays(nAlarm.Weekdays));
                    }
                    else if (nAlarm.AlarmType == 3)
                    {
                        string[] ti = nAlarm.StartTime.Split(':');
                        DateTime dt;
                        try
                        {
                            // Needs hours, minutes and seconds; a StartTime without a seconds part
                            // fails on ti[2] and falls back to OneTime's hour and minute with zero
                            // seconds.
                            dt = new DateTime(Functions.Now().Year, Functions.Now().Month, Functions.Now().Day, Convert.ToInt32(ti[0]), Convert.ToInt32(ti[1]), Convert.ToInt32(ti[2]), DateTimeKind.Local);
                        }
                        catch
                        {
                            dt = new DateTime(Functions.Now().Year, Functions.Now().Month, Functions.Now().Day, nAlarm.OneTime.Hour, nAlarm.OneTime.Minute, 0, DateTimeKind.Local);
                        }
                        string res = dt.ToString(Variables.TimeFormat);
                        SetAlReg(EditId, "PluginAlarmLine", res);
                        // Language entry 85 is a template whose |EVERY| and |WEEKDAY| markers are
                        // replaced by the interval and OneTime's weekday name.
                        SetAlReg(EditId, "PluginSecondLine", Variables.Languages[85].Replace("|EVERY|", Convert.ToString(nAlarm.Every)).Replace("|WEEKDAY|", nAlarm.OneTime.ToString("dddd")));
                    }
                    else if (nAlarm.AlarmType == 1)
                    {
                        string res = nAlarm.OneTime.ToString(Variables.TimeFormat);

                        SetAlReg(EditId, "PluginAlarmLine", res);
                        SetAlReg(EditId, "PluginSecondLine", nAlarm.OneTime.ToShortDateString());
                    }
                    else if (nAlarm.AlarmType == 4)//Cron
                    {
                        DateTime td2 = new DateTime();
                        // NextExecution fills td2 through the ref argument when it returns true;
                        // otherwise a placeholder time and language entry 225 are written.
                        if (Cron.NextExecution(nAlarm.Cron, Functions.Now(), ref td2))
                        {
                            SetAlReg(EditId, "PluginAlarmLine", td2.ToString(GAlarm.Variables.TimeFormat));
                            SetAlReg(EditId, "PluginSecondLine", nAlarm.Cron);
                        }
                        else
                        {
                            SetAlReg(EditId, "PluginAlarmLine", "-:--");
                            SetAlReg(EditId, "PluginSecondLine", Variables.Languages[225]);
                        }
                    }

                    RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm", true);
                    if (oKey != null)
                    {
                        // Removes EditId from IDs and then appends it, so a re-saved alarm appears
                        // once and moves to the end: 1,3,5 saved as 3 becomes 1,5,3. A separating
                        // comma is added only when another ID was kept.
                        string mlis = (string)oKey.GetValue("IDs", "");
                        string outp = "";
                        if (mlis.Trim().Length > 0)
                        {
                            string[] t1 = mlis.Split(',');
                            int olx = 0;
                            for (int i = 0; i < t1.Length; i++)
                            {
                                if (t1[i] != null && t1[i].Length > 0 && Convert.ToInt64(t1[i]) != EditId)
                                {
                                    olx++;
                                    if (olx > 1) outp += ",";
                                    outp += t1[i];
                                }
                            }
                            if (olx > 0)
                            {
                                outp += ",";
                            }
                        }
                        outp += Convert.ToString(EditId);
                        oKey.SetValue("IDs", outp);
                        oKey.Flush();
                        oKey.Close();
                    }

                }
                return true;
            }
        }
    }
}
