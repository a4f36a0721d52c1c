/*
 * Enumerates status-bar states, numbered by default from zero.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    public enum StatusBarStates
    {
        StatusInfo,
        Message,
        Error,
        Warning,
        /// <summary>
        /// These four mirror OpModeTransition's members in the same order.
        /// </summary>
        OpModeChangeManualToAuto,
        OpModeChangeManualToFullSpeed,
        OpModeChangeFullSpeedToAuto,
        OpModeChangeAutoToFullSpeed,
        CloseOpModeDialog,
        TpReadXInputRequired,
        RemoteAccessInfo
    }
}
