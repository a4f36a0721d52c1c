using System;

namespace DDIWrapper.DataTypes
{
    #region BusState

    /// <summary>
    /// Flags enum: a state word may combine bits, e.g. 0x25 is USER, BF and RUN together. UNKNOWN
    /// is zero, meaning no bit set.
    /// </summary>
    [Flags]
    public enum BusStates : ushort
    {
        /// <summary>
        /// 0x00
        /// </summary>
        UNKNOWN = 0x00,
        /// <summary>
        /// 0x01 - Communcation to Controller is possible.
        /// </summary>
        USER = 0x01,
        /// <summary>
        /// 0x02 - 
        /// </summary>
        PF = 0x02,
        /// <summary>
        /// 0x04 - Communcation to Fieldbus is OK.
        /// </summary>
        BF = 0x04,
        /// <summary>
        /// 0x08 - 
        /// </summary>
        CRTL = 0x08,
        /// <summary>
        /// 0x10 - The underlaying fieldbus can be detected. 
        /// </summary>
        DETECT = 0x10,
        RUN = 0x20,
        ACTIVE = 0x40,
        READY = 0x80
    }

    #endregion
}
