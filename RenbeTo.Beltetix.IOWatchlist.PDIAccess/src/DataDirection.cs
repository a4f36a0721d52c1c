namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This enum enumerates the transfer direction of a process data item.
    /// </summary>
    public enum DataDirection
    {
        /// <summary>
        /// Numeric values are fixed; IBPdi reads only INPUT from the input image and both other
        /// directions from the output image.
        /// </summary>
        INPUT         = 0
      , OUTPUT        = 1
      , INPUT_OUTPUT  = 2
    }  
}
