using System;
using System.Collections;
using System.Collections.Generic;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This interface provides a method to access an element in an isolated
    /// collection.
    /// </summary>
    public interface IItemList : IEnumerable<KeyValuePair<string, IItemIdentInfo>>
    {  
        /// <summary>
        /// This method accesses one single element by
        /// the given id.
        /// </summary>
        // Exceptions: ArgumentException
        IItemIdentInfo GetItemByID(string id);
    }
}
