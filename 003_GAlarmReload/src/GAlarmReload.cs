/*
 * Rebuilds the device's scheduled notifications from alarm definitions kept under the program's
 * settings key in the current user registry. ReloadAlarms clears earlier notifications with
 * ClearHandles, removes subkeys no longer listed, then reads each listed alarm and computes its
 * next ring for four kinds: weekday timer, one-time, every-N-weeks and cron. Each ring is
 * registered through CheckHandle together with a wake-up notification a few seconds earlier. The
 * earliest ring among alarms that show next-alarm info is written to the system clock keys by
 * RegNextAlarm. The static SetAlarms list lets CheckHandle shift rings that would collide within
 * one reload.
 */
using System;
using Microsoft.Win32;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections;

namespace GAlarmReload
{
	/// <summary>
	/// Process-wide settings read by the reload code; Thread is true while ReloadAlarms is running
	/// and is set back to false on its normal exits.
	/// </summary>
	public class Variables {
		public static bool Thread = false;
		public static bool TZChange = true;
		/// <summary>
		/// When true, ReloadAlarms also schedules the -4 notification at 23:59:45, five seconds
		/// before its own 23:59:50 self-reload.
		/// </summary>
		public static bool MidnightWakeUp = true;
		/// <summary>
		/// Written as AlarmText into the system clock key by RegNextAlarm.
		/// </summary>
		public static string DummyName = "Don't touch! I'm a dummy!";
		public static string[] Numbers = {"a","b","c","d","e","f","g","h","i","j","k","l","m","n","o","p","q","r","s","t","u","v","w","x","y","z"};
		/// <summary>
		/// The current UI culture's long time pattern without seconds, e.g. "HH:mm:ss" becomes
		/// "HH:mm"; used for the next-run line of cron alarms.
		/// </summary>
		public static string TimeFormat = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern.Replace(":ss", string.Empty).Replace(".ss", string.Empty);
		/// <summary>
		/// Lead time of every wake-up notification, e.g. a ring at 07:00:00 gets a wake-up at
		/// 06:59:45.
		/// </summary>
		public static int WakeSeconds = 15;
	}

	public class Reload {
		#region Methods

		/// <summary>
		/// Event codes accepted by CeRunAppAtEvent; the shown code passes only TzChange.
		/// </summary>
		public enum ceEvents
		{
			None = 0x0,
			TimeChange = 0x1,
			SyncEnd = 0x2,
			DeviceChange = 0x7,
			RS232Detected = 0x9,
			RestoreEnd = 0xa,
			Wakeup = 0x0b,
			TzChange = 0x0c
		}

		/// <summary>
		/// Ring times registered during the current reload; ReloadAlarms clears it first, and
		/// CheckHandle compares new rings against it to shift duplicates by a minute.
		/// </summary>
		private static ArrayList SetAlarms = new ArrayList();
		/// <summary>
		/// ReloadAlarms increments this on each call and does no work once it exceeds 10.
		/// </summary>
		public static int RetryCount = 0;
		private static string m = "";
		
		/// <summary>
		/// Windows CE call that registers an application to be started when the given system event
		/// occurs.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CeRunAppAtEvent(string appName, ceEvents whichEvent);
		
		public static void ReloadAlarms() {
			// The flag is raised before the retry check so callers see a reload in progress; on
			// the eleventh call it is cleared again and nothing else is touched.
			Variables.Thread = true;
			RetryCount++;
			if (RetryCount > 10) {
				Variables.Thread = false;
				return;
			}
			// Parallel lists: index i holds a ring time, its alarm id and its weekday bitmask,
			// used afterwards to pick the single next alarm.
			ArrayList times = new ArrayList();
			ArrayList ids = new ArrayList();
			ArrayList days = new ArrayList();
			
			// ClearHandles must run before any CheckHandle call, or the old notifications would
			// stay beside the new ones; SetAlarms is emptied so duplicate shifting only sees rings
			// of this run.
			Functions.LoadOptions();
			ClearHandles();
			SetAlarms.Clear();
			// Snapshot of the current time; the weekday look-ahead below reassigns it and restores
			// it to the current time afterwards.
			DateTime zet = Functions.Now();
			// Self-reload at 23:59:50 today, or tomorrow if that is already past; at 23:59:55 it
			// becomes 23:59:50 of the next day.
			DateTime midnight = new DateTime(Functions.Now().Year, Functions.Now().Month, Functions.Now().Day, 23, 59, 50);
			if (midnight < Functions.Now()) {midnight = midnight.AddDays(1);}
			CheckHandle(-1, midnight);

			if (Variables.MidnightWakeUp) {
				DateTime midnightWake = new DateTime(zet.Year, zet.Month, zet.Day, 23, 59, 45, DateTimeKind.Local);
				if (midnightWake < zet) {midnightWake = midnightWake.AddDays(1);}
				CheckHandle(-4, midnightWake);
			}
			
			// Comma-separated subkey names of all alarms; an empty value skips straight to
			// clearing the clock's next alarm.
			string list = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm", "IDs", "");
			if (list != "") {
				// These locals live outside the loop and are passed as defaults to GetAlReg, so a
				// value missing from one alarm's subkey takes the value read for the previous
				// alarm.
				bool active = true;
				string cron = "";
				string weekdays = "";
				string starttime = "";
				DateTime onetime = new DateTime();
				DateTime onetimend = new DateTime();
				string onetimend2 = "";
				bool deleteafterexecution = true;
				bool shownextalarminfo = true;
				int sActiveAlarm = 0;
				long sId = 0;
				int every = 2;
				string LastExec = "";
				DateTime NextExecutionAL = new DateTime();
				DateTime NextWakeUpAL = new DateTime();
				StringBuilder AlDate = new StringBuilder();
				ArrayList de = new ArrayList();
                string[] ids2 = list.Split(new char[] { ',' });
				
				// Deletes the KilledApps value and every subkey not listed in IDs, except "0" and
				// "todaytranslations" (compared case-insensitively); any exception silently
				// abandons this cleanup.
				try {
					RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm", true);
					key.DeleteValue("KilledApps", false);
					foreach (string check in key.GetSubKeyNames()) {
						if (check != "0" && check.ToLower() != "todaytranslations") {
							bool found = false;
							for (int i = 0; i < ids2.Length; i++) {
								if (check == ids2[i]) {
									found = true;
									break;
								}
							}
							if (!found) {
								key.DeleteSubKeyTree(check);
							}
						}
					}
					key.Close();
				} catch {}
				
				// Empty entries, as from a trailing comma in "3,5,", are skipped by the continue;
				// a non-numeric entry makes Convert.ToInt64 throw out of ReloadAlarms.
				for (int k = 0; k < ids2.Length; k++) {
					if (ids2[k] != null && ids2[k].Length > 0) {
						sId = Convert.ToInt64(ids2[k]);
						cron = GetAlReg(sId, "Cron", cron);
						active = GetAlReg(sId, "Active", active);
						starttime = GetAlReg(sId, "StartTime", starttime);
						weekdays = GetAlReg(sId, "Weekdays", weekdays);
						onetimend2 = GetAlReg(sId, "OneTime", onetimend2);
						
						// OneTime is stored as six dot-separated numbers,
						// year.month.day.hour.minute.second; it is parsed for every alarm kind, so
						// fewer than six parts throw here.
						string[] arOnetimend = onetimend2.Split(new char[] { '.' });
						// onetime carries Local kind, onetimend the same clock values with
						// unspecified kind; onetimend is what goes into the next-alarm list.
						onetime = new DateTime(Convert.ToInt32(arOnetimend[0]),Convert.ToInt32(arOnetimend[1]),Convert.ToInt32(arOnetimend[2]),Convert.ToInt32(arOnetimend[3]),Convert.ToInt32(arOnetimend[4]),Convert.ToInt32(arOnetimend[5]),DateTimeKind.Local);
						onetimend = new DateTime(Convert.ToInt32(arOnetimend[0]),Convert.ToInt32(arOnetimend[1]),Convert.ToInt32(arOnetimend[2]),Convert.ToInt32(arOnetimend[3]),Convert.ToInt32(arOnetimend[4]),Convert.ToInt32(arOnetimend[5]));
						sActiveAlarm = GetAlReg(sId, "AlarmType", sActiveAlarm);
						deleteafterexecution = GetAlReg(sId, "DeleteAfterExecution", deleteafterexecution);
						shownextalarminfo = GetAlReg(sId, "ShowNextAlarmInfo", shownextalarminfo);
						every = GetAlReg(sId, "Every", every);
						LastExec = GetAlReg(sId, "LastExecution", LastExec);
						// A placeholder that can never equal an eight-digit yyyyMMdd string, so an
						// alarm without a last execution always passes the comparisons below.
						if (LastExec.Length < 1) {
							LastExec = "asd";
						}

						AlDate = new StringBuilder();
					} else {
						continue;
					}
					
					// Kinds 0 and 2 are weekday timers; they need a start time, at least one
					// weekday and the active flag.
					if (sActiveAlarm == 0 || sActiveAlarm == 2) {
						if (starttime != "" && weekdays != "") {
							if (active) {
								
								// Timer
								bool inserted = false; 
								string day = "";
								// weekdays holds two-letter abbreviations such as "MoWeFr"; the
								// Replace comparison below is true only if today's abbreviation
								// occurs in it.
								if (zet.DayOfWeek == System.DayOfWeek.Monday) { day = "Mo"; }
								if (zet.DayOfWeek == System.DayOfWeek.Tuesday) { day = "Tu"; }
								if (zet.DayOfWeek == System.DayOfWeek.Wednesday) { day = "We"; }
								if (zet.DayOfWeek == System.DayOfWeek.Thursday) { day = "Th"; }
								if (zet.DayOfWeek == System.DayOfWeek.Friday) { day = "Fr"; }
								if (zet.DayOfWeek == System.DayOfWeek.Saturday) { day = "Sa"; }
								if (zet.DayOfWeek == System.DayOfWeek.Sunday) { day = "Su"; }
								if (weekdays.Replace(day, "") != weekdays) {
									string[] split = new string[3];
									// The start time is "hours:minutes:seconds", e.g. "7:30:0";
									// fewer than three parts throw on the index below.
									split = starttime.Split(new char[] { ':' });
									DateTime startTime = new DateTime(zet.Year, zet.Month, zet.Day, Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]), DateTimeKind.Local);
									// AlDate becomes the ring day as yyyyMMdd, matching the format
									// of the LastExecution value it is compared to.
									AlDate.Append(startTime.Year.ToString("0000")).Append(startTime.Month.ToString("00")).Append(startTime.Day.ToString("00"));
									
									DateTime time = new DateTime(zet.Year, zet.Month, zet.Day, Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]));
									DateTime wakeUp = startTime.Subtract(new TimeSpan(0,0,Variables.WakeSeconds));
									// Today's ring is armed only if it is still ahead and today is
									// not already recorded as the last execution, so an alarm that
									// rang today is not armed again for today.
									if (startTime > zet && AlDate.ToString() != LastExec) {
										
										if (shownextalarminfo) {
											times.Add(time);
											ids.Add(sId);
											int dayselect = 0;
											// Day bitmask Mo=1, Tu=2, We=4, Th=8, Fr=16, Sa=32,
											// Su=64; "MoWeFr" gives 1+4+16=21, later written as
											// the clock's AlarmDays.
											if (weekdays.Replace("Mo", "")!=weekdays) { dayselect = dayselect + 1; }
											if (weekdays.Replace("Tu", "")!=weekdays) { dayselect = dayselect + 2; }
											if (weekdays.Replace("We", "")!=weekdays) { dayselect = dayselect + 4; }
											if (weekdays.Replace("Th", "")!=weekdays) { dayselect = dayselect + 8; }
											if (weekdays.Replace("Fr", "")!=weekdays) { dayselect = dayselect + 16; }
											if (weekdays.Replace("Sa", "")!=weekdays) { dayselect = dayselect + 32; }
											if (weekdays.Replace("Su", "")!=weekdays) { dayselect = dayselect + 64; }
											days.Add(dayselect);
										}
										// Registers the ring with the alarm id and a wake-up
										// WakeSeconds earlier; inserted stops the look-ahead below
										// from adding a second ring for this alarm.
										CheckHandle(sId, startTime);
										CheckHandle(-2, wakeUp);
										inserted = true;
										
									}
								}
								// Looks up to seven days ahead: each pass sets zet to midnight and
								// adds k2 days, so on a Friday k2=3 lands on Monday, and k2=7
								// reaches the same weekday next week.
								for (int k2 = 1; k2 <= 7; k2++) {
									zet = new DateTime(zet.Year, zet.Month, zet.Day, 0, 0, 0, DateTimeKind.Local);
									zet = zet.AddDays(k2);
									day = "";
									if (zet.DayOfWeek == System.DayOfWeek.Monday) { day = "Mo"; }
									if (zet.DayOfWeek == System.DayOfWeek.Tuesday) { day = "Tu"; }
									if (zet.DayOfWeek == System.DayOfWeek.Wednesday) { day = "We"; }
									if (zet.DayOfWeek == System.DayOfWeek.Thursday) { day = "Th"; }
									if (zet.DayOfWeek == System.DayOfWeek.Friday) { day = "Fr"; }
									if (zet.DayOfWeek == System.DayOfWeek.Saturday) { day = "Sa"; }
									if (zet.DayOfWeek == System.DayOfWeek.Sunday) { day = "Su"; }
									if (weekdays.Replace(day, "") != weekdays) {
										string[] split = new string[3];
										split = starttime.Split(new char[] { ':' });
										DateTime startTime = new DateTime(zet.Year, zet.Month, zet.Day, Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]), DateTimeKind.Local);
										AlDate.Append(startTime.Year.ToString("0000")).Append(startTime.Month.ToString("00")).Append(startTime.Day.ToString("00"));
										
										DateTime time = new DateTime(zet.Year, zet.Month, zet.Day, Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]));
										DateTime wakeUp = startTime.Subtract(new TimeSpan(0,0,Variables.WakeSeconds));
										// Only the first matching day gets a ring, because
										// inserted is already true once today or an earlier day in
										// this loop has registered one.
										if (!inserted && startTime > zet && AlDate.ToString() != LastExec) {
											
											if (shownextalarminfo) {
												times.Add(time);
												ids.Add(sId);
												int dayselect = 0;
												if (weekdays.Replace("Mo", "")!=weekdays) { dayselect = dayselect + 1; }
												if (weekdays.Replace("Tu", "")!=weekdays) { dayselect = dayselect + 2; }
												if (weekdays.Replace("We", "")!=weekdays) { dayselect = dayselect + 4; }
												if (weekdays.Replace("Th", "")!=weekdays) { dayselect = dayselect + 8; }
												if (weekdays.Replace("Fr", "")!=weekdays) { dayselect = dayselect + 16; }
												if (weekdays.Replace("Sa", "")!=weekdays) { dayselect = dayselect + 32; }
												if (weekdays.Replace("Su", "")!=weekdays) { dayselect = dayselect + 64; }
												days.Add(dayselect);
											}
											CheckHandle(sId, startTime);
											CheckHandle(-2, wakeUp);
											inserted = true;
											
										}
									}
									// Restores the real current time so the next pass counts its
									// offset from today and later alarms see the present.
									zet = Functions.Now();
								}
							}
						}
					} else if (sActiveAlarm == 1 && onetime > Functions.Now() && active != false) {
						// One Time Alarm
						AlDate.Append(onetime.Year.ToString("0000")).Append(onetime.Month.ToString("00")).Append(onetime.Day.ToString("00"));
						if (AlDate.ToString() != LastExec) {
							if (shownextalarminfo) {
								times.Add(onetimend);
								ids.Add(sId);
								int dayselect = 0;
								// A one-time ring carries only the bit of its own weekday, e.g. a
								// Thursday gives 8.
								if (onetime.DayOfWeek == System.DayOfWeek.Monday) { dayselect += 1; }
								if (onetime.DayOfWeek == System.DayOfWeek.Tuesday) { dayselect += 2; }
								if (onetime.DayOfWeek == System.DayOfWeek.Wednesday) { dayselect += 4; }
								if (onetime.DayOfWeek == System.DayOfWeek.Thursday) { dayselect += 8; }
								if (onetime.DayOfWeek == System.DayOfWeek.Friday) { dayselect += 16; }
								if (onetime.DayOfWeek == System.DayOfWeek.Saturday) { dayselect += 32; }
								if (onetime.DayOfWeek == System.DayOfWeek.Sunday) { dayselect += 64; }
								days.Add(dayselect);
							}
							// Alarm für wecken (nur bei OneTime)
							CheckHandle(sId, onetime);
							// Wake-up notification WakeSeconds before the one-time ring.
							NextWakeUpAL = onetime.Subtract(new TimeSpan(0,0,Variables.WakeSeconds));
							CheckHandle(-2, NextWakeUpAL);
							sId = 0;
						}
					} else if (sActiveAlarm == 1 && onetime < Functions.Now() && deleteafterexecution != false) {
						RemoveAlarm(sId);
						sId = 0;
					} else if (sActiveAlarm == 3 && starttime != "" && active != false && every > 0) {
						// Sleeping Times
						NextExecutionAL = onetime;
						NextWakeUpAL = onetimend;

						// Catches up in steps of 7*every days; with every=2 and a first ring 20
						// days ago, +14 days is still 6 days past, so +28 gives a ring 8 days
						// ahead.
						while (NextExecutionAL < Functions.Now()) {
							NextExecutionAL = NextExecutionAL.AddDays(7 * every);
							NextWakeUpAL = NextWakeUpAL.AddDays(7 * every);
						}
						AlDate.Append(NextExecutionAL.Year.ToString("0000")).Append(NextExecutionAL.Month.ToString("00")).Append(NextExecutionAL.Day.ToString("00"));
						if (AlDate.ToString() != LastExec) {
							if (shownextalarminfo) {
								// NextWakeUpAL here still has the same clock time as
								// NextExecutionAL, because both advanced by the same steps; it is
								// reused for the real wake-up time below.
								times.Add(NextWakeUpAL);
								ids.Add(sId);
								int dayselect = 0;
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Monday) { dayselect += 1; }
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Tuesday) { dayselect += 2; }
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Wednesday) { dayselect += 4; }
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Thursday) { dayselect += 8; }
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Friday) { dayselect += 16; }
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Saturday) { dayselect += 32; }
								if (NextExecutionAL.DayOfWeek == System.DayOfWeek.Sunday) { dayselect += 64; }
								days.Add(dayselect);
							}
							CheckHandle(sId, NextExecutionAL);
							NextWakeUpAL = NextExecutionAL.Subtract(new TimeSpan(0,0,Variables.WakeSeconds));
							CheckHandle(-2, NextWakeUpAL);
						}
						sId = 0;
					} else if (sActiveAlarm == 4) {
						// Cron Job
						if (active) {
							DateTime execT = new DateTime();
							// Cron.NextExecution fills execT with the next run after now and
							// returns whether one exists; cron alarms are not compared with
							// LastExecution.
							if (GAlarm.Cron.NextExecution(cron, Functions.Now(), ref execT)) {
								if (shownextalarminfo) {
									times.Add(execT);
									ids.Add(sId);
									int dayselect = 0;
									if (execT.DayOfWeek == System.DayOfWeek.Monday) { dayselect += 1; }
									if (execT.DayOfWeek == System.DayOfWeek.Tuesday) { dayselect += 2; }
									if (execT.DayOfWeek == System.DayOfWeek.Wednesday) { dayselect += 4; }
									if (execT.DayOfWeek == System.DayOfWeek.Thursday) { dayselect += 8; }
									if (execT.DayOfWeek == System.DayOfWeek.Friday) { dayselect += 16; }
									if (execT.DayOfWeek == System.DayOfWeek.Saturday) { dayselect += 32; }
									if (execT.DayOfWeek == System.DayOfWeek.Sunday) { dayselect += 64; }
									days.Add(dayselect);
								}
								NextExecutionAL = execT;
								CheckHandle(sId, NextExecutionAL);
								NextWakeUpAL = NextExecutionAL.Subtract(new TimeSpan(0,0,Variables.WakeSeconds));
								CheckHandle(-2, NextWakeUpAL);
								// The alarm's subkey gets the next run formatted with TimeFormat
								// and the cron text; a missing subkey is skipped.
								RegistryKey nextKey = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm\\" + sId, true);
								if (nextKey != null) {
									nextKey.SetValue("PluginAlarmLine", NextExecutionAL.ToString(Variables.TimeFormat));
									nextKey.SetValue("PluginSecondLine", cron);
									nextKey.Flush();
									nextKey.Close();
								}
							} else {
								// No next run: the subkey shows "-:--" as its next run.
								RegistryKey nextKey = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm\\" + sId, true);
								if (nextKey != null) {
									nextKey.SetValue("PluginAlarmLine", "-:--");
									nextKey.SetValue("PluginSecondLine", cron);
									nextKey.Flush();
									nextKey.Close();
								}
							}
						}
					}
					sId = 0;
				}
			}
			DateTime datum = new DateTime();
			long id = -1;
			int day2 = 0;
			// Picks the earliest entry; the strict comparison keeps the first of equal times, so
			// 08:00, 07:30, 07:30 selects index 1.
			for (int i = 0; i < times.Count; i++) {
				if (i == 0) {
					datum = (DateTime)times[i];
					id = (long)ids[i];
					day2 = (int)days[i];
				} else {
					if (datum > (DateTime)times[i]) {
						datum = (DateTime)times[i];
						id = (long)ids[i];
						day2 = (int)days[i];
					}
				}
			}
			// The earliest ring and its day bitmask go to the system clock, and its alarm id is
			// stored as NextAlarmID.
			if (times.Count > 0) {
				RegNextAlarm(datum, day2);
				Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm", "NextAlarmID", Convert.ToString(id));
			} else {
				try {
					// With nothing to show, the clock's AlarmFlags is set to a single zero byte
					// and the shell's Next value is deleted; any exception, such as a missing key,
					// is swallowed.
					Byte[] flags = {0};
					Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Clock\\0\\", "AlarmFlags", flags, RegistryValueKind.Binary);

					RegistryKey key = Registry.CurrentUser.OpenSubKey("System\\State\\Shell\\Alarms", true);
					key.DeleteValue("Next");
					key.Close();
				} catch {}
			}
			// Reached only on normal completion; an exception thrown earlier leaves Thread set to
			// true.
			Variables.Thread = false;
		}

		/// <summary>
		/// Removes every notification whose application path, lower-cased, contains the tested
		/// marker, which every executable path CheckHandle registers contains, plus stale time
		/// notifications and clock-application notifications of other programs.
		/// </summary>
		public static void ClearHandles() {
			int[] handles = ReloadFunctions.GetUserNotificationHandles();
			for (int i = 0; i < handles.Length; i++) {
				ReloadFunctions.UserNotificationInfoHeader read = new ReloadFunctions.UserNotificationInfoHeader();

				read = ReloadFunctions.GetUserNotification(handles[i]);
				// Handles whose header, trigger or application is missing or empty are left
				// untouched.
				if (read != null) {
					if (read.UserNotificationTrigger != null) {
						if (read.UserNotificationTrigger.Application != null && read.UserNotificationTrigger.Application != "") {
							string app = read.UserNotificationTrigger.Application;
							if (app.ToLower().Replace("galarm", "") != app.ToLower()) {
								ReloadFunctions.ClearUserNotification(handles[i]);
							} else {
								DateTime time = read.UserNotificationTrigger.StartTime;
								// Other applications' time notifications that started more than 12
								// hours ago are removed; at 08:00 one from 19:00 the previous day
								// goes, one from 21:00 stays.
								if (read.UserNotificationTrigger.Type == ReloadFunctions.NotificationType.Time || read.UserNotificationTrigger.Type == ReloadFunctions.NotificationType.ClassicTime) {
									DateTime begin = read.UserNotificationTrigger.StartTime;
									if (begin < Functions.Now().Subtract(new TimeSpan(12,0,0))) {
										ReloadFunctions.ClearUserNotification(handles[i]);
									}
								}
								// This match is case-sensitive, unlike the marker test above.
								if (app.Replace("clocknot.exe", "") != app || app.Replace("Windows\\clock.exe", "") != app) {
									// Clocalarm Application
									ReloadFunctions.ClearUserNotification(handles[i]);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes only notifications of the clock application paths, leaving every other
		/// notification untouched.
		/// </summary>
		public static void ClearClock() {
			int[] handles = ReloadFunctions.GetUserNotificationHandles();
			for (int i = 0; i < handles.Length; i++) {
				ReloadFunctions.UserNotificationInfoHeader read = new ReloadFunctions.UserNotificationInfoHeader();

				read = ReloadFunctions.GetUserNotification(handles[i]);
				if (read != null) {
					if (read.UserNotificationTrigger != null) {
						if (read.UserNotificationTrigger.Application != null && read.UserNotificationTrigger.Application != "") {
							string app = read.UserNotificationTrigger.Application;
							if (app.Replace("clocknot.exe", "") != app || app.Replace("Windows\\clock.exe", "") != app) {
								// Clocalarm Application
								ReloadFunctions.ClearUserNotification(handles[i]);
							}
						}
					}
				}
			}
		}

		private static void RegNextAlarm(DateTime nextAl, int Days) {
			// piece5 keeps the unshifted time for the seven-day test below.
			DateTime piece5 = nextAl;
			// The date is moved back 1600 years before it is stored.
			nextAl = nextAl.AddYears(-1600);
			// Minutes after midnight, e.g. 07:30 gives 450; shifting by whole years leaves the
			// clock time unchanged.
			int target = nextAl.Hour * 60 + nextAl.Minute;
			// A ring more than seven days ahead is stored without weekday bits.
			if (piece5 > Functions.Now().AddDays(7)) {
				Days = 0;
			}
			// Only the low byte of the mask is kept; the largest mask, 127, fits in it.
			byte[] iA = BitConverter.GetBytes(Days);
			// "0x10020=Days"
			byte[] A = { iA[0] };
			// 0x10021=Enable
			byte[] B = { 1 }; 
			// 0x10022=snooze off
			byte[] C = { 20 , 0, 0, 0 };
			// 0x10024=sound file
			string D = (string)Variables.DummyName;
			string E = @"";
			// 0x10025=time (0:00 + Minuten) as byte
			byte[] iF = BitConverter.GetBytes(target); 
			// The two low bytes of the minute count in BitConverter's machine order; on a
			// little-endian device 450 gives 194 and 1.
			byte[] F = { iF[0], iF[1] }; 
			// 0x10026=sound file
			int G = 0;
			// 0x10027=Message Text length
			int H = 24;
			string path = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Clock\0\";
			// All clock values are written in one try block, so the first failing write silently
			// skips the rest.
			try {
				Microsoft.Win32.Registry.SetValue(path, "AlarmDays", A, RegistryValueKind.Binary);
				Microsoft.Win32.Registry.SetValue(path, "AlarmFlags", B, RegistryValueKind.Binary);
				Microsoft.Win32.Registry.SetValue(path, "AlarmNotFlags", C, RegistryValueKind.Binary);
				Microsoft.Win32.Registry.SetValue(path, "AlarmTime", F, RegistryValueKind.Binary);
				Microsoft.Win32.Registry.SetValue(path, "AlarmText", D, RegistryValueKind.String); 
				Microsoft.Win32.Registry.SetValue(path, "AlarmSnd", E, RegistryValueKind.String); 
				Microsoft.Win32.Registry.SetValue(path, "Len_AlarmSND", G, RegistryValueKind.DWord);
				Microsoft.Win32.Registry.SetValue(path, "Len_AlarmText", H, RegistryValueKind.DWord);
			} catch (Exception) {}
			
			try {
				// The old Next value is deleted and the Alarms key recreated; if Next is missing,
				// DeleteValue throws and the recreation is skipped as well.
				RegistryKey key = Registry.CurrentUser.OpenSubKey("System\\State\\Shell\\Alarms", true);
				key.DeleteValue("Next");
				key.Close();
				
				RegistryKey key2 = Registry.CurrentUser.OpenSubKey("System\\State\\Shell", true); 
				key2.CreateSubKey("Alarms").Close();
				key2.Close();
			} catch (Exception) {}
			
			// "Next" Zeit
			try {
				// Stores the year-shifted time as the shell's Next value; errors are ignored.
				AcedRegistry nextAlarm = new AcedRegistry(AcedRootKey.CurrentUser, @"System\State\Shell\Alarms", true);
				nextAlarm.Put("Next", nextAl);   
				nextAlarm.Dispose();
			} catch (Exception) {}
		}

		/// <summary>
		/// Dispatches on ID: a positive ID rings the screen executable with the ID as argument, -1
		/// schedules the self-reload and the time-zone hook, -2 a wake-up, -3 a snooze wake-up, -4
		/// the midnight wake-up; 0 and values below -4 register nothing.
		/// </summary>
		public static void CheckHandle(long ID, DateTime StartTime) {
			// Each date part is cast to short for the SystemTime structure.
			ReloadFunctions.SystemTime abc = new ReloadFunctions.SystemTime((short)StartTime.Year, (short)StartTime.Month, (short)StartTime.Day, (short)StartTime.Hour, (short)StartTime.Minute, (short)StartTime.Second);
			string fileName = ReloadFunctions.GAlarmStartupPath + "\\GAlarmScreen.exe";
			if (ID <= -1) {
				fileName = @"\Application Data\syvarel\G-Alarm\GAlarmReload.exe";
			}
			if (ID > 0) {
				// Because the list is sorted ascending, a shifted time can collide with the next
				// entry and shift again: with 07:00 and 07:01 already set, a new 07:00 becomes
				// 07:02.
				if (SetAlarms.Count > 0) {
					SetAlarms.Sort();
					foreach(DateTime Running in SetAlarms) {
						if (Running == StartTime) {
							StartTime = StartTime.AddMinutes(1);
							abc = new ReloadFunctions.SystemTime((short)StartTime.Year, (short)StartTime.Month, (short)StartTime.Day, (short)StartTime.Hour, (short)StartTime.Minute, (short)StartTime.Second);
						}
					}
				}
				// SetAlarms keeps the rings of the current reload; each reload starts it empty.
				SetAlarms.Add(StartTime);
				
				ReloadFunctions.UserNotificationTrigger trigger = new ReloadFunctions.UserNotificationTrigger();
				trigger.Application = fileName;
				// The alarm id is passed as the program argument so the started screen knows which
				// alarm rang.
				trigger.Arguments = Convert.ToString(ID);
				trigger.StartTime = (DateTime)abc;
				trigger.Type = ReloadFunctions.NotificationType.Time;
				ReloadFunctions.SetUserNotification(trigger, new ReloadFunctions.UserNotification());
			}
			// Also re-registers the time-zone hook, so a time zone change triggers a reload too.
			if (ID == -1) {
				// Recall function at midnight
				TimeChange();
				
				ReloadFunctions.UserNotificationTrigger trigger = new ReloadFunctions.UserNotificationTrigger();
				trigger.Application = @"\Application Data\syvarel\G-Alarm\GAlarmReload.exe";
				trigger.Arguments = "";
				trigger.StartTime = (DateTime)abc;
				trigger.Type = ReloadFunctions.NotificationType.Time;
				ReloadFunctions.SetUserNotification(trigger, new ReloadFunctions.UserNotification());
				
			}
			if (ID == -2) {
				// Time to switch on the device
				ReloadFunctions.UserNotificationTrigger trigger = new ReloadFunctions.UserNotificationTrigger();
				trigger.Application = @"\Application Data\syvarel\G-Alarm\GAlarmWakeup.exe";
				trigger.Arguments = "wakeup";
				trigger.StartTime = (DateTime)abc;
				trigger.Type = ReloadFunctions.NotificationType.Time;
				ReloadFunctions.SetUserNotification(trigger, new ReloadFunctions.UserNotification());
			}
			if (ID == -3) {
				// Time to switch on the device (snooze)
				ReloadFunctions.UserNotificationTrigger trigger = new ReloadFunctions.UserNotificationTrigger();
				trigger.Application = @"\Application Data\syvarel\G-Alarm\GAlarmWakeup.exe";
				trigger.Arguments = "snooze";
				trigger.StartTime = (DateTime)abc;
				trigger.Type = ReloadFunctions.NotificationType.Time;
				ReloadFunctions.SetUserNotification(trigger, new ReloadFunctions.UserNotification());
			}		
			if (ID == -4) {
				ReloadFunctions.UserNotificationTrigger trigger = new ReloadFunctions.UserNotificationTrigger();
				trigger.Application = @"\Application Data\syvarel\G-Alarm\GAlarmWakeup.exe";
				trigger.Arguments = "midnight";
				trigger.StartTime = (DateTime)abc;
				trigger.Type = ReloadFunctions.NotificationType.Time;
				ReloadFunctions.SetUserNotification(trigger, new ReloadFunctions.UserNotification());
			}
			
		}
		
		/// <summary>
		/// Asks the system to start the reload executable on a time zone change; the returned
		/// success flag is ignored.
		/// </summary>
		private static void TimeChange() {
			CeRunAppAtEvent(@"\Application Data\syvarel\G-Alarm\GAlarmReload.exe", ceEvents.TzChange);
		}

		/// <summary>
		/// Reads a value from the alarm's subkey; bool and double defaults are turned into strings
		/// and the stored text is parsed back, so stored booleans are "True" or "False".
		/// </summary>
		private static bool GetAlReg(long id, string val, bool value) {
			string path = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
			string readBackValue2 = (string)Microsoft.Win32.Registry.GetValue(path, val, Convert.ToString(value));
			return Convert.ToBoolean(readBackValue2);
		}

		private static double GetAlReg(long id, string val, double value) {
			string path = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
			string readBackValue2 = (string)Microsoft.Win32.Registry.GetValue(path, val, Convert.ToString(value));
			return Convert.ToDouble(readBackValue2);
		}
		
		/// <summary>
		/// Expects a DWORD value; a value stored as a string makes the cast throw, and a missing
		/// subkey yields null, which also fails the cast.
		/// </summary>
		private static int GetAlReg(long id, string val, int value) {
			string path = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
			int readBackValue2 = (int)Microsoft.Win32.Registry.GetValue(path, val, value);
			return readBackValue2;
		}

		/// <summary>
		/// Reads a 32-bit value; a default beyond the int range makes Convert.ToInt32 throw
		/// OverflowException.
		/// </summary>
		private static long GetAlReg(long id, string val, long value) {
			string path = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
			int readBackValue2 = (int)Microsoft.Win32.Registry.GetValue(path, val, Convert.ToInt32(value));
			return readBackValue2;
		}

		private static string GetAlReg(long id, string val, string value) {
			string path = "HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm\\" + Convert.ToString(id);
			string readBackValue2 = (string)Microsoft.Win32.Registry.GetValue(path, val, value);
			return readBackValue2;
		}
		
		/// <summary>
		/// Deletes the alarm's subkey, ignoring errors, then rebuilds IDs without EditId in the
		/// same order and without empty entries; removing 5 from "3,5,,7" leaves "3,7".
		/// </summary>
		private static void RemoveAlarm(long EditId) {
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm", true);
			try {
				key.DeleteSubKeyTree(Convert.ToString(EditId));
			} catch {}
			key.Close();
			string list = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm", "IDs", "");
			string[] ids2 = list.Split(new char[] { ',' });
			
			string rIDs = "";
			int Cpoint = 0;
			for (int i = 0; i < ids2.Length; i++) {
				if (ids2[i] != null && ids2[i].Length > 0 && Convert.ToInt64(ids2[i]) != EditId) {
					Cpoint++;
					// Cpoint counts kept entries, so a comma goes only between them and never in
					// front of the first.
					if (Cpoint > 1) { rIDs = rIDs + ","; }
					rIDs = rIDs + ids2[i];
				}
			}
			
			Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\syvarel\\G-Alarm", "IDs", rIDs);
		}
		#endregion
	}
}
