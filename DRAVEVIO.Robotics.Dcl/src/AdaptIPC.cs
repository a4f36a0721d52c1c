/*
 * Declares the native entry points of AdaptController.dll and wraps the IPC calls that hand back
 * native memory or need error text. Connect yields the client handle that every later call takes,
 * and Disconnect releases it. Each wrapper calls the native function, copies any returned
 * structures or strings into managed objects, and then frees the native block with its matching
 * free function. A negative return code is passed to ExceptionHelp.GenerateException along with
 * the controller's last-error text, and so is any exception caught during the call.
 */
using System;
using System.Runtime.InteropServices;
namespace DRAVEVIO.Robotics.Dcl
{
	internal abstract class AdaptIPC
	{
        /// <summary>
        /// Mirrors one native slot record read by Marshal.PtrToStructure, so field order and sizes
        /// must match the native layout; namePtr points to a Unicode string owned by the native
        /// slot block.
        /// </summary>
        private struct RobIPCSlot
        {
            public IntPtr namePtr;
            public short sID;
            public short qSize;
            public int mSize;
            public int rAccessible;
            public RobIPCSlot(RobIPCSlot ipcs)
            {
                namePtr = ipcs.namePtr;
                sID = ipcs.sID;
                qSize = ipcs.qSize;
                mSize = ipcs.mSize;
                rAccessible = ipcs.rAccessible;
            }
        }
        /// <summary>
        /// Mirrors the native header of a received message; refData points to the payload, whose
        /// byte count comes back separately through Receive's size argument.
        /// </summary>
        private struct RobIPCOutParams
        {
            public int msgType;
            public short did;
            public short sid;
            public short cmd;
            public short userDef;
            public int userData;
            public IntPtr refData;
            public RobIPCOutParams(RobIPCOutParams data)
            {
                msgType = data.msgType;
                did = data.did;
                sid = data.sid;
                cmd = data.cmd;
                userDef = data.userDef;
                userData = data.userData;
                refData = data.refData;
            }
        }
		#region declaration of controller API
		#region general methods

		/// <summary>
		/// On success client holds the handle that all other calls in this class expect; netId and
		/// type are filled in as well.
		/// </summary>
		[DllImport("AdaptController.dll", EntryPoint = "Connect", CharSet = CharSet.Unicode )]
		internal static extern int Connect( string url, ref int client, ref uint netId, ref ControllerType type );

		[DllImport("AdaptController.dll", EntryPoint = "Disconnect" )]
		internal static extern void Disconnect( int client );

		#endregion

		#region IPC commands

        [DllImport( "AdaptController.dll", EntryPoint = "IpcConnect", CharSet = CharSet.Unicode )]
		internal static extern int ConnectIPC(int client, string name, int maxMsg, int maxSize, ref int pSlotID );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcDisconnect" )]
        internal static extern int DisconnectIPC( int client, int slotID );

		/// <summary>
		/// Private because the public-facing Receive overload below does the marshaling; refMsg
		/// must be released with FreeIpcMessage after its contents are copied.
		/// </summary>
		[DllImport ( "AdaptController.dll", EntryPoint = "IpcReceive" )]
		static extern int Receive ( int client, int sid, int timeout, out IntPtr refMsg, ref int size );

		/// <summary>
		/// data is marshaled as a byte array and size tells the native side how many of its bytes
		/// to send.
		/// </summary>
		[DllImport( "AdaptController.dll", EntryPoint = "IpcSend" )]
		 static extern int Send( int client, int sid, int did, int cmd, int userDef, int userData, byte[] data, int size );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcFreeMessage" )]
		internal static extern void FreeIpcMessage( IntPtr refData );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcGetMaxMessageSize" )]
		internal static extern int GetMaxMessageSize( int client, ref int maxMsgSize );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcGetMaxPackageSize" )]
		internal static extern int GetMaxPackageSize( int client, ref int maxPkgSize );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcGetSlotID", CharSet = CharSet.Unicode )]
		internal static extern int GetSlotID( int client, string slotName, ref int pSlotID );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcGetSlotName" )]
		internal static extern int GetSlotName( int client, int slotID, out IntPtr slotName );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcGetSlots" )]
		internal static extern int GetIpcSlots( int client, ref IntPtr refData, ref int count, ref int size );

		[DllImport( "AdaptController.dll", EntryPoint = "IpcFreeSlots" )]
		internal static extern void FreeIpcSlots( IntPtr refData, int count );

		#endregion
		#region internal commands

		[DllImport( "AdaptController.dll", EntryPoint = "GetLastErrorInfo" )]
		internal static extern int GetLastErrorInfo( int client, ref IntPtr refName );

		[DllImport( "AdaptController.dll", EntryPoint = "GetLastErrorInfoGeneral" )]
		internal static extern int GetLastErrorInfoGeneral( ref IntPtr refName );

		[DllImport( "AdaptController.dll", EntryPoint = "FreeString" )]
		internal static extern void FreeString( IntPtr str );

		#endregion
		#endregion

		#region wrapped complex methods

		/// <summary>
		/// slots starts as an empty array, so callers get a zero-length array rather than null when
		/// the call fails or returns no block.
		/// </summary>
		internal static void GetIpcSlots( int client, out IPCSlot[] slots )
		{
			int result = 0;
			slots = new IPCSlot[0];
			try
			{
				IntPtr refData = new IntPtr(0);
				int count = 0;
				int size = 0;

				result = GetIpcSlots( client, ref refData, ref count, ref size );

				if ( result >= 0 && refData != IntPtr.Zero )
				{
					slots = new IPCSlot[count];

                    // Records are read at a stride of the native-reported size rather than
                    // Marshal.SizeOf; with count 3 and size 24 they are read at offsets 0, 24 and
                    // 48.
                    IntPtr iter = refData;
					for (int i = 0; i < count; i++)
					{
                        RobIPCSlot robSlot = (RobIPCSlot)Marshal.PtrToStructure(iter, typeof (RobIPCSlot));
						IPCSlot ipcSlot = new IPCSlot( Marshal.PtrToStringUni( robSlot.namePtr ), robSlot.sID, robSlot.qSize, robSlot.mSize, robSlot.rAccessible != 0);
						slots[i] = ipcSlot;
                        // Pointer arithmetic goes through Int64 so the offset is added correctly
                        // on both 32- and 64-bit processes.
                        long newPtr = iter.ToInt64();
					    newPtr = newPtr + size;
					    iter = new IntPtr(newPtr);
					}

					// Freed only after every name has been copied by PtrToStringUni, since those
					// strings live inside this block.
					FreeIpcSlots( refData, count );
				}
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs",  "GetSlotInformations", ex );
			}

			// Checked after the try block so a native error code is reported with the controller's
			// error text even when no exception occurred.
			if ( result < 0 )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs",  "GetSlotInformations", (ReturnCodeRobAPI)result, null, GetLastError(client, result) );
			}
		}

		/// <summary>
		/// A success code with a null buffer is turned into an exception inside the try, so the
		/// catch reports it.
		/// </summary>
		internal static string GetSlotName( int client, int slotID )
		{
			int result = 0;
			string slotName = string.Empty;
			try
			{
				IntPtr buff;
				result = GetSlotName( client, slotID, out buff );
				if ( result >= 0 )
				{
					if ( buff != IntPtr.Zero )
					{
						slotName = Marshal.PtrToStringUni( buff );
						FreeString( buff );
					}
					else
					{
                        throw new NullReferenceException("Data returned from controller is null!");
					}
				}
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException("AdaptIPC.cs", "GetSlotName", ex );
			}

			if ( result < 0 )
			{
				ExceptionHelp.GenerateException("AdaptIPC.cs", "GetSlotName", (ReturnCodeRobAPI)result, null, GetLastError(client, result) );
			}

			return slotName;
		}

		/// <summary>
		/// Copies the header fields and then size payload bytes into a fresh buffer that replaces
		/// msg's data, so msg.Capacity becomes size; with a null refData the buffer stays
		/// zero-filled.
		/// </summary>
		internal static int Receive( int client, int slotId, int timeout, IpcMessage msg )
		{
			int result = 0;
			try
			{
				int size = 0;
				IntPtr temp;
				result = Receive( client, slotId, timeout, out temp, ref size );
				if ( result >= 0 && temp != IntPtr.Zero )
				{
					RobIPCOutParams outParams = (RobIPCOutParams)Marshal.PtrToStructure( temp, typeof (RobIPCOutParams) );
					msg.MsgType = outParams.msgType;
					msg.Destination = outParams.did;
					msg.Sender = outParams.sid;
					msg.Cmd = outParams.cmd;
					msg.UserDef = outParams.userDef;
					msg.UserData = outParams.userData;
					msg.Size = size;
					byte[] buffer = new byte[size];
					if (outParams.refData != IntPtr.Zero)
					{
						Marshal.Copy( outParams.refData, buffer, 0, size );
					}

					msg.Attach( buffer );

					// Releases the message block; refData is not freed separately here.
					FreeIpcMessage( temp );
				}
			}
			catch ( Exception ex )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs",  "Receive", ex );
			}

			// A timeout is not reported; the negative code is simply returned, so callers must
			// inspect the result to tell a timeout from a received message.
			if ( result < 0 && (ReturnCodeRobAPI)result != ReturnCodeRobAPI.RC_TIMEOUT )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs", "Receive", (ReturnCodeRobAPI)result, new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_INSUFFICIENT_MEMORY, ReturnCodeRobAPI.RC_DCOM_CALL_FAILED, ReturnCodeRobAPI.RC_INVALID_MSG_BUF },
							GetLastError(client, result));
			}

			return result;
		}

		/// <summary>
		/// Uses msg.Sender as the sending slot and msg.Size as the byte count, so Size must not
		/// exceed msg.Data's length.
		/// </summary>
		internal static void Send( int client, IpcMessage msg )
		{
			int result = 0;
			try
			{
				result = Send( client, msg.Sender, msg.Destination, msg.Cmd, msg.UserDef, msg.UserData, msg.Data, msg.Size );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs",  "Send", ex );
			}

			if ( result < 0 )
			{
				ExceptionHelp.GenerateException( "AdaptIPC.cs",  "Send", (ReturnCodeRobAPI)result, new ReturnCodeRobAPI[]{ReturnCodeRobAPI.RC_INSUFFICIENT_MEMORY, ReturnCodeRobAPI.RC_DCOM_CALL_FAILED}, GetLastError(client, result) );
			}
		}

		/// <summary>
		/// Falls back to a text holding the numeric code when the controller has no error info; all
		/// exceptions are swallowed so error reporting itself cannot throw.
		/// </summary>
		internal static string GetLastError( int client, int hRes )
		{
			string errorMessage = string.Format("RobAPI return code: {0}", hRes.ToString());
			try
			{
				IntPtr buff = new IntPtr(0);
				int result = GetLastErrorInfo( client, ref buff );
				if (result >= 0)
				{
					errorMessage = Marshal.PtrToStringUni( buff );
					FreeString( buff );
				}

			}
			catch (Exception)
			{}

			return errorMessage;
		}

		/// <summary>
		/// Needs no client handle, so it can describe a failure of Connect, which is how the IPC
		/// constructor uses it.
		/// </summary>
		internal static string GetLastErrorGeneral( int hRes )
		{
			string errorMessage = string.Format("RobAPI return code: {0}", hRes.ToString());
			try
			{
				IntPtr buff = new IntPtr(0);
				int result = GetLastErrorInfoGeneral( ref buff );
				if (result >= 0)
				{
					errorMessage = Marshal.PtrToStringUni( buff );
					FreeString( buff );
				}

			}
			catch (Exception)
			{}

			return errorMessage;
		}


		#endregion


	}
}
