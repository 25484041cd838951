/*
 * Keeps one shared, static table of English weather descriptions that callers look up by position
 * in the array rather than by a key.
 */
namespace GWeather
{
    /// <summary>
    /// The array holds 35 texts, indexes 0 to 34. Indexes 31 and 32 both read "Thunderstorm", so
    /// two codes show the same text, and an index above 34 throws instead of falling back.
    /// </summary>
    static class Variables
    {
        /// <summary>
        /// Weather texts by the index AForecastWeather.ToString gives a weather code; 34 is unknown.
        /// </summary>
        public static string[] Languages = new string[] {
            "Clear", "Partly cloudy", "Cloudy", "Overcast", "Fog", "Freezing fog",
            "Drizzle", "Light drizzle", "Heavy drizzle", "Light freezing drizzle", "Heavy freezing drizzle",
            "Rain", "Light rain", "Moderate rain", "Heavy rain", "Light freezing rain", "Heavy freezing rain",
            "Light sleet", "Heavy sleet", "Snow", "Light snow", "Moderate snow", "Heavy snow",
            "Showers", "Light showers", "Heavy showers", "Violent showers", "Light sleet showers",
            "Heavy sleet showers", "Snow showers", "Heavy snow showers",
            "Thunderstorm", "Thunderstorm", "Thunderstorm with hail", "Unknown" };
    }
}
