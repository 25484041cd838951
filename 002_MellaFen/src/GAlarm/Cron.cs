using System;

namespace GAlarm
{
    class Cron
    {
		private static bool IsInt(string t)
		{
			try
			{
				Convert.ToInt32(t);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Expands one cron field to a comma list, e.g. "1-10/3" gives "1,4,7,10" and "mon-wed"
		/// gives "1,2,3"; any parse error returns "".
		/// </summary>
		public static string ConvertValue(string v)
		{
			try
			{
				v = v.Replace(" ", "").Trim();
				//month names
				v = v.ToLower().Replace("jan", "1").Replace("feb", "2").Replace("mar", "3").Replace("apr", "4").Replace("may", "5").Replace("jun", "6").Replace("jul", "7").Replace("aug", "8").Replace("sep", "9").Replace("oct", "10").Replace("nov", "11").Replace("dec", "12");
				//day of week names
				v = v.Replace("sun", "0").Replace("mon", "1").Replace("tue", "2").Replace("wed", "3").Replace("thu", "4").Replace("fri", "5").Replace("sat", "6");
				string[] lser = v.Split(',');
				string res = "";
				foreach (string h in lser)
				{
					string resp = "";
					//step
					if (h.IndexOf("/") > -1)
					{
						string temp2 = h.Substring(0, h.IndexOf("/"));
						int step = Convert.ToInt32(h.Substring(h.IndexOf("/") + 1));
						int ss = Convert.ToInt32(temp2.Substring(0, temp2.IndexOf("-")));
						int ee = Convert.ToInt32(temp2.Substring(temp2.IndexOf("-") + 1));
						for (int t = ss; t <= ee; t = t + step)
						{
							resp = resp + t.ToString() + ",";
						}
					}
					//simple interval
					else if (h.IndexOf("-") > -1)
					{
						int s = Convert.ToInt32(h.Substring(0, h.IndexOf("-")));
						int e = Convert.ToInt32(h.Substring(h.IndexOf("-") + 1));
						for (int t = s; t <= e; t++)
						{
							resp = resp + t.ToString() + ",";
						}
					}
					else
					{
						resp = resp + Convert.ToInt32(h).ToString() + ",";
					}
					res = res + resp;
				}
				if (res.EndsWith(",")) res = res.Substring(0, res.Length - 1);
				return res.Trim();
			}
			catch { return ""; }
		}

		/// <summary>
		/// Searches forward in whole minutes, recursing into the next month, day, hour or minute
		/// until all fields match; false when the expression is malformed or names no time that occurs.
		/// </summary>
		public static bool NextExecution(string T, DateTime Now, ref DateTime Next)
		{
			Now = Now.AddSeconds(Now.Second * (-1));
			
			DateTime Tut = DateTime.UtcNow;
			// The search never starts earlier than two minutes from now, so a past or imminent Now
			// is moved forward.
			if (Tut.ToLocalTime().AddMinutes(2) >= Now)
			{
				Now = DateTime.UtcNow.ToLocalTime().AddMinutes(2);
				Now = Now.AddSeconds(Now.Second * (-1));
			}
			string[] predv = T.Trim().Split(' ');
			// Exactly five space-separated fields are required; double spaces create an empty
			// field and are rejected below.
			if (predv.Length != 5) return false; //ce pa nisi sestavil prave Crona
			foreach(string w in predv)
			{
				if (w.Trim().Length < 1) return false;
			}
			string strMM = ConvertValue(predv[0].Replace("*", "0-59"));
			string strHH = ConvertValue(predv[1].Replace("*", "0-23"));
			string strD = ConvertValue(predv[2].Replace("*", "0-31"));
			string strM = ConvertValue(predv[3].Replace("*", "1-12"));
			// Both 0 and 7 mean Sunday; "7" is replaced after expansion, which also alters any
			// value containing the digit 7.
			string strDD = ConvertValue(predv[4].Replace("*", "0-6")).Replace("7", "0");
			if (strMM == "" || strHH == "" || strD == "" || strM == "" || strDD == "") return false;
			// A day that none of the listed months has, such as 30 February, is never reached, nor
			// is a time or weekday past the clock's and the week's, such as hour 24.
			bool occurs = false;
			foreach (string m in strM.Split(','))
			{
				int month = Convert.ToInt32(m);
				foreach (string d in strD.Split(','))
					if (month >= 1 && month <= 12 && Convert.ToInt32(d) >= 1 && Convert.ToInt32(d) <= DateTime.DaysInMonth(2000, month)) occurs = true;
			}
			if (!occurs || Array.TrueForAll(strHH.Split(','), v => Convert.ToInt32(v) > 23)
				|| Array.TrueForAll(strMM.Split(','), v => Convert.ToInt32(v) > 59)
				|| Array.TrueForAll(strDD.Split(','), v => Convert.ToInt32(v) > 6)) return false;

			//mesec
			bool istar = false;
			foreach (string ot in strM.Split(','))
			{
				// Matches compare strings; ConvertValue has written every entry without leading
				// zeros, so "05" matches May.
				if (ot == Now.Month.ToString())
				{
					istar = true;
					break;
				}
			}
			if (!istar)
			{
				Now = Now.AddMonths(1);
				// Restarts at the first day of the next month at midnight, since no earlier time
				// that month can match.
				return NextExecution(T, new DateTime(Now.Year, Now.Month, 1, 0, 0, 0), ref Next);
			}
			//dan
			istar = false;
			foreach (string ot in strD.Split(','))
			{
				if (ot == Now.Day.ToString())
				{
					istar = true;
					break;
				}
			}
			if (!istar)
			{
				Now = Now.AddDays(1);
				return NextExecution(T, new DateTime(Now.Year, Now.Month, Now.Day, 0, 0, 0), ref Next);
			}
			istar = false;
			//dan v tednu
			foreach (string ot in strDD.Split(','))
			{
				if (ot == Convert.ToInt32(Now.DayOfWeek).ToString())
				{
					istar = true;
					break;
				}
			}
			if (!istar)
			{
				Now = Now.AddDays(1);
				return NextExecution(T, new DateTime(Now.Year, Now.Month, Now.Day, 0, 0, 0), ref Next);
			}
			istar = false;
			//ura
			foreach (string ot in strHH.Split(','))
			{
				if (ot == Now.Hour.ToString())
				{
					istar = true;
					break;
				}
			}
			if (!istar)
			{
				Now = Now.AddHours(1);               
				return NextExecution(T, new DateTime(Now.Year, Now.Month, Now.Day, Now.Hour, 0, 0), ref Next);
			}
			istar = false;
			//minuta
			foreach (string ot in strMM.Split(','))
			{
				if (ot == Now.Minute.ToString())
				{
					istar = true;
					break;
				}
			}
			if (!istar)
			{
				// Each non-matching minute adds a recursion level, so sparse schedules recurse
				// deeply.
				return NextExecution(T, Now.AddMinutes(1), ref Next);
			}
			Next = Now;
			return true;
		}
	}
}
