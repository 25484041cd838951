/*
 * Light levels from darkest to brightest, as ILightSensor reports them.
 */
namespace Sensors
{
    public enum Brightness
    {
        Dark,
        Dim,
        Normal,
        Bright
    }
}
