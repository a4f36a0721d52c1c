namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This enum enumerates all possible item types.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Numeric values are fixed; TerminalImpl always reports TERMINAL.
        /// </summary>
        PLC = 0
      , DEVICE = 1
      , TERMINAL = 2
      , PDI = 3
    }
}
