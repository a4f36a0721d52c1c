namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This interface provides access to a process data item.
    /// </summary>
    // Exceptions: ArgumentException, ArgumentNullException
    //
    // Steuerklassen -------------------------------------------------------------
    //
    public interface IProcessDataItem : IItemIdentInfo
    {
        /// <summary>
        /// This method returns the data length of the process data item.
        /// </summary>
        byte GetDataLength();
        /// <summary>
        /// This method reads the current value of the process data item.
        /// </summary>
        // Exceptions: ItemListAccessException, ArgumentException
        bool ReadValue(out ulong value, out string errorMessage);
        /// <summary>
        /// This method returns true if the read-only flag of the process data item
        /// is set.
        /// </summary>
        // Exceptions: ArgumentException, ItemListAccessException
        bool ReadOnly();

        /// <summary>
        /// This method writes a new value to the process data item.
        /// </summary>   
        // Exceptions: ItemListAccessException, ArgumentException
        bool WriteValue(ulong value, out string errorMessage);

        // Exceptions: ItemListAccessException, ArgumentException
        DataDirection GetDataDirection();
    }
}
