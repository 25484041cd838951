using System;

namespace GWeather
{
    /// <summary>
    /// A point in time as the weather data names it: "year-month-day-hour-minute-second" with
    /// unpadded numbers, for example "2010-3-7-12-0-0". A day's own key is its midnight, ending in
    /// "-0-0-0".
    /// </summary>
    public class ADate
    {
        public DateTime Date = DateTime.Today;

        /// <summary>
        /// Returns false and keeps the date when the text is not in that form.
        /// </summary>
        public bool FromString(string s)
        {
            string[] parts = s.Split('-');
            if (parts.Length != 6) return false;
            try
            {
                Date = new DateTime(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]),
                    Convert.ToInt32(parts[3]), Convert.ToInt32(parts[4]), Convert.ToInt32(parts[5]));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}", Date.Year, Date.Month, Date.Day, Date.Hour, Date.Minute, Date.Second);
        }

        /// <summary>
        /// The forecast day: 0 is today, 1 tomorrow; days gone by are negative.
        /// </summary>
        public int DateID()
        {
            return (Date.Date - DateTime.Today).Days;
        }

        /// <summary>
        /// Parts of the day by hour: morning 5-10, midday 11-16, evening 17-21, night 22-4.
        /// </summary>
        public bool IsMorgens()
        {
            return Date.Hour >= 5 && Date.Hour <= 10;
        }

        public bool IsMittags()
        {
            return Date.Hour >= 11 && Date.Hour <= 16;
        }

        public bool IsAbends()
        {
            return Date.Hour >= 17 && Date.Hour <= 21;
        }

        public bool IsNachts()
        {
            return Date.Hour >= 22 || Date.Hour <= 4;
        }
    }
}
