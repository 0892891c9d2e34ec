/*
 * Orientations for the camera view, with None as the last value.
 */
namespace CameraViewControl.Enums
{
    public enum Orientation
    {
        Portrait,
        LandscapeLeft,
        LandscapeRight,
        None
    }
}
