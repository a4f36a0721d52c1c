namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This interface marks a device. A device is a topological
    /// pendant for terminal.
    /// </summary>
    public interface IDevice : IItemIdentInfo
    {
        /// <summary>
        /// This method returns a list containing all terminals.
        /// </summary>
        /// <returns>An instance of an IItemList collection.</returns>
        // Exceptions: ItemListAccessException
        IItemList GetTerminalList();
    }
}
