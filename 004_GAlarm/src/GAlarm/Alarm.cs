using System;
using System.Windows.Forms;

namespace GAlarm
{
	/// <summary>
	/// Defaults apply to each new alarm. OneTime starts one day after Functions.Now() at
	/// construction, Snooze is in seconds (180 = 3 minutes) and Every is in minutes.
	/// </summary>
	public class Alarm : IComparable 
	#region Fields
	{
		//The id of the Alarm
		#region ID
		/// <summary>
		/// Holds the ID of the Alarm.
		/// </summary>
		public long ID;
		#endregion

		#region AlarmType
		/// <summary>
		/// 0: Alarm every day
		/// 1: Alarm at specific Weekday(s)
		/// 2: Alarm every second day
		/// 100: Alarm at One Time
		/// </summary>
		public int AlarmType = 2;
		#endregion

		#region Weekdays
		/// <summary>
		/// Weekdays seperated by "," e.g. "Mo, Tu, We, Th, Fr".
		/// </summary>
		public string Weekdays = "Mo,Tu,We,Th,Fr,Sa,Su";
		#endregion

		#region OneTime
		/// <summary>
		/// Date for starting a Alarm in OneTime mode.
		/// </summary>
		public DateTime OneTime = Functions.Now().AddDays(1);
		#endregion

		#region StartTime
		/// <summary>
		/// Always stored with ':' separators; the setter converts '.' and ',' so "07.30.00" becomes
		/// "07:30:00".
		/// </summary>
		private string _StartTime = "08:00:00";
		/// <summary>
		/// String for starting the alarm: "HH:mm:ss".
		/// </summary>
		public string StartTime
		{
			get{return _StartTime;}
			set
			{
				// A null value is stored first and then throws NullReferenceException at the
				// Replace below.
				_StartTime = value;
				_StartTime = _StartTime.Replace(".", ":").Replace(",", ":");
			}
		}
		#endregion

		#region Description
		/// <summary>
		/// User Description of an Alarm.
		/// </summary>
		public string Description = "";
		#endregion

		#region Active
		/// <summary>
		/// Is the alarm active.
		/// </summary>
		public bool Active = true;
		#endregion

		#region Random
		/// <summary>
		/// True if songs should be played in a random order.
		/// </summary>
		public bool Random = true;
		#endregion

		#region Snooze
		/// <summary>
		/// Seconds after user pushes snooze button, until the alarm starts again.
		/// </summary>
		public int Snooze = 180;
		#endregion

		#region Volume
		/// <summary>
		/// Playback volume of the alarm.
		/// </summary>
		public int Volume = 60;
		#endregion

		#region FadeIn
		/// <summary>
		/// Playback volume starts low and increases constantly to the loudness, set in the Alarm.
		/// </summary>
		public bool FadeIn = true;
		#endregion

		#region ForceVolume
		/// <summary>
		/// Force the alarm to use the set volume in the alarm's settings (also if the phone is set to silent).
		/// If true, the phone will automatically deactivate the silent mode for the alarm.
		/// </summary>
		public bool ForceVolume = true;
		#endregion

		#region Vibrate
		/// <summary>
		/// Vibrate phone.
		/// </summary>
		public bool Vibrate = true;
		#endregion

		#region DeleteAfterExecution
		/// <summary>
		/// Delete alarm after execution.
		/// </summary>
		public bool DeleteAfterExecution = true;
		#endregion

		#region Every
		/// <summary>
		/// New alarm in X minutes.
		/// </summary>
		public int Every = 2;
		#endregion

		#region FadeInDuration
		/// <summary>
		/// Duration of FadeIn.
		/// </summary>
		public int FadeInDuration = 20;
		#endregion

		#region VibrateDelay
		/// <summary>
		/// Delay after which vibration starts.
		/// </summary>
		public int VibrateDelay = 20;
		#endregion

		#region DecreaseSnooze
		/// <summary>
		/// Decrease snooze time by X seconds.
		/// </summary>
		public int DecreaseSnooze = 50;
		#endregion

		#region RandomMinSnooze
		/// <summary>
		/// Random snooze minimum value.
		/// </summary>
		public int RandomMinSnooze = 30;
		#endregion

		public bool Labyrinth = false;
		public int MazesNumber = 1;

		public bool Maths = false;
		public int QuizDifficulty = 1;

		public int PreAmp = -32;

		public int ConfirmNeeded = 1;

		public bool Program;
		public string ProgramPath = "";
		public string ProgramArg = "";
		public int Pause;

		public int ExeBacklight;
		public bool ExeVibrate = true;

		public string LastExecution = "";
		
		public bool TalkingAlarm = false;
		public string TalkingAlarmLocation = "";
		public int TalkingAlarmDelay = 30;
		public int TalkingAlarmInterval = 2;

		/// <summary>
		/// Standard cron syntax: minute 0 of every fourth hour.
		/// </summary>
		public string Cron = "0 */4 * * *";
		public bool ShowNextAlarmInfo = true;

		public int AutoSnooze = 0;

		public int SnoozeMode = 0;
		public bool SnoozeInRelation = false;

		public bool ConfirmClose = false;
		public int ConfirmCloseMode = 0;

		public bool ConfirmSnooze = false;
		public int ConfirmSnoozeMode = 0;

		/// <summary>
		/// Entries are terminated by '|'; the default holds one file in the start-up folder.
		/// </summary>
		public string Playlist = Functions.StartupPath + "\\galarm.wma" + "|";
		public bool NoMazeAfterSnooze = false;
		public int RepeatMinutes = 0;
		public int RepeatTimes = 0;
		#endregion 

		public Alarm()
		{
		}

		#region CompareTo
		/// <summary>
		/// Orders alarms by Description using culture-aware comparison. A null or non-Alarm
		/// argument throws ArgumentException; a null Description throws NullReferenceException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is Alarm)
			{
				Alarm other = (Alarm)obj;
				return this.Description.CompareTo(other.Description);
			}
			else throw new ArgumentException("object is not an alarm");
		}
		#endregion
	}
}
