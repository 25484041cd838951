/*
 * Writes timestamped lines to a per-day text file in the device root when Variables.Debug is on,
 * and deletes such files once they are more than eight days old. Every file step swallows its
 * exceptions, so logging never throws into the caller.
 */
using System;
using System.Text;
using System.IO;

namespace GAlarm
{
    public class Debug
    {
        public static void Clear()
        {
            try
            {
                // Names are expected as yyyyMMdd followed by the suffix; removing the suffix and
                // the backslashes leaves the eight digits, and a name that fails to parse throws
                // to the outer catch, which ends the scan for the remaining files.
                string[] files = Directory.GetFiles("\\", "*_GAlarmDebug.txt");
                foreach (string s in files)
                {
                    string s2 = s.Replace("_GAlarmDebug.txt", "").Replace("\\", "");
                    DateTime dt = new DateTime(System.Convert.ToInt32(s2.Substring(0, 4)), System.Convert.ToInt32(s2.Substring(4, 2)), System.Convert.ToInt32(s2.Substring(6, 2)));

                    DateTime n = Functions.Now();

                    if ((n - dt) > TimeSpan.FromDays(8))
                        try
                        {
                            File.Delete(s);

                        }
                        catch
                        {
                        }
                }
            }
            catch
            {
            }

        }


        public static void W(String line)
        {
            if (!Variables.Debug) return;

            try
            {
                // The file is opened in append mode and closed after each line, so every call
                // reopens the file for the current day.
                StreamWriter sw = new StreamWriter(new StringBuilder().Append("\\").Append(Functions.Now().Year.ToString("0000")).Append(Functions.Now().Month.ToString("00")).Append(Functions.Now().Day.ToString("00")).Append("_GAlarmDebug.txt").ToString(), true);
                sw.WriteLine(new StringBuilder().Append(Functions.Now().ToShortDateString()).Append(" ").Append(Functions.Now().ToLongTimeString()).Append(": ").Append(line).ToString());
                sw.Close();
                sw = null;
            }
            catch
            {
            }
        }

        public static void W(String part, String line)
        {
            W(new StringBuilder().Append(part).Append(": ").Append(line).ToString());

        }

        public static void W(String part, Exception e)
        {
            // Walks the InnerException chain outermost first, writing one entry per exception.
            while (e != null)
            {
                W(part, new StringBuilder().Append(e.GetType().Name).Append("\r\n").Append(e.Message).Append("\r\n").Append(e.StackTrace).ToString());
                e = e.InnerException;
            }
        }

    }
}
