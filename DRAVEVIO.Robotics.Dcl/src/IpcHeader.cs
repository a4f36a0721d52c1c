namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Header fields of an IPC message.
	/// </summary>
	internal class IpcHeader
	{
		/// <summary>
		/// IPC messages are typed in types that are free to select except zero
		/// </summary>
		public int MsgType;
		/// <summary>
		/// destination slot ID for the message
		/// </summary>
		public int Destination;
		/// <summary>
		/// sender slot ID for the message
		/// </summary>
		public int Sender;
		/// <summary>
		/// This field is reserved for Robotstudio commands
		/// </summary>
		public int Cmd;
		/// <summary>
		/// Reserved for user defined value, is returned from the SERVEL 
		/// command
		/// </summary>
		public int UserDef;
		/// <summary>
		/// Available for user defined value
		/// </summary>
		public int UserData;
		/// <summary>
		/// Size of message, default is the message's capacity
		/// </summary>
		public int Size;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IpcHeader"/> class.
		/// </summary>
		public IpcHeader()
		{
		}
	}

	/// <summary>
	/// IPC messages are exchanged between RAPID Interrupt [<see cref="DRAVEVIO.Robotics.Rapid.Interrupt"/>]
	/// handling routines and DCOM client PC software. Even EGM messages can be exchanged 
	/// between RAPID and DCOMM PC software.
	/// </summary>
	internal class IpcMessage : IpcHeader
	{
		/// <summary>
		/// Null after Detach. Data then returns null, and GetData, SetData, CopyData and Capacity
		/// throw until Attach supplies an array.
		/// </summary>
		private byte[] _data;

		/// <summary>
		/// Initializes a new instance of the <see cref="IpcMessage"/> class.
		/// </summary>
		/// <param name="size">The size in bytes</param>
		public IpcMessage( int size )
		{
			// Only the upper bound is checked: 444 is accepted and 445 throws. A negative size
			// fails in the array allocation instead.
			if (size>IPC.IPC_MAXMSGSIZE)
			{
				throw new System.ArgumentOutOfRangeException("Size");
			}
			_data = new byte[ size ];
			// Size starts at the capacity, and Send uses Size as the number of bytes to send.
			Size = _data.Length;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IpcMessage"/> class.
		/// </summary>
		/// <param name="buffer">The data is attached to the message</param>
		public IpcMessage(byte[] buffer)
		{
			// No length limit is applied here, unlike the size constructor. The buffer is kept
			// rather than copied, so later changes by the caller show up in the message.
			_data = buffer;
			Size = buffer.Length;
		}

		/// <summary>
		/// The Data [<see cref="System.Byte"/>] 
		/// </summary>
		/// <remarks>The maximum size of <see cref="IpcMessage.Data">Data</see> is <see cref="IPC.IPC_MAXMSGSIZE"/> bytes (but cannot exceed the maximum message size of the slot)</remarks>
		public byte[] Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Attaches data to the IPC message
		/// </summary>
		/// <param name="data">The data</param>
		public void Attach(byte[] data)
		{
			// Size is not updated here. Receive sets Size itself before attaching.
			_data = data;
		}

		/// <summary>
		/// Provides the data and removes ownership as the returned operation
		/// </summary>
		/// <returns>A reference to the internal data that is owned by the message</returns>
		public byte[] Detach()
		{
			byte[] data = _data;
			_data = null;
			return data;
		}

		/// <summary>
		/// Sets the data to the specified value.
		/// </summary>
		/// <param name="data">The data.</param>
		public void SetData( byte[] data )
		{
			// Copies into the existing array. Data longer than the capacity throws, and shorter
			// data leaves the remaining bytes unchanged.
			data.CopyTo(_data, 0);
		}

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <returns>The data</returns>
		public byte[] GetData()
		{
            // Returns a copy, whereas Data exposes the internal array itself.
            return (byte[])_data.Clone();
		}

		/// <summary>
		/// Copy of data to memory
		/// </summary>
		/// <param name="data">The destination memory</param>
		/// <param name="size">The number of bytes to copy</param>
		public void CopyData(byte[] data, int size)
		{
			// size must not exceed the length of either array, otherwise Array.Copy throws.
			System.Array.Copy( _data, 0, data, 0, size );
		}

		/// <summary>
		/// The capacity of the IPCmessage
		/// </summary>
		/// <value>The capacity in octets</value>
		public int Capacity
		{
			get { return _data.Length; }
		}
	}
}
