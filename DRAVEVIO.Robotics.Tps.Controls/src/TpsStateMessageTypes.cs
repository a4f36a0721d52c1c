/*
 * Enumerates four state message kinds; Acknowledge, at zero, is the default value.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    public enum TpsStateMessageTypes
    {
        Acknowledge,
        Error,
        StartUpFinshed,
        SysFail
    }
}
