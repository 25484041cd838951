using System;
using System.Globalization;

namespace GWeather
{
    static class Functions
    {
        /// <summary>
        /// A number as the weather data stores it, with a decimal point or a comma.
        /// </summary>
        public static double ToD(string s)
        {
            return Convert.ToDouble(s.Replace(',', '.'), CultureInfo.InvariantCulture);
        }
    }
}
