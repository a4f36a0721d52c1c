namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This interface marks a terminal. A terminal is a topological
    /// pendant for device.
    /// </summary>
    //
    // Steuerklassen -------------------------------------------------------------
    //
    public interface ITerminal : IItemIdentInfo
    {
        /// <summary>
        /// This method returns a list containing all process data items.
        /// </summary>
        IItemList GetPdiList();
    }
}
