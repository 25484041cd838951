/*
 * Holds one alarm's settings as public fields, each with a default, and orders alarms by their
 * Description text so that a list of them sorts alphabetically.
 */
using System;
using System.Xml.Serialization;

namespace GAlarm
{
    public class Alarm : IComparable
    {
        public long ID;

		public int AlarmType = 2;
		public string Weekdays = "Mo,Tu,We,Th,Fr,Sa,Su";
		/// <summary>
		/// Evaluated when each Alarm is built, so the default is one day after whatever
		/// GAlarm.Functions.Now() returns at that moment.
		/// </summary>
		public DateTime OneTime = GAlarm.Functions.Now().AddDays(1);
		string _StartTime = "08:00:00";
		public string StartTime { 
			get {return _StartTime;} 
			// Dots and commas become colons, so "7.30" or "7,30,00" is kept as "7:30" or
			// "7:30:00"; no other check is made on the text.
			set {_StartTime = value;
			_StartTime = _StartTime.Replace(".", ":").Replace(",", ":");} 
		}
		public bool Labyrinth;
		public bool Maths;
		public string Description = "";
		public bool Active = true;
		public string Playlist = Functions.StartupPath + "\\galarm.wma|";
		public bool Random = true;
		public int Snooze = 180;
		public int Volume = 60;
		public bool FadeIn = true;
		public bool ForceVolume = true;
		public bool Vibrate = true;
		public int VibrateDelay = 20;
		public bool DeleteAfterExecution = true;
		public int Every = 2;
		public int FadeInDuration = 20;
		public int DecreaseSnooze = 50;
		public int RandomMinSnooze = 30;
		public bool NoMazeAfterSnooze = false;
		public int RepeatMinutes = 0;
		public int RepeatTimes = 0;
		public int MazesNumber = 1;
		public int QuizDifficulty = 1;
		public int PreAmp = -32;
		public int AutoSnooze = 0;
		public int SnoozeMode = 0;
		public bool SnoozeInRelation = false;
		public int ConfirmNeeded = 1;
		public bool ConfirmClose = false;
		public int ConfirmCloseMode = 0;
		public bool ConfirmSnooze = false;
		public int ConfirmSnoozeMode = 0;
		public bool Program = false;
		public string ProgramPath = "";
		public string ProgramArg = "";
		public int Pause = 0;
		public string LastExecution = "";
		public bool TalkingAlarm = false;
		public string TalkingAlarmLocation = "";
		public int TalkingAlarmDelay = 30;
		public int TalkingAlarmInterval = 2;
		public int ExeBacklight = 0;
		public string Cron = "0 */4 * * *";
		public bool ShowNextAlarmInfo = true;
		public bool ExeVibrate = true;

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// Any other argument, null included, falls through to the ArgumentException below.
			if(obj is Alarm)
			{
				Alarm temp = (Alarm)obj;
				return this.Description.CompareTo(temp.Description);
			}
			throw new ArgumentException("object is not an alarm");
		}

		#endregion
	}
}
