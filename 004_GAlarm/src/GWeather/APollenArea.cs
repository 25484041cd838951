namespace GWeather
{
    /// <summary>
    /// The pollen forecast area of a city, known by its WMO id.
    /// </summary>
    public class APollenArea
    {
        public string WMOID = "";

        public void Read(string wmoId)
        {
            WMOID = wmoId;
        }
    }
}
