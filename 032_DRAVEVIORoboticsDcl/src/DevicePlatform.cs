namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// The implicit values run 0 to 2, so reordering members changes any stored or transmitted
    /// number.
    /// </summary>
    public enum DevicePlatform
    {
        SXTPU,
        SXTPU2,
        SXTPU3
    }
}
