/*
 * Lists four directed operating-mode changes, none of them leading back to manual.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    public enum OpModeTransition
    {
        ManualToAuto,
        ManualToFullSpeed,
        FullSpeedToAuto,
        AutoToFullSpeed
    }
}
