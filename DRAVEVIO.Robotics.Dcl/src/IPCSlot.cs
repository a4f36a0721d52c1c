namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// An IPC slot is an IPC communication resource managed on a robot controller
	/// </summary>
	public class IPCSlot
	{
		/// <summary>
		/// Name of the IPC-slot. 
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// ID is a numeric identifier for the slot that is unique on a controller. 
		/// </summary>
		public int Id
		{
			get { return _id; }
		}
		/// <summary>
		/// Maximum number of messages that can be queued. 
		/// Value is configured in the RAPID system parameters
		/// </summary>
		public int QueueSize
		{
			get { return _qSize; }
		}

		/// <summary>
		/// The maximum size in bytes of a message. 
		/// Value is configured in the RAPID system parameters
		/// </summary>
		public int MaxMsgSize
		{
			get { return _maxMsgSize; }
		}

        /// <summary>
        /// Indicates whether an application has rights to use the slot
        /// </summary>
        public bool Accessible
        {
            get { return _accessible; }
        }

		/// <summary>
		/// Can hold null when the native name pointer is null, because the constructor stores what
		/// it is given.
		/// </summary>
		private string _name = string.Empty;
		private int _id = -1;
		private int _qSize = -1;
		private int _maxMsgSize = -1;
		private bool _accessible;
		/// <summary>
		/// General constructor
		/// </summary>
		/// <param name="name">The name of the slot</param>
		/// <param name="id">The identifier of the slot</param>
		/// <param name="qSize">The queue size of the slot</param>
		/// <param name="maxSize">The maximum size of a message that can be parsed through the slot</param>
		/// <param name="accessible">Whether the slot may be used</param>
		public IPCSlot(string name, int id, int qSize, int maxSize, bool accessible)
		{
			// GetIpcSlots passes the native short fields widened to int, and accessible is true
			// for any nonzero native flag.
			_name = name;
			_id = id;
			_qSize = qSize;
			_maxMsgSize = maxSize;
			_accessible = accessible;
		}
	}
}
