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
        SXTPU3,
        // The spellings used by the start arguments and the views. SmartTpu3 is the SxTPU3 that the
        // pendant runs on, so the pendant platform is that one too.
        SxTPU10 = SXTPU,
        SxTPU20 = SXTPU2,
        SxTPU30 = SXTPU3,
        SmartTpu3 = SXTPU3,
        PendantPlatform = SXTPU3,
        PCInterface,
        JIM
    }
}
