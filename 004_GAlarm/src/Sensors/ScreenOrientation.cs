/*
 * Device positions an IGSensor reports, including lying face down or face up.
 */
namespace Sensors
{
    public enum ScreenOrientation
    {
        Landscape,
        ReverseLandscape,
        Portrait,
        ReversePortrait,
        FaceDown,
        FaceUp
    }
}
