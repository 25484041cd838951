/*
 * Runs one alarm from start to finish. Main records the start time and builds a year-month-day
 * stamp. It then sets up device power and display, reads options and the alarm named by the first
 * argument, and applies the once-per-day and Marketplace/trial gates. Next it handles flight mode,
 * language and the taskbar, and runs frmMain modally. The finally block reverses the power,
 * speaker, taskbar and Running-flag changes and records LastExecution. It then starts the
 * after-alarm steps and the external cleanup program, whether the alarm ran, exited early or
 * threw.
 */
using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GAlarm;
using GAlarm.Marketplace;

namespace GAlarm
{
    /// <summary>
    /// Static entry class that holds only Main.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main takes either a single keyword argument ("show" or "pirate") or an alarm database id
        /// optionally followed by "test".
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {

            // Captured before anything else so the date stamp and later code share one start
            // instant.
            Variables.AlarmStartTime = Functions.Now();

            // "show" returns before the try block, so none of the setup or finally cleanup runs.
            if (args.Length == 1 && args[0] == "show")
            {
                return;
            }

            // Like "show", this path returns before the try block, so no power, registry or file
            // state is touched.
            if (args.Length == 1 && args[0] == "pirate")
            {
                // The text is built by concatenating entries of Variables.RNumbers, some
                // upper-cased, with literal spaces and punctuation.
                string message = Variables.RNumbers[25].ToUpper() + Variables.RNumbers[19] + Variables.RNumbers[5] + " " + Variables.RNumbers[10] + Variables.RNumbers[20] + Variables.RNumbers[7] + " " + Variables.RNumbers[5] + Variables.RNumbers[23] + Variables.RNumbers[9] + Variables.RNumbers[3] + Variables.RNumbers[21] + " " + Variables.RNumbers[10] + " " + Variables.RNumbers[11] + Variables.RNumbers[9] + Variables.RNumbers[20] + Variables.RNumbers[10] + Variables.RNumbers[22] + Variables.RNumbers[7] + Variables.RNumbers[4] + " " + Variables.RNumbers[6] + Variables.RNumbers[7] + Variables.RNumbers[20] + Variables.RNumbers[23] + Variables.RNumbers[9] + Variables.RNumbers[19] + Variables.RNumbers[3] + " " + Variables.RNumbers[19] + Variables.RNumbers[24] + " " + Variables.RNumbers[21].ToUpper() + "-" + Variables.RNumbers[10].ToUpper() + Variables.RNumbers[18] + Variables.RNumbers[10] + Variables.RNumbers[20] + Variables.RNumbers[2] + "! " + Variables.RNumbers[9].ToUpper() + Variables.RNumbers[22] + " " + Variables.RNumbers[16] + Variables.RNumbers[9] + Variables.RNumbers[18] + Variables.RNumbers[18] + " " + Variables.RNumbers[3] + Variables.RNumbers[19] + Variables.RNumbers[22] + " " + Variables.RNumbers[16] + Variables.RNumbers[10] + Variables.RNumbers[15] + Variables.RNumbers[7] + " " + Variables.RNumbers[25] + Variables.RNumbers[19] + Variables.RNumbers[5] + " " + Variables.RNumbers[5] + Variables.RNumbers[11] + " " + Variables.RNumbers[10] + Variables.RNumbers[3] + Variables.RNumbers[4] + " " + Variables.RNumbers[0] + Variables.RNumbers[18] + Variables.RNumbers[19] + Variables.RNumbers[23] + Variables.RNumbers[7] + Variables.RNumbers[23] + " " + Variables.RNumbers[9] + Variables.RNumbers[22] + Variables.RNumbers[23] + Variables.RNumbers[7] + Variables.RNumbers[18] + Variables.RNumbers[24] + " " + Variables.RNumbers[3] + Variables.RNumbers[19] + Variables.RNumbers[16] + "! " + Variables.RNumbers[11].ToUpper() + Variables.RNumbers[18] + Variables.RNumbers[7] + Variables.RNumbers[10] + Variables.RNumbers[23] + Variables.RNumbers[7] + " " + Variables.RNumbers[6] + Variables.RNumbers[9] + Variables.RNumbers[23] + Variables.RNumbers[9] + Variables.RNumbers[22] + " " + Variables.RNumbers[16] + Variables.RNumbers[16] + Variables.RNumbers[16] + "." + Variables.RNumbers[10] + Variables.RNumbers[21] + Variables.RNumbers[7] + Variables.RNumbers[25] + Variables.RNumbers[7] + "." + Variables.RNumbers[4] + Variables.RNumbers[7] + " " + Variables.RNumbers[22] + Variables.RNumbers[19] + " " + Variables.RNumbers[19] + Variables.RNumbers[13] + Variables.RNumbers[22] + Variables.RNumbers[10] + Variables.RNumbers[9] + Variables.RNumbers[3] + " " + Variables.RNumbers[10] + " " + Variables.RNumbers[18] + Variables.RNumbers[7] + Variables.RNumbers[21] + Variables.RNumbers[10] + Variables.RNumbers[18] + " " + Variables.RNumbers[18] + Variables.RNumbers[9] + Variables.RNumbers[0] + Variables.RNumbers[7] + Variables.RNumbers[3] + Variables.RNumbers[23] + Variables.RNumbers[7] + " " + Variables.RNumbers[19] + Variables.RNumbers[24] + " " + Variables.RNumbers[21].ToUpper() + "-" + Variables.RNumbers[10].ToUpper() + Variables.RNumbers[18] + Variables.RNumbers[10] + Variables.RNumbers[20] + Variables.RNumbers[2] + "!";
                // The caption is built from Variables.RNumbers entries in the same way as the
                // message.
                MessageBox.Show(message, Variables.RNumbers[21].ToUpper() + "-" + Variables.RNumbers[10].ToUpper() + Variables.RNumbers[18] + Variables.RNumbers[10] + Variables.RNumbers[20] + Variables.RNumbers[2]);
                return;
            }

            // Stays 0 unless a numeric first argument is parsed. The finally block only writes
            // LastExecution when it is positive, and the error launcher receives it as is.
            long dbid = 0;
            // Holds the status codes returned by ReadAlarms.SaveMann and ReadAlarms.SaveFrau. Each
            // code decides whether Main exits early or sets Variables.TrialLeft.
            int magic = 0;
            // Taskbar height, declared outside the try so the finally block can restore the same
            // value passed to HideTaskbar.
            int tasky = 0;
            // Set by a second argument "test". It skips the already-executed check and prevents
            // LastExecution from being written.
            bool test = false;

            // Built as four-digit year, two-digit month and two-digit day. Two starts on the same
            // calendar day produce the same string, which is what the LastExecution comparison
            // relies on.
            StringBuilder sb = new StringBuilder();
            sb.Append(Variables.AlarmStartTime.Year.ToString("0000")).Append(Variables.AlarmStartTime.Month.ToString("00")).Append(Variables.AlarmStartTime.Day.ToString("00"));

            // starting power requirement
            IntPtr iptrPowerRequirement = IntPtr.Zero;

            // Every exception inside is logged and hands off to GAlarmError.exe. Every path out of
            // it, including the early returns below, goes through the finally cleanup.
            try
            {
                // Debug logging state is read first so the following startup steps can be logged.
                Variables.Debug = Functions.GetReg("Debug", Variables.Debug);
                Debug.W("ScrProg", "Start " + Variables.Version);

                // device power notif on
                Functions.PowerPolicyNotify(Functions.MNPP.SHUTDOWN, true);

                // turn on screen if off
                DisplayCtrl.PowerOn();

                // force power
                Functions.ForcePower();

                // backlight power requirement
                Variables.BKLPower = Functions.SetPowerRequirement("BKL1:", Functions.CEDevicePowerState.D1, 1, System.IntPtr.Zero, 0);

                // delete close
                try
                {
                    // A leftover close file is removed so it does not act on this run. It is
                    // deleted again in finally.
                    if (File.Exists(Functions.StartupPath + @"\close"))
                        File.Delete(Functions.StartupPath + @"\close");
                }
                catch
                {
                }

                //Init picture formats
                Variables.RatRat = Functions.RationalRatio();
                // The shared X and Y ratio values are cached in Variables before any form is
                // created.
                Variables.RatX = Functions.RatX();
                // Filled at the same point as RatX, before frmMain is constructed.
                Variables.RatY = Functions.RatY();

                // The clock format is derived from the UI culture's long time pattern with seconds
                // removed. For example, "HH:mm:ss" becomes "HH:mm" and "H.mm.ss" becomes "H.mm".
                // Patterns that write seconds any other way keep them.
                Variables.TimeFormat = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern;
                // Handles colon-separated patterns.
                Variables.TimeFormat = Variables.TimeFormat.Replace(":ss", string.Empty);
                // Handles dot-separated patterns.
                Variables.TimeFormat = Variables.TimeFormat.Replace(".ss", string.Empty);

                // previous device power
                iptrPowerRequirement = Functions.SetPowerRequirement("SDK1:", Functions.CEDevicePowerState.D0, 1, System.IntPtr.Zero, 0);

                // Convert.ToInt64 throws on a non-numeric argument. That lands in the outer catch
                // with dbid still 0.
                if (args != null && args.Length >= 1)
                {
                    // With no arguments dbid stays 0 and GetAlarm is asked for alarm 0.
                    dbid = Convert.ToInt64(args[0]);
                    // "test" is only recognised as the second of exactly two arguments.
                    if (args.Length == 2 && args[1] == "test") test = true;
                }

                // Loaded before the gates so the once-per-day check can read LastExecution and
                // AlarmType.
                Alarm alarm = Functions.GetAlarm(dbid);
                // Test runs skip the check, so a test can fire an alarm any number of times a day.
                if (!test)
                {
                    // This step only logs that the check is starting.
                    Debug.W("ScrProg", "Check if already executed");
                    // Alarms with AlarmType 4 are exempt. Any other alarm whose LastExecution
                    // equals today's stamp exits here, and the finally block then rewrites the
                    // same stamp.
                    if (alarm.AlarmType != 4 && sb.ToString() == alarm.LastExecution)
                    {
                        // This early exit still runs the finally block.
                        Debug.W("ScrProg", "already executed -> exiting");
                        // Returning here still resets the Running flag and runs the cleanup steps.
                        return;
                    }
                }

                // Outside the Marketplace build, a registry value decides which of the two
                // SaveMann/SaveFrau branches below runs. The Marketplace build skips both and
                // loads options instead.
                if (MarketPlace.Marketplace == false)
                {
                    // The registry value name is assembled from Variables.Numbers entries. A
                    // missing value yields the empty default and leads to the SaveFrau branch.
                    Variables.RegKey = Functions.GetReg(Variables.Numbers[17] + Variables.Numbers[4] + Variables.Numbers[6] + Variables.Numbers[10] + Variables.Numbers[4] + Variables.Numbers[24], "");

                    // Whitespace-only values count as empty.
                    if (Variables.RegKey.Trim().Length > 0)
                    {
                        // Codes 1, 3 and 4 log and exit, and 2 logs and exits with a different
                        // message. Any other code sets TrialLeft to 1000.
                        magic = ReadAlarms.SaveMann(Variables.RegKey);
                        // Codes 1, 3 and 4 share this exit.
                        if (magic == 1 || magic == 3 || magic == 4)
                        {
                            // The log text is assembled from Variables.Numbers entries.
                            Debug.W("ScrProg", Variables.Numbers[22].ToUpper() + Variables.Numbers[17] + Variables.Numbers[14] + Variables.Numbers[13] + Variables.Numbers[6] + " " + Variables.Numbers[18] + Variables.Numbers[4] + Variables.Numbers[17] + Variables.Numbers[8] + Variables.Numbers[0] + Variables.Numbers[11] + " " + Variables.Numbers[13] + Variables.Numbers[20] + Variables.Numbers[12] + Variables.Numbers[1] + Variables.Numbers[4] + Variables.Numbers[17] + "!");
                            // Exits through finally, so LastExecution is still written for a
                            // positive dbid.
                            return;
                        }
                        else if (magic == 2)
                        {
                            // This log text is also assembled from Variables.Numbers entries.
                            Debug.W("ScrProg", Variables.Numbers[8] + Variables.Numbers[13] + Variables.Numbers[21] + Variables.Numbers[0] + Variables.Numbers[11] + Variables.Numbers[8] + Variables.Numbers[3] + " " + Variables.Numbers[14] + Variables.Numbers[22] + Variables.Numbers[13] + Variables.Numbers[4] + Variables.Numbers[17] + " " + Variables.Numbers[8] + Variables.Numbers[13] + Variables.Numbers[5] + Variables.Numbers[14] + Variables.Numbers[17] + Variables.Numbers[12] + Variables.Numbers[0] + Variables.Numbers[19] + Variables.Numbers[8] + Variables.Numbers[14] + Variables.Numbers[13] + "!");
                            // Exits through finally like the branch above.
                            return;
                        }
                        else
                        {
                            // Any code other than 1 to 4, including 0 and negatives, ends here.
                            Variables.TrialLeft = 1000;
                        }
                    }

                    // Checked again rather than using else. It only runs when the key was empty,
                    // because every non-empty path above either returned or set TrialLeft.
                    if (Variables.RegKey.Trim().Length < 1)
                    {
                        // The file at ReadAlarms.JD84r() is created only if absent, so an existing
                        // file keeps its content.
                        if (!File.Exists(ReadAlarms.JD84r()))
                        {
                            // The writer is closed right after writing so SaveFrau can open the
                            // file next.
                            StreamWriter sw;

                            // The same JD84r path is used here and by the File.Exists check above.
                            sw = new StreamWriter(ReadAlarms.JD84r());
                            // The content is whatever ReadAlarms.ScriptKiddie returns for the
                            // current time.
                            sw.Write(ReadAlarms.ScriptKiddie(Functions.Now()));
                            sw.Close();
                        }

                        // Code 0 and code 1 each log and exit. Codes 2 to 12 map to TrialLeft 0 to
                        // 10, so 7 gives 5. Any code above 12 gives 999, and a negative code
                        // leaves TrialLeft unchanged.
                        magic = ReadAlarms.SaveFrau();
                        if (magic == 0)
                        {
                            // Log text assembled from Variables.Numbers entries.
                            Debug.W("ScrProg", Variables.Numbers[19] + Variables.Numbers[17] + Variables.Numbers[8] + Variables.Numbers[0] + Variables.Numbers[11] + " " + Variables.Numbers[21] + Variables.Numbers[4] + Variables.Numbers[17] + Variables.Numbers[18] + Variables.Numbers[8] + Variables.Numbers[14] + Variables.Numbers[13] + " " + Variables.Numbers[4] + Variables.Numbers[23] + Variables.Numbers[15] + Variables.Numbers[8] + Variables.Numbers[17] + Variables.Numbers[4] + Variables.Numbers[3] + "!");
                            // Exits through finally.
                            return;
                        }
                        else if (magic == 1)
                        {
                            // Log text assembled from Variables.Numbers entries.
                            Debug.W("ScrProg", Variables.Numbers[1] + Variables.Numbers[17] + Variables.Numbers[14] + Variables.Numbers[10] + Variables.Numbers[4] + Variables.Numbers[13] + " " + Variables.Numbers[8] + Variables.Numbers[13] + Variables.Numbers[18] + Variables.Numbers[19] + Variables.Numbers[0] + Variables.Numbers[11] + Variables.Numbers[11] + Variables.Numbers[0] + Variables.Numbers[19] + Variables.Numbers[8] + Variables.Numbers[14] + Variables.Numbers[13] + "!");
                            // Exits through finally.
                            return;
                        }
                        else if (magic > 1)
                        {
                            // Each branch from 2 to 12 sets TrialLeft to magic minus 2.
                            if (magic == 2)
                            {
                                // magic 2 maps to 0, the low end of the mapped range.
                                Variables.TrialLeft = 0;
                            }
                            else if (magic == 3)
                            {
                                // magic 3 gives 1.
                                Variables.TrialLeft = 1;
                            }
                            else if (magic == 4)
                            {
                                // magic 4 gives 2.
                                Variables.TrialLeft = 2;
                            }
                            else if (magic == 5)
                            {
                                // magic 5 gives 3.
                                Variables.TrialLeft = 3;
                            }
                            else if (magic == 6)
                            {
                                // magic 6 gives 4.
                                Variables.TrialLeft = 4;
                            }
                            else if (magic == 7)
                            {
                                // magic 7 gives 5.
                                Variables.TrialLeft = 5;
                            }
                            else if (magic == 8)
                            {
                                // magic 8 gives 6.
                                Variables.TrialLeft = 6;
                            }
                            else if (magic == 9)
                            {
                                // magic 9 gives 7.
                                Variables.TrialLeft = 7;
                            }
                            else if (magic == 10)
                            {
                                // magic 10 gives 8.
                                Variables.TrialLeft = 8;
                            }
                            else if (magic == 11)
                            {
                                // magic 11 gives 9.
                                Variables.TrialLeft = 9;
                            }
                            else if (magic == 12)
                            {
                                // magic 12 gives 10, the top of the mapped range.
                                Variables.TrialLeft = 10;
                            }
                            else
                            {
                                // Every code of 13 or more lands here.
                                Variables.TrialLeft = 999;
                            }
                        }
                    }
                }
                else
                {
                    // The Marketplace build sets the same value as a non-empty key whose SaveMann
                    // code falls through.
                    Variables.TrialLeft = 1000;
                    // Only this branch calls LoadOptions.
                    Functions.LoadOptions();
                }

                // FLIGHT MODE
                try
                {
                    // PhoneStartAt 0 handles flight mode before the alarm form runs, and 1 handles
                    // it afterwards. Other values skip both blocks.
                    if (Variables.PhoneStartAt == 0)
                    {
                        // The FlightMode registry flag is cleared after the alarm, so it applies
                        // to this run only unless something sets it again.
                        if (Variables.PhoneAlwaysOn || Functions.GetReg("FlightMode", false))
                        {
                            // Initialize is called before querying, and Shutdown after, whether or
                            // not the mode was toggled.
                            FlightMode fm = new FlightMode();
                            fm.Initialize();

                            // Only a result of exactly 1 triggers the toggle. Any other value
                            // leaves the mode alone.
                            int flightmode = fm.IsFlightMode();
                            if (flightmode == 1)
                            {
                                // The toggle comes before the PIN step so the SIM is reachable
                                // when the PIN is sent.
                                fm.ToggleFlightMode();

                                // "-1" is the default meaning no stored PIN.
                                string pinnumber = Functions.GetReg("PIN", "-1");
                                if (pinnumber != "-1")
                                {
                                    // The stored value is decrypted with Crypto.decrypt3des and
                                    // any null characters are removed before use.
                                    pinnumber = Crypto.decrypt3des(pinnumber, "").Replace("\0", "");
                                    // A decrypted PIN of "0" is treated as no PIN to enter.
                                    if (pinnumber != "0")
                                    {
                                        SIM s = new SIM();
                                        s.PIN(pinnumber);
                                    }
                                }
                                // The F4 key is sent only after the toggle.
                                Functions.SendKey(Keys.F4);
                            }
                            // Reached whenever the block is entered, unless an exception is thrown
                            // first.
                            fm.Shutdown();
                        }
                    }
                }
                catch (Exception e1)
                {
                    // A flight-mode failure is logged but does not stop the alarm from running.
                    Debug.W("ScrProg: Flightmode Catch", e1);
                }

                // OVER SPEAKER
                if (Variables.OverSpeaker)
                    Functions.OverSpeaker(true);

                // LANGUAGE
                // load english first in case the selected language miss some text
                Functions.LoadLanguage("english");
                // English is loaded first and the selected language second, so any text the
                // selected language lacks keeps its English value.
                if (Variables.Language != "english")
                {
                    // Runs only when the selected language differs from English.
                    Functions.LoadLanguage(Variables.Language);
                }

                // Resets the system idle timer before the form opens.
                Functions.SystemIdleTimerReset();

                // The taskbar height is the screen height minus the working-area height. With a
                // 320-pixel screen and a 294-pixel working area it is 26.
                tasky = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
                // The same height is passed to frmMain and to ShowTaskbar in finally.
                Functions.HideTaskbar(tasky);

                // run
                Debug.W("ScrProg", "Loading frmAlarm");
                // Running is set to 1 just before the form runs. The finally block sets it back to
                // 0. If the key is missing, neither write happens.
                var rk = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Alarm", true);
                if (rk != null)
                {
                    // A DWORD value of 1.
                    rk.SetValue("Running", 1);
                    // Flushed before closing so the value is written out.
                    rk.Flush(); rk.Close();
                }

                // Receives the alarm loaded above and the taskbar height.
                frmMain frm = new frmMain(alarm, tasky);
                // Application.Run only starts if the form has not been disposed. Either way,
                // execution continues to the post-alarm flight-mode step.
                if (!frm.IsDisposed) Application.Run(frm);
                // Reached after the form closes or when it was never run.
                Debug.W("ScrProg", "Alarm ended");

                // FLIGHT MODE
                try
                {
                    // Same steps as the pre-alarm block, used when PhoneStartAt is 1.
                    if (Variables.PhoneStartAt == 1)
                    {
                        // Same condition as the pre-alarm block.
                        if (Variables.PhoneAlwaysOn || Functions.GetReg("FlightMode", false))
                        {
                            // Same initialize, query and shut-down order as before the alarm.
                            FlightMode fm = new FlightMode();
                            fm.Initialize();

                            // Only exactly 1 toggles.
                            int flightmode = fm.IsFlightMode();
                            if (flightmode == 1)
                            {
                                // The mode is toggled first, then the PIN is entered.
                                fm.ToggleFlightMode();

                                // "-1" means no stored PIN.
                                string pinnumber = Functions.GetReg("PIN", "-1");
                                if (pinnumber != "-1")
                                {
                                    // Decrypted and stripped of null characters as before.
                                    pinnumber = Crypto.decrypt3des(pinnumber, "").Replace("\0", "");
                                    // "0" skips PIN entry.
                                    if (pinnumber != "0")
                                    {
                                        SIM s = new SIM();
                                        s.PIN(pinnumber);
                                    }
                                }
                                // Same key as in the pre-alarm block.
                                Functions.SendKey(Keys.F4);
                            }
                            // Closes the FlightMode instance after use.
                            fm.Shutdown();
                        }
                    }
                }
                catch (Exception e1)
                {
                    // Logged only, so the registry reset and vibration stop below still run.
                    Debug.W("ScrProg: Flightmode Catch", e1);
                }
                // Cleared whatever PhoneStartAt was, so the flag affects only the run that found
                // it set.
                Functions.SetReg("FlightMode", false);

                // Stops any vibration left from the alarm.
                Functions.VibrateStop();
            }
            catch (Exception e)
            {
                // The exception is logged before the error program is launched.
                Debug.W("ScrProg", e);
                // Logged before launching GAlarmError.exe.
                Debug.W("ScrProg", "Launching error vibration...");
                // The launch itself is outside any try. If it throws, that exception leaves Main
                // after the finally block runs.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // Uses the shell to start the program.
                startInfo.UseShellExecute = true;
                // Expected in the same folder as this program.
                startInfo.FileName = Functions.StartupPath + @"\GAlarmError.exe";
                // Passes the alarm id, which is 0 if parsing never succeeded.
                startInfo.Arguments = dbid.ToString();
                // The error program is started without waiting for it to finish.
                Process.Start(startInfo);
            }
            finally
            {
                // Runs on every exit from the try, including early returns.
                var rk = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Alarm", true);
                if (rk != null)
                {
                    // Cleared so the value reads 0 once Main ends.
                    rk.SetValue("Running", 0);
                    // Flushed before closing, matching the earlier write.
                    rk.Flush(); rk.Close();
                }

                // Undoes the speaker change made at startup when OverSpeaker is set.
                if (Variables.OverSpeaker)
                    Functions.OverSpeaker(false);

                // delete close
                try
                {
                    // Removes any close file created during the run.
                    if (File.Exists(Functions.StartupPath + @"\close"))
                        File.Delete(Functions.StartupPath + @"\close");
                }
                catch
                {
                }

                // set alarm LastExecution
                if (dbid > 0 && !test)
                    AlarmWriter.SetAlReg(dbid, "LastExecution", sb.ToString());

                // AfterAlarm
                try
                {
                    // AfterAlarm, ProcReload, taskbar restore, directory cleanup and ga_clean each
                    // sit in their own try, so one failing does not skip the rest.
                    Functions.AfterAlarm();
                }
                catch { }

                try
                {
                    // Its failure is ignored like the others.
                    Functions.ProcReload();
                }
                catch { }

                // The two releases, the power-notification turn-off and Debug.Clear share one try.
                // A throw in the first release skips the rest of this group.
                try
                {
                    // Only releases a handle actually obtained.
                    if (iptrPowerRequirement != IntPtr.Zero) Functions.ReleasePowerRequirement(iptrPowerRequirement);
                    // The backlight handle lives in Variables, so it is zeroed after release to
                    // stop a second release of a stale handle.
                    if (Variables.BKLPower != IntPtr.Zero)
                    {
                        Functions.ReleasePowerRequirement(Variables.BKLPower);
                        // Reset to zero after release.
                        Variables.BKLPower = IntPtr.Zero;
                    }
                    // Turns off the notification enabled at startup.
                    Functions.PowerPolicyNotify(Functions.MNPP.SHUTDOWN, false);

                    // Runs last in this group, after the power calls.
                    Debug.Clear();
                }
                catch { }

                try
                {
                    // Uses the same height that was hidden at startup. If setup threw before tasky
                    // was computed, 0 is passed.
                    Functions.ShowTaskbar(tasky);
                }
                catch { }

                try
                {
                    // A failure to list the folder skips the whole loop.
                    var xxx = Directory.GetDirectories(@"\Application Data\Volatile", "XMEInst*");
                    // Each matching directory under that folder is deleted recursively.
                    foreach (var d in xxx)
                    {
                        // A directory that cannot be deleted does not stop deletion of the others.
                        try
                        {
                            // The second argument removes the directory's contents as well.
                            Directory.Delete(d, true);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                // Started last and not waited on, so it runs after this process has finished its
                // own cleanup.
                try
                {
                    // Expected in the program's own folder.
                    Process.Start(Functions.StartupPath + @"\ga_clean.exe", "");
                }
                catch
                {
                }
            }
        }
    }
}
