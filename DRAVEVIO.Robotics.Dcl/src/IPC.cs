using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// IPC communication with a robot controller
	/// </summary>
	internal class IPC : DclBase
	{
		/// <summary>
		/// Size of the IPC header in bytes
		/// </summary>
		public const int IPC_HEADER_SIZE = 12;
        
		/// <summary>
		/// The maximum size in bytes of an IPC package is limited to this size
		/// </summary>
		public const int IPC_MAXMSGSIZE	 = 444;
		
		/// <summary>
		/// Stays -1 until Connect fills it. Every native call and Disconnect use this id.
		/// </summary>
		private int _clientID = -1;
		
		/// <summary>
		/// Constructor of the IPC class
		/// </summary>
		public IPC()
		{
			int result = 0;   // return code of communcation methods
			try
			{
				uint netId = 0;
				ControllerType ctrlType = 0;
				
                // Url comes from DclBase. The native call writes the client id straight into
                // _clientID.
                result = AdaptIPC.Connect(Url, ref _clientID, ref netId, ref ctrlType);
			}
			catch (GeneralException ex)
			{
				// A GeneralException is passed on rather than wrapped again, so an error already
				// built lower down keeps its details.
				ExceptionHelp.ReThrowException("IPC.cs",  "IPC", ex );
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( "IPC.cs",  "IPC", ex );
			}

			if ( result < 0 )
			{
				// Uses the general last-error text because the connection failed and _clientID may
				// not identify a client.
				ExceptionHelp.GenerateException( "IPC.cs",  "IPC", (ReturnCodeRobAPI)result, null, AdaptIPC.GetLastErrorGeneral(result) );
			}
		}

		/// <summary>
		/// Dispose of the underlying resources
		/// </summary>
		/// <param name="disposing">When true, dispose of the references</param>
		protected override void Dispose(bool disposing)
		{
			// Disconnect runs whether or not disposing is true, because the native client is an
			// unmanaged resource. It runs before base.Dispose.
			if (!IsDisposed)
			{
                AdaptIPC.Disconnect(_clientID);
			    base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Retreives the Slot-informations on all IPC slots managed on a controller
		/// </summary>
        public IPCSlot[] IpcSlots
		{
			get
			{
				// An empty array is returned when the controller reports no slot block.
				IPCSlot[] ipcSlotInfos = new IPCSlot[0]; // return value informations
				try
				{
                    AdaptIPC.GetIpcSlots(_clientID, out ipcSlotInfos); 
				}
				catch ( GeneralException ex )
				{
					ExceptionHelp.ReThrowException( this,  "get SlotInformations", ex );
				}
				catch ( Exception ex )
				{
					ExceptionHelp.GenerateException( this,  "get SlotInformations", ex );
				}
		
				return ipcSlotInfos;
			}
		}

		/// <summary>
		/// Retreives the maximum size of message parameters for messages parsed to the controller
		/// </summary>
		public int MaxMessageSize
		{
			get
			{
				int result = 0;     // RobAPI return code
				int maxMsgSize = 0; // return value maximum size of message parameters
				try
				{
                    result = AdaptIPC.GetMaxMessageSize(_clientID, ref maxMsgSize);
				}
				catch ( Exception ex )
				{
					ExceptionHelp.GenerateException( this,  "get MaxMessageSize", ex );
				}

				if ( result < 0 )
				{
                    ExceptionHelp.GenerateException("IPC.cs", "MaxMessageSize", (ReturnCodeRobAPI)result, null, AdaptIPC.GetLastError(_clientID, result));
				}
			    
				return maxMsgSize;
			}
		}
	
		/// <summary>
		/// Retrieves the maximum size of a memory package		
		/// </summary>
		public int MaxPackageSize
		{
			get
			{
				int result = 0;     // RobAPI return code
				int maxPkgSize = 0; // return value maximum size of memory package 
				try
				{
                    result = AdaptIPC.GetMaxPackageSize(_clientID, ref maxPkgSize); 
				}
				catch ( Exception ex )
				{
					ExceptionHelp.GenerateException( this,  "get MaxPackageSize", ex );
				}
			    
				if ( result < 0 )
				{
                    ExceptionHelp.GenerateException("IPC.cs", "MaxPackageSize", (ReturnCodeRobAPI)result, null, AdaptIPC.GetLastError(_clientID, result));
				}

				return maxPkgSize;
			}
		}
		
		/// <summary>
		/// Creates an IPC connection
		/// </summary>
		/// <param name="name">Specifies the IPC path not exceeding 16 characters</param>
		/// <param name="maxMsg">Specifies maximum number of messages in IPC-mailbox</param>
		/// <param name="maxSize">Specifies maximum message size (not including message header) in bytes</param>
		/// <returns>The ID of the created slot</returns>
		public int ConnectIPC( string name, int maxMsg, int maxSize )
		{
			int result = 0;  // RobAPI return code
			// Returned as -1 if the native call does not write an id.
			int slotID = -1; // return value IPC slot id
			try
			{
                // The name is marshalled as UTF-16 because the import uses CharSet.Unicode.
                result = AdaptIPC.ConnectIPC(_clientID, name, maxMsg, maxSize, ref slotID);
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs",  "ConnectIPC", ex );
			}

			if ( result < 0 )
			{
                ExceptionHelp.GenerateException("IPC.cs", "ConnectIPC", (ReturnCodeRobAPI)result, new ReturnCodeRobAPI[] { ReturnCodeRobAPI.RC_OUT_OF_MEMORY, ReturnCodeRobAPI.RC_DCOM_CALL_FAILED }, AdaptIPC.GetLastError(_clientID, result));
			}

			return slotID;
		}

		/// <summary>
		/// Closes an IPC connection
		/// </summary>
		/// <param name="slotID">ID of the slot to close</param>
		public void DisconnectIPC(int slotID)
		{
			int result = 0;  // RobAPI return code
			try
			{
                result = AdaptIPC.DisconnectIPC(_clientID, slotID);
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( this,  "DisconnectIPC", ex );
			}
			if ( result < 0 )
			{
                ExceptionHelp.GenerateException("IPC.cs", "DisconnectIPC", (ReturnCodeRobAPI)result, new ReturnCodeRobAPI[] { ReturnCodeRobAPI.RC_CONNECTION_IN_USE }, AdaptIPC.GetLastError(_clientID, result));
			}
		}

		/// <summary>
		/// Gets the Id for the specified slot
		/// </summary>
		/// <param name="slotName">The sloteName</param>
		/// <returns>The identifier of the slot</returns>
		public int GetSlotID( string slotName )
		{
			int result = 0;  // RobAPI return code
			int slotID = 0;  // return value SlotID
			try
			{
                result = AdaptIPC.GetSlotID(_clientID, slotName, ref slotID);
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( this,  "GetSlotID", ex );
			}
			if ( result < 0 )
			{
                ExceptionHelp.GenerateException("IPC.cs", "GetSlotID", (ReturnCodeRobAPI)result, null, AdaptIPC.GetLastError(_clientID, result));
			}
			return slotID;
		}

		/// <summary>
		/// Gets the name associated with a slot id
		/// </summary>
		/// <param name="slotID">The identifier of the slot</param>
		/// <returns>The name of the slot</returns>
		public string GetSlotName( int slotID )
		{
			string slotName = string.Empty;  // return value slotName from ID
			try
			{
                slotName = AdaptIPC.GetSlotName(_clientID, slotID);
			}
			catch ( GeneralException ex )
			{
				ExceptionHelp.ReThrowException( this,  "GetSlotName", ex );
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( this,  "GetSlotName", ex );
			}
			return slotName;
		}
		
		/// <summary>
		/// Retrieves data of an IPC package from a specified slot
		/// </summary>
		/// <param name="slotId">The identifier of the slot</param>
		/// <param name="timeout">Timeout value in milliseconds</param>
		/// <param name="msg">IPC package data</param>
		/// <returns>The RobAPI return code</returns>
		public int Receive( int slotId, int timeout, IpcMessage msg )
		{
			// A timeout comes back as a negative code without an exception, so callers must check
			// the result before reading msg.
			int result = 0;    // RobAPI return code
			try
			{
				// Checked inside the try so that a null argument is reported through
				// GenerateException like the other errors.
				if ( msg == null )
				{
					throw new ArgumentNullException( "msg" );
				}

                result = AdaptIPC.Receive(_clientID, slotId, timeout, msg);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException( this,  "Receive", ex );
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( this,  "Receive", ex );
			}
			return result;
		}

		/// <summary>
		/// Sends data to an IPC package
		/// </summary>
        /// <param name="SlotId">Used slot-id</param> 
		/// <param name="Msg">IPC package data</param>
		public void Send ( int SlotId, IpcMessage Msg )
		{
			try
			{
				if ( Msg == null )
				{
					throw new ArgumentNullException( "Msg" );
				}
			    // SlotId is the sending slot, as Receive's slotId is the receiving one (both are the
			    // native call's sid). The destination comes from Msg.Destination, the byte count from Msg.Size.
			    Msg.Sender = SlotId;
			    AdaptIPC.Send(_clientID , Msg);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException( this,  "Receive", ex );
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( this,  "Receive", ex );
			}
		}
	}
}
