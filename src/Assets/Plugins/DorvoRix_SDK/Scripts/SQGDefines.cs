/*
 * Integer codes for club hand, club selection, detection choice and spin mode, each fixed to an
 * explicit value.
 */
namespace Velsalio.Services
{
    public enum ClubHanded
    {
        RIGHTHAND = 0,
        LEFTHAND = 1
    }

    public enum ClubSelect
    {
        PT = 0x07
    }

    public enum DetectSel
    {
        DETECT_SENSOR = 2
    }

    public enum SpinMode
    {
        STANDARD = 0,
        ADVANCED = 1
    }
}
