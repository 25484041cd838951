using System;
using System.IO;

namespace GAlarm
{
	/// <summary>
	/// The licence and trial check. No registration key is accepted; the trial counts its days
	/// from the first day written into the trial file.
	/// </summary>
	static class ReadAlarms
	{
		const int TrialDays = 14;

		/// <summary>
		/// The trial file.
		/// </summary>
		public static string JD84r()
		{
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, "jd84r");
		}

		/// <summary>
		/// The trial file's content for its first day: the day and a check of it.
		/// </summary>
		public static string ScriptKiddie(DateTime now)
		{
			string day = now.ToString("yyyyMMdd");
			return day + ":" + Check(day);
		}

		static int Check(string day)
		{
			int c = 7;
			foreach (char ch in day) c = (c * 31 + ch) % 9973;
			return c;
		}

		/// <summary>
		/// Checks a registration key: 1, 2, 3 or 4 refuse it. No key is accepted.
		/// </summary>
		public static int SaveMann(string regKey)
		{
			return 1;
		}

		/// <summary>
		/// The trial: 0 expired, 1 a broken trial file, else the days left + 2. A trial that may
		/// run loads the options.
		/// </summary>
		public static int SaveFrau()
		{
			DateTime first;
			try
			{
				string[] s = File.ReadAllText(JD84r()).Trim().Split(':');
				first = DateTime.ParseExact(s[0], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
				if (s.Length != 2 || s[1] != Check(s[0]).ToString() || first > Functions.Now().Date) return 1;
			}
			catch { return 1; }

			int left = TrialDays - (Functions.Now().Date - first).Days;
			if (left < 0) return 0;
			Functions.LoadOptions();
			return left + 2;
		}
	}
}
