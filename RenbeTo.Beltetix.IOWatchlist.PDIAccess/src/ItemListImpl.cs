using System.Collections;
using System.Collections.Generic;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This class implements a collection of IItemIdentInfo items.
    /// </summary>
    internal class ItemListImpl : IItemList
    {
        private ItemType itemType;
        /// <summary>
        /// Keyed by item id. AddItem throws ArgumentException on a duplicate id and
        /// ArgumentNullException on a null id.
        /// </summary>
        private IDictionary<string, IItemIdentInfo> list;

        /// <summary>
        /// Constructor
        /// </summary>
        public ItemListImpl(ItemType itemType)
        {
            this.itemType = itemType;
            this.list = new Dictionary<string, IItemIdentInfo>();
        }

        /// <summary>
        /// This method adds an IItemIdentInfo item to the collection using the given id. 
        /// </summary>
        public void AddItem(string id, IItemIdentInfo item)
        {
            this.list.Add(id, item);
        }

        /// <summary>
        /// This method removes all items.
        /// </summary>
        public void Clear()
        {
            this.list.Clear();
        }

        /// <summary>
        /// See <see cref="IItemList.GetItemByID"/>.
        /// </summary>        
        public IItemIdentInfo GetItemByID(string id)
        {
            // Unknown ids give null rather than an exception; a null id still throws
            // ArgumentNullException.
            return this.list.ContainsKey(id) ? this.list[id] : null;
        }


        // IEnumerable ///////////////////////////////////////


        public IEnumerator<KeyValuePair<string, IItemIdentInfo>> GetEnumerator()
        {
            // Order follows Dictionary, which does not promise insertion order.
            return this.list.GetEnumerator();
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }
    }
}
