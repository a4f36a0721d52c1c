namespace TpsViewIntPLC {

    /// <summary>
    /// Indicates the type of a CPU module.
    /// </summary>
    public enum CPUType {
        /// <summary>
        /// The combined PLC and motion CPU.
        /// </summary>
        PM582,
        /// <summary>
        /// The standard PLC CPU.
        /// </summary>
        PM571,
        /// <summary>
        /// The standard motion CPU.
        /// </summary>
        PM581,
        /// <summary>
        /// The combined PLC and motion CPU in a new box.
        /// </summary>
        PM591
    }

    /// <summary>
    /// Indicates the application role of a CPU module.
    /// </summary>
    public enum ApplicationRole {
        /// <summary>
        /// Set the application role to master.
        /// </summary>
        Master,
        /// <summary>
        /// Set the application role to slave.
        /// </summary>
        Slave
    }

    /// <summary>
    /// Indicates current run mode of the controller.
    /// </summary>
    public enum RunMode {
        /// <summary>
        /// Controller restart, all bindings are reset.
        /// </summary>
        Reseted,
        /// <summary>
        /// Controller is running in stop mode
        /// </summary>
        Stopped,
        /// <summary>
        /// Controller is running in run mode
        /// </summary>
        Running
    }

    /// <summary>
    /// Indicates the remaining capacity of the lithium battery.
    /// </summary>
    public enum BatteryLoad {
        /// <summary>
        /// No battery.
        /// </summary>
        None,
        /// <summary>
        /// No remaining charge.
        /// </summary>
        Empty,
        /// <summary>
        /// Less than twenty percent remaining charge.
        /// </summary>
        Below20,
        /// <summary>
        /// Less than fifty percent remaining charge.
        /// </summary>
        Below50,
        /// <summary>
        /// Full charge.
        /// </summary>
        Full
    }

    /// <summary>
    /// Indicates the processor load of the CPU module.
    /// </summary>
    public enum CPULoad {
        /// <summary>
        /// No load.
        /// </summary>
        None,
        /// <summary>
        /// Less than fourty percent processor load.
        /// </summary>
        Below40,
        /// <summary>
        /// Less than sixty percent processor load.
        /// </summary>
        Below60,
        /// <summary>
        /// Less than eighty percent processor load.
        /// </summary>
        Below80,
        /// <summary>
        /// Full processor load.
        /// </summary>
        Full
    }

    /// <summary>
    /// Indicates the slot.
    /// </summary>
    public enum SlotID {
        /// <summary>
        /// No slot.
        /// </summary>
        None = 0,
        /// <summary>
        /// I/O Slot 1.
        /// </summary>
        Slot1 = 1,
        /// <summary>
        /// I/O Slot 2.
        /// </summary>
        Slot2 = 2,
        /// <summary>
        /// I/O Slot 3.
        /// </summary>
        Slot3 = 3
    }

    /// <summary>
    /// Indicates the type of the I/O module.
    /// </summary>
    public enum PanelType {
        /// <summary>
        /// No I/O module.
        /// </summary>
        None = 0,
        /// <summary>
        /// Standard I/O module DC532.
        /// </summary>
        DC532 = 1,
        /// <summary>
        /// Standard I/O module DX522.
        /// </summary>
        DX522 = 2,
        /// <summary>
        /// Standard I/O module AX521.
        /// </summary>
        AX521 = 3
    }

    /// <summary>
    /// Indicates possible diagnosis levels of a PanelType.AX521.
    /// </summary>
    enum DiagnosisLevel {
        /// <summary>
        /// No diagnosis level, i.e. no error.
        /// </summary>
        None,
        /// <summary>
        /// AI 1 disabled, AI 2 enabled.
        /// </summary>
        Error,
        /// <summary>
        /// Wakling light AI 1 0 ... 10 % and/or AI 2 0 ... 10 %.
        /// </summary>
        Level1,
        /// <summary>
        /// Wakling light AI 1 10 ... 25 % and/or AI 2 10 ... 25 %.
        /// </summary>
        Level2,
        /// <summary>
        /// Wakling light AI 1 25 ... 75 % and/or AI 2 25 ... 75 %.
        /// </summary>
        Level3,
        /// <summary>
        /// Walking light AI 1 75 ... 100 % and/or AI 2 75 ... 100 %.
        /// </summary>
        Level4
    }

    /// <summary>
    /// Indicates the current state of an error.
    /// </summary>
    enum ErrorState {
        /// <summary>
        /// No error.
        /// </summary>
        None,
        /// <summary>
        /// Error wasn't acknowledged
        /// </summary>
        Occured,
        /// <summary>
        /// Error was acknowledged.
        /// </summary>
        Acknowledged
    }

    /// <summary>
    /// Each segment is one bit, so a digit's lit segments are combined with |, e.g. Upper |
    /// UpperRight | LowerRight = 0x40 | 0x20 | 0x04 = 0x64. All = 0x7F is the OR of all seven bits
    /// (1 + 2 + 4 + 8 + 16 + 32 + 64 = 127). A new segment needs the next power of two, and All
    /// must be widened to include it. Test a segment with (value &amp; flag) != 0. HasFlag(None) is
    /// always true, and (value &amp; None) is always zero. Because All is defined, ToString on 0x7F
    /// prints "All" instead of the list of segments.
    /// </summary>
    [System.Flags]
    enum LCDLines {
        /// <summary>
        /// No line is turned on.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// The lower segment (in the middle at the bottom) is turned on.
        /// </summary>
        Lower = 0x01,
        /// <summary>
        /// The lower left segment is turned on.
        /// </summary>
        LowerLeft = 0x02,
        /// <summary>
        /// The lower right segment is turned on.
        /// </summary>
        LowerRight = 0x04,
        /// <summary>
        /// The middle segment is turned on.
        /// </summary>
        Center = 0x08,
        /// <summary>
        /// The upper left segment is turned on.
        /// </summary>
        UpperLeft = 0x10,
        /// <summary>
        /// The upper right segment is turned on.
        /// </summary>
        UpperRight = 0x20,
        /// <summary>
        /// The upper segment (in the middle at the top) is turned on.
        /// </summary>
        Upper = 0x40,
        /// <summary>
        /// All segment are turned on.
        /// </summary>
        All = 0x7F
    }

}
