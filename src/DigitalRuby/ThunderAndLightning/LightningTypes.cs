/*
 * Enums for the lightning camera projection mode and for whether bolt quality follows the script
 * or a quality setting.
 */
namespace DigitalRuby.ThunderAndLightning
{
    public enum CameraMode
    {
        Auto,
        Perspective,
        OrthographicXY,
        OrthographicXZ,
        Unknown
    }

    public enum LightningBoltQualitySetting
    {
        UseScript,
        LimitToQualitySetting
    }
}
