namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This interface provides general informations about an item.
    /// </summary>
    public interface IItemIdentInfo
    {
        /// <summary>
        /// This method returns the label that belongs to the
        /// language identified by its ID. 
        /// </summary>
        // Exceptions: ArgumentException, ItemListAccessException 
        string GetDisplayLabel(int id);

        /// <summary>
        /// This method returns the number of languages supported.
        /// </summary>
        int GetDisplayLabelCount();

        /// <summary>
        /// This method returns the item type.
        /// </summary>
        // Exceptions: ItemListAccessException
        ItemType GetItemType();

        /// <summary>
        /// This method retrieves a reference to the parent object.
        /// </summary>
        // Exceptions: ItemListAccessException, TopologyAccessException
        IItemIdentInfo GetParent();

        /// <summary>
        /// This method returns the ID of the item.
        /// </summary>
        string GetID();
    }
}
