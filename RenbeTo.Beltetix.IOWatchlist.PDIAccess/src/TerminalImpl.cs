/*
 * Represents a terminal node in the PLC, device, terminal and PDI tree, linking upward to its
 * device and downward to its process data item list.
 */
namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This class implements the ITerminal interface.
    /// </summary>
    internal class TerminalImpl : ItemIdentInfoImpl, ITerminal
    {
        private ItemListImpl pdiList;
        private DeviceImpl parentDevice;

        public TerminalImpl(DeviceImpl parentDevice, ItemListImpl pdiList, string id, string[] labels) : base (id, labels)
        {
            this.parentDevice = parentDevice;
            this.pdiList = pdiList;
        }
   
        public IItemIdentInfo GetParent()
        {
            return this.parentDevice;
        }

        public IItemList GetPdiList()
        {
            // Returns the list given to the constructor, not a copy, so items added to it later
            // are visible here.
            return this.pdiList;
        }
        public ItemType GetItemType()
        {
            return ItemType.TERMINAL;
        }
    }
}
