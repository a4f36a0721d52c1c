/*
 * Wraps a native device driver library reached through four imported functions: opening and
 * closing a device node, and sending and receiving message blocks. Public query methods build
 * word-array requests and pass them to SendMessage. Under one lock, SendMessage byte-swaps and
 * sends the request through SndMessage, then has WaitForMessage poll RcvMessage until a reply
 * arrives whose first word is the request code plus 0x8000. The query methods then decode fixed
 * word positions of that reply. A node must be opened with OpenNode before any request; hHandle is
 * the shared state, zero meaning closed, and the send and receive helpers test it first. An
 * optional background thread repeats a status request at a fixed interval and raises a
 * no-connection event once when it fails, while most methods catch their own exceptions and report
 * through return codes, default results and a status string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using DDIWrapper.DataTypes;

namespace DDIWrapper
{
    /// <summary>
    /// Wrapper class for DDI_DLL
    /// </summary>
    public class DDIWrapper : IDisposable
    {
        /// <summary>
        /// Driver entry points are bound by ordinal (#2, #3, #6, #7) rather than by name. OpenNode
        /// passes the device name as an ANSI string and gets the new node handle back through the
        /// ref parameter; the callers treat a return of zero as success.
        /// </summary>
        [DllImport("ibddiwnt.dll", EntryPoint = "#2", CallingConvention = CallingConvention.StdCall)]
        private static extern int DDI_DevOpenNode([MarshalAs(UnmanagedType.LPStr)] string devicename, uint perm, ref int handle);

        [DllImport("ibddiwnt.dll", EntryPoint = "#3")]
        private static extern int DDI_DevCloseNode(int handle);

        /// <summary>
        /// Send and receive both take a T_DDI_MXI_ACCESS whose msgBlk points at a pinned 512-word
        /// buffer and whose msgLength gives a byte count; SndMessage and RcvMessage fill these
        /// fields before each call.
        /// </summary>
        [DllImport("ibddiwnt.dll", EntryPoint = "#6")]
        private static extern int DDI_MXI_SndMessage(int handle, [In, Out] T_DDI_MXI_ACCESS mxiAcc);

        [DllImport("ibddiwnt.dll", EntryPoint = "#7")]
        private static extern int DDI_MXI_RcvMessage(int handle, [In, Out] T_DDI_MXI_ACCESS mxiAcc);

        #region Delegates

        public delegate void OnlineEventHandler();

        public delegate void OfflineEventHandler();

        public delegate void NoConnectionEventHandler();

        public delegate void ConnectionReleasedEventHandler();

        #endregion

        #region Vars

		/// <summary>
		/// Driver node handle, where zero means no node is open. OpenNode, CloseNode, Dispose and
		/// the send and receive helpers test it against zero, and CloseNode and Dispose set it back
		/// to zero after closing.
		/// </summary>
		private int hHandle;
        /// <summary>
        /// Text describing the outcome of the latest open, close, send or receive, overwritten by
        /// each of them and read through GetLastStatus; it stays null until the first such call.
        /// </summary>
        private string sLastStatus;
	    private OnlineEventHandler e;
	    private OnlineEventHandler f;
	    private OnlineEventHandler g;
	    private OnlineEventHandler h;
	    private Thread listenWorker;
        /// <summary>
        /// Volatile because the listener thread reads it in its loop while StartConnectionListener
        /// and StopConnectionListener write it from the caller's thread and CheckConnection clears
        /// it on the listener thread.
        /// </summary>
        private volatile bool blnListen;
        /// <summary>
        /// Interval in milliseconds between two connection checks, set by StartConnectionListener
        /// before the worker thread starts.
        /// </summary>
        private int checkTime;
        /// <summary>
        /// Lock object that serializes each request/reply exchange and the closing of the handle,
        /// so a listener check can't interleave its send and receive with a caller's request.
        /// </summary>
        private Object monitorObj;
        /// <summary>
        /// Turns diagnosis error codes into text in GetDeviceDiagInfo.
        /// </summary>
        private ErrorHandler errorHandler;

        #endregion

	    #region Events
        
        /// <summary>
        /// Handlers are stored in e and raised by OpenNode after a successful open. The add and
        /// remove accessors are marked Synchronized, so they lock on this instance while combining
        /// or removing delegates.
        /// </summary>
        public event OnlineEventHandler fireOnlineMsg
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { e += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { e -= value; }
        }

        /// <summary>
        /// Handlers are stored in f and raised by CloseNode only when the driver close returns
        /// zero.
        /// </summary>
        public event OnlineEventHandler fireOfflineMsg
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { f += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { f -= value; }
        }

        /// <summary>
        /// Handlers are stored in g and raised when OpenNode fails, including when a node is
        /// already open, and from the listener thread when a status check fails, so handlers
        /// attached here can run on that background thread.
        /// </summary>
        public event OnlineEventHandler fireOnNoConnectionMsg
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { g += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { g -= value; }
        }

        public event OnlineEventHandler fireConnectionReleasedMsg
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { h += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { h -= value; }
        }
 
        #endregion

	    #region Constructors and Destructors

		/// <summary>
		/// Starts with no open node; OpenNode must succeed before any request reaches the driver.
		/// </summary>
		public DDIWrapper()
		{
			hHandle = 0;
		    monitorObj = new Object();
		    errorHandler = new ErrorHandler();
			Configure();
		}

		public void Dispose()
		{
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
			// Closes the driver handle directly. No offline event is raised; a running listener
			// reports the lost connection once on its next check.
			lock (monitorObj)
			{
				// The zero test under the lock makes a repeated Dispose, or a Dispose after
				// CloseNode, skip the driver; the lock also waits for any exchange in progress to
				// finish before the handle is closed.
				if (hHandle != 0)
				{
					DDI_DevCloseNode(hHandle);
					hHandle = 0;
				}
			}
		}

        #endregion

        #region Services

        /// <summary>
        /// Try to open the desired device, that is represented by the given device name.
        /// </summary>
        /// <param name="sDeviceName">
        /// Known device names are provided by the 'ibmgntconfigurator' utility. 
        /// Possible values are: 'commdevice'
        ///                      'ddi' 
        ///                      'DDI<Device number for the card>', Examples: 'DDI1' or 'DDI2' or 'DDI3'
        ///                      'ddishell<Device number for the card>', Examples: 'ddishell1', 'ddishell2', 'ddishell3'
        ///                      'multicom:COM?'  with '?' as the COM port number (Must be initialized with 'IBMGntConfigurator' utility)
        /// </param>
        /// <returns>
        /// DDI error code. If the device is already opened, the return value is 0xCC0003.
        /// If the device can't be opened, the return value is the error code of the driver.
        /// In all other cases, the return value is ERR_OK.
        /// </returns>
        public DDIErr OpenNode(String sDeviceName)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            int iRetCode = 0;

            try
            {
                // An existing handle is never reopened: the already-open code is returned, and
                // because it is nonzero the failure branch below also raises the no-connection
                // event.
                if (hHandle != 0)
                    iRetCode = 0xCC0003;
                else
                    iRetCode = DDI_DevOpenNode(sDeviceName, 3, ref hHandle);

                // On success the driver has written the new handle into hHandle through the ref
                // argument, so later requests use it.
                if (iRetCode == 0)
                {
                    sLastStatus = "open node ok\n";
                    if(e != null)
                        e();
                }
                else 
                {
                    // The code is formatted as lowercase hexadecimal, so 0xCC0003 appears as
                    // "cc0003" in the status text.
                    sLastStatus = "error open node: " + Convert.ToString(iRetCode, 16) + "\n";
                    if(g != null)
                        g();
                }
            }
            catch (Exception ex) 
            {
                Error(GetType(), ex.Message, ex);
            }
            // Clears the top four bits before the cast to DDIErr, so a driver code such as
            // 0xE0CC0010 comes back as 0x00CC0010, while codes set here such as 0xCC0003 pass
            // unchanged.
            iRetCode &= 0x0fffffff;
            return (DDIErr) iRetCode;
        }

        /// <summary>
        /// Closes the opened device.
        /// </summary>
        /// <returns>
        /// DDI error code. If the device is already closed, the return value is 0xCC0004.
        /// If the device can't be closed, the return value is the error code of the driver.
        /// In all other cases, the return value is ERR_OK.
        /// </returns>
        public DDIErr CloseNode()
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            int iRetCode = 0;
            try
            {
                // With no open node the already-closed code is returned and no driver call is
                // made.
                if (hHandle == 0)
                    iRetCode = 0xCC0004;
                else 
                {
                    // The listener is told to stop before closing, so a check that still runs
                    // after the handle is gone finds blnListen false and raises no no-connection
                    // event.
                    StopConnectionListener();
                    // Taking the lock waits for any exchange in progress, such as a listener
                    // check, so the handle is never closed between a send and its reply.
                    lock (monitorObj)
                    {
                        iRetCode = DDI_DevCloseNode(hHandle);
                        hHandle = 0;
                    }
                }
                hHandle = 0;

                // Only a driver result of zero raises the close event; the already-closed code and
                // driver errors only update the status text.
                if (iRetCode == 0)
                {
                    sLastStatus = "close node ok\n";
                    if (f != null)
                        f();
                }
                else 
                {
                    sLastStatus = "error close node: " + Convert.ToString (iRetCode, 16) + "\n";
                }
            }
            catch (Exception ex)
            {
                Error(GetType(), ex.Message, ex);
            }
            iRetCode &= 0x0fffffff;
            return (DDIErr)iRetCode;
        }

        /// <summary>
        /// Creates a DDI message, sent by the driver to the board and wait for an answer from the board.
        /// </summary>
        /// <param name="sendMsg">Request to be sent to the board</param>
        /// <param name="rcvMsg">Response of the board. Stays unchanged if SendMessage has an error.</param>
        /// <returns>DDIErr error code</returns>
		public int SendMessage(ushort[] sendMsg, ref ushort[] rcvMsg)
		{
			Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
			// Requests, as the query methods below build them, hold a message code in word 0, the
			// number of parameter words in word 1, then the parameters. The result is a DDIErr
			// value cast to int.
			var iRetCode = DDIErr.ERR_OK;
			try
			{
                Debug(GetType(), "Try to Enter the DDI-Monitor");
                DDIErr retCode;
                // The send and the wait for its reply run under one lock, so when the listener
                // thread and a caller both send requests, each reply is read by the thread that
                // sent the matching request.
                lock (monitorObj)
                {
                    Debug(GetType(), "Enter was succesful");
                    iRetCode = SndMessage(sendMsg);
                    if (iRetCode == DDIErr.ERR_OK)
                    {
                        // sendMsg is passed by ref only as the local parameter: RcvMessage
                        // replaces it with each newly received array, so the caller's request
                        // array keeps its contents. The reply may be up to 1024 bytes, and 25
                        // polls of 10 ms give roughly 250 ms before giving up.
                        retCode = WaitForMessage(ref sendMsg, 1024, 25);
                        // Any failure of the wait, including a timeout or a reply with another
                        // code, is reported as ERR_ACCESS_TO_DEVICE_FAILED rather than as the
                        // receive error itself.
                        if (retCode == DDIErr.ERR_OK)
                        {
                            // Copies the reply into a new array sized to it, so rcvMsg is replaced
                            // only on success and keeps its previous value otherwise; callers that
                            // reuse one rcvMsg across requests rely on the reply's code word to
                            // tell a new reply from an old one.
                            rcvMsg = new ushort[sendMsg.Length];
                            Array.Copy(sendMsg, rcvMsg, rcvMsg.Length);
                        }
                        else
                            iRetCode = DDIErr.ERR_ACCESS_TO_DEVICE_FAILED;
                    }
                }
                Debug(GetType(), "Leave the monitor");
			}
			catch (Exception e)
			{
				Error(GetType(), e.ToString(), e);
			}
			return (int) iRetCode;
		}


        /// <summary>
        /// Wait for any response of the board
        /// </summary>
        /// <param name="RecBuffer">Response of the board.</param>
        /// <param name="nLength">Length of buffer</param>
        /// <param name="nTimeout">Time for the method to wait in 10ms intervals.</param>
        /// <returns>DDIErr error code</returns>
        private DDIErr WaitForMessage(ref ushort[] RecBuffer, int nLength, int nTimeout)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
	        var iRetCode = DDIErr.ERR_OK;

            try
            {
                // The expected reply code is the request code with bit 15 set, so request 0x0351
                // expects 0x8351; nIndex is an int, so the sum isn't cut to 16 bits.
                var nIndex = RecBuffer[0] + 32768;	    // read back request id
                // Each pass reads the latest driver message and stops once one carries the
                // expected code, otherwise it sleeps 10 ms, so nTimeout 25 allows 25 reads. Every
                // successful read replaces RecBuffer, so after the loop it holds the last message
                // received.
                while (nTimeout > 0)
                {
                    iRetCode = RcvMessage(ref RecBuffer, nLength);
                    if (iRetCode == DDIErr.ERR_OK)
                    {
                        if (nIndex == 0)
                            break;
                        if (RecBuffer[0] == nIndex)
                            break;
                    }
                    Thread.Sleep(10);
                    nTimeout--;
                }

                // After a timeout iRetCode reflects only the last read: if that read succeeded but
                // carried another code, ERR_NO_MSG is returned and the unexpected code is logged
                // in hex; if it failed, its error is returned and the status text set by
                // RcvMessage is kept.
                if (iRetCode == DDIErr.ERR_OK)
                {
                    if ((nIndex != 0) && (RecBuffer[0] != nIndex))
                    {
                        sLastStatus = "receive wrong message: " + Convert.ToString ((int) RecBuffer[0], 16) + "\n";
                        return DDIErr.ERR_NO_MSG;
                    }
                }
                else
                    sLastStatus = GetLastStatus();
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return iRetCode;
        }


        /// <summary>
        /// Sends the request to the underlaying OS-driver.
        /// </summary>
        /// <param name="wSndBuffer">Request to be sent.</param>
        /// <returns>DDIErr - Error code</returns>
        private DDIErr SndMessage(ushort[] wSndBuffer)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            int iRetCode = 0;
            // Starts unallocated, so the finally block frees it only when GetIPtr actually pinned
            // a buffer.
            var gCHSnd = new GCHandle();

            try
            {
                // Without an open node the send is refused with the same code CloseNode uses for
                // an already-closed node.
                if (hHandle == 0)
                {
                    iRetCode = 0xCC0004;
                }
                else 
                {
                    // 512 words give the 1024 bytes that the length check below allows.
                    var tmpBuffer = new ushort[512];
                    // copy and convert send data block
                    var mxiAcc = new T_DDI_MXI_ACCESS {msgType = 0, DDIUserID = 0};
                    // Byte length of the message: two header words plus wSndBuffer[1] parameter
                    // words, two bytes each; the CheckConnection request {0x0351, 0x0002, ...}
                    // gives 2 * 2 + 4 = 8.
                    var index = wSndBuffer[1]*2 + 4; // calculate length of message
                    if (index > 1024)
                    {
                        iRetCode = 0xCC0001;
                        sLastStatus = "error send message: " + Convert.ToString(iRetCode, 16) + "\n";
                    }
                    else 
                    {
                        // msgLength tells the driver how many bytes of the buffer make up the
                        // message.
                        mxiAcc.msgLength = (short) index;
                        var data = wSndBuffer[0];
                        // Each word is byte-swapped before it goes to the driver, so 0x0351
                        // becomes 0x5103; RcvMessage applies the same swap to the reply to turn it
                        // back.
                        tmpBuffer[0] = (ushort) (((data&0xFF) << 8) | (data >> 8));
                        data = wSndBuffer[1];
                        tmpBuffer[1] = (ushort) (((data&0xFF) << 8) | (data >> 8));
                        // copy rest of data
                        var tempInt = 2;
                        // Copies exactly wSndBuffer[1] parameter words starting at word 2, so the
                        // request must hold at least that many words after the header; any extra
                        // words are ignored.
                        for (index = wSndBuffer[1]; index > 0; index--)
                        {
                            data = wSndBuffer[tempInt];
                            tmpBuffer[tempInt] = (ushort) (((data&0xFF) << 8) | (data >> 8));
                            tempInt++;
                        }
                    }

                    // The buffer is pinned so its address stays valid while the driver reads it;
                    // the finally block releases the pin.
                    var iPtr = GetIPtr(tmpBuffer, 0, ref gCHSnd);
                    mxiAcc.msgBlk = iPtr;

                    iRetCode = DDI_MXI_SndMessage(hHandle, mxiAcc);
                }

                if (iRetCode == 0)
                {
                    sLastStatus = "send message ok\n";
                }
                else 
                {
                    sLastStatus = "error send message: " + Convert.ToString(iRetCode, 16) + "\n";
                }
                iRetCode &= 0x0fffffff;
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            finally
            {
                if (gCHSnd.IsAllocated)
                    gCHSnd.Free();
            }
            return (DDIErr) iRetCode;
        }

        /// <summary>
        /// Request the last data block received by the driver.
        /// </summary>
        /// <param name="wRecBuffer">Buffer to store the received data - as a reference -</param>
        /// <param name="nRecLength">Maximum length of the receive buffer passed to the driver.</param>
        /// <returns>DDIErr - Error code</returns>
        private DDIErr RcvMessage(ref ushort[] wRecBuffer, int nRecLength)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            int iRetCode = 0;
            var gCHRcv = new GCHandle();
            try
            {
                if (hHandle == 0)
                {
                    // driver no valid identifier
                    iRetCode = 0xCC0004;
                }
                else 
                {
                    // Receive buffer of 512 words; msgLength 1024 tells the driver how many bytes
                    // it may write into it.
                    var tmpBuffer = new ushort[512];
                    // prepare receiving message block
                    var mxiAcc = new T_DDI_MXI_ACCESS {msgType = 0, DDIUserID = 0, msgLength = 1024};

                    // call driver to read latest message
                    var iPtr = GetIPtr(tmpBuffer, 0, ref gCHRcv);
                    mxiAcc.msgBlk = iPtr;

                    iRetCode = DDI_MXI_RcvMessage(hHandle, mxiAcc);
                    if (iRetCode == 0)
                    {
                        // copy and convert data block
                        int wordCount = (ushort) (((tmpBuffer[1]&0xFF) << 8) | (tmpBuffer[1] >> 8));
                        // Word 1 of the reply, once swapped, is its parameter word count; temp
                        // turns it into a byte count plus two. For a count of 5 that is 12 bytes,
                        // and the result array gets 5 + 2 = 7 words.
                        int temp = (ushort) (((tmpBuffer[1]&0xFF) << 8) | (tmpBuffer[1] >> 8));
                        temp = temp*2 + 2;
                        // A reply larger than the caller's limit, or a limit below 4 bytes, is
                        // rejected with 0xCC0002 and wRecBuffer is left unchanged.
                        if ((temp > nRecLength) || (nRecLength < 4))
                        {
                            iRetCode = 0xCC0002;
                        }
                        else 
                        {
                            // A new array is assigned through the ref parameter, so the caller's
                            // variable refers to it afterwards; the header words and each
                            // parameter word are swapped back to host order.
                            wRecBuffer = new ushort[wordCount + 2];
                            var data = (ushort) (((tmpBuffer[0]&0xFF) << 8) | (tmpBuffer[0] >> 8));
                            wRecBuffer[0] = data;
                            data = (ushort) (((tmpBuffer[1]&0xFF) << 8) | (tmpBuffer[1] >> 8));
                            wRecBuffer[1] = data;
                            for (var i = 2; i < wRecBuffer.Length; i++)
                            {
                                data = (ushort) (((tmpBuffer[i]&0xFF) << 8) | (tmpBuffer[i] >> 8));
                                wRecBuffer[i] = data;
                            }
                        }
                    }
                }

                if (iRetCode == 0)
                {
                    sLastStatus = "receive message ok\n";
                }
                else 
                {
                    sLastStatus = "error recive message: " + Convert.ToString(iRetCode, 16) + "\n";
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            finally
            {
                if (gCHRcv.IsAllocated)
                    gCHRcv.Free();
            }
            iRetCode &= 0x0fffffff;
            return (DDIErr) iRetCode;
        }

        /// <summary>
        /// Converts a managed pointer to an unmanaged pointer
        /// </summary>
        /// <param name="buffer">Buffer to point to</param>
        /// <param name="bufferOffset">Off set of buffer</param>
        /// <param name="bufferHandle">Handle to the pinned buffer</param>
        /// <returns>A pointer to an unmanaged memory block</returns>
        private IntPtr GetIPtr(ushort[] buffer, int bufferOffset, ref GCHandle bufferHandle)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            IntPtr iPtr;
            // For a null buffer a zero pointer is returned and bufferHandle stays unallocated, so
            // the caller's finally block has nothing to free.
            if (buffer == null)
                return new IntPtr(0);
            // Pinning keeps the garbage collector from moving the array while the driver holds its
            // address; the caller owns the handle and must free it.
            bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            iPtr = Marshal.UnsafeAddrOfPinnedArrayElement(buffer, bufferOffset);
            return iPtr;
        }

        #endregion Services

        #region Property Access Methods

        /// <summary>
        /// Returns the text set by the most recent open, close, send or receive, whichever thread
        /// ran it.
        /// </summary>
        public string GetLastStatus()
        {
            return sLastStatus;
        }

        #endregion Property Access Methods

        #region Online Check

        public void StartConnectionListener(int seconds)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            // Set before the thread starts so the worker's first loop test passes.
            blnListen = true;
            // Zero selects 5000 ms; any other value is taken as seconds, so 3 gives 3000 ms.
            if (seconds != 0)
                checkTime = seconds * 1000;
            else
                checkTime = 5000;
            listenWorker = new Thread(ConnectionWorker);
            listenWorker.Name = GetType().ToString();
            listenWorker.Start();

            // Waits until the new thread reports alive, then yields briefly, so the worker is
            // running when this method returns.
            do{}while (!listenWorker.IsAlive);
            Thread.Sleep(1);
        }

        private void ConnectionWorker()
        {
            try
            {
                // The loop sleeps before each check, so the first check comes checkTime after the
                // start. The flag is read only before the sleep, so a stop during the sleep still
                // lets one more CheckConnection run, which is why CheckConnection tests blnListen
                // again.
                while (blnListen)
                {
                    Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
                    Thread.Sleep(checkTime);
                    CheckConnection();
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
        }

        private void CheckConnection()
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // Sends the same status request as GetControllerState through SendMessage, so it
                // waits for the shared lock like any caller's request.
                ushort[] rcvMsg = null;
                var request = new ushort[] { 0x0351, 0x0002, 0x0001, 0x0104 }; //Baugruppenzustand (USTATE)
                var retCode = SendMessage(request, ref rcvMsg);
                // A failure counts only while listening is still on; clearing blnListen then ends
                // the worker loop, so the no-connection event is raised once per listener run.
                if (blnListen && request[0] != 0x8351 && retCode != 0)
                {
                    blnListen = false;
                    if (g != null)
                        g();
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
        }

        public void StopConnectionListener()
        {
            try
            {
                // Only clears the flag and doesn't wait for the thread, which ends after its
                // current sleep and at most one more check.
                blnListen = false;
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
        }

        #endregion

        #region Device Data

        /// <summary>
        /// Gets all necessary device properties from the underlaying communication modul.
        /// </summary>
        /// <param name="slotNumber">The slot number of the communcation modul in the underlaying PLC system.</param>
        /// <returns>Object that contains the properties of the communcation modul in the underlaying PLC system.</returns>
        public DeviceValues GetDeviceBaseProfile(ushort slotNumber)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            var result = new DeviceValues();
            try
            {
                // Each parameter number is read with its own request, and the switch below maps
                // each number to one DeviceValues field.
                var parameters = new ushort[10] { 0x0001, 0x0002, 0x0004, 0x0007, 0x000A,
                                                  0x000B, 0x000C, 0x000E, 0x0015, 0x0037};
                ushort[] rcvMsg = null;
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Request with code 0x0081 and four parameter words (the slot, 0, the
                    // parameter number, 0), which makes 4 * 2 + 4 = 12 bytes on the wire.
                    var request = new[] { (ushort)0x0081, (ushort)0x0004, slotNumber, (ushort)0x0000, parameters[i], (ushort)0x0000 };
                    var retCode = SendMessage(request, ref rcvMsg);
                    // A reply counts only with a zero result in word 6 and code 0x8081 in word 0;
                    // the code test also rejects an rcvMsg left from an earlier request, since
                    // SendMessage doesn't replace it on error.
                    if (retCode == (int)DDIErr.ERR_OK && rcvMsg != null && rcvMsg[6] == 0 && rcvMsg[0] == 0x8081)
                    {
                        var configBytes = GetBytesFromWords(rcvMsg);
                        switch (parameters[i])
                        {
                            case 0x0001:
                                {
                                    result.Manufacture = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x0002:
                                {
                                    result.VendorId = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x0004:
                                {
                                    result.DeviceFamily = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x0007:
                                {
                                    result.DeviceName = System.Text.Encoding.ASCII.GetString(configBytes);
                                    // The name is cut at its first NUL, so zero-byte padding from
                                    // the fixed-length reply is dropped; the other text fields
                                    // except EquipmentId keep such padding.
                                    var nullTerminatorIndex = result.DeviceName.IndexOf('\0');
                                    if (nullTerminatorIndex >= 0)
                                        result.DeviceName = result.DeviceName.Substring(0, nullTerminatorIndex);
                                    break;
                                }
                            case 0x000A:
                                {
                                    result.OrderId = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x000B:
                                {
                                    result.IdHwRevision = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x000C:
                                {
                                    result.SoftwareRevision = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x000E:
                                {
                                    result.ComProfile = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x0015:
                                {
                                    result.EquipmentId = System.Text.Encoding.ASCII.GetString(configBytes);
                                    var nullTerminatorIndex = result.EquipmentId.IndexOf('\0');
                                    if (nullTerminatorIndex >= 0)
                                        result.EquipmentId = result.EquipmentId.Substring(0, nullTerminatorIndex);
                                    break;
                                }
                            case 0x0037:
                                {
                                    if (configBytes == null || configBytes.Length == 0)
                                        result.ComProfile = "";

                                    // Each byte becomes two upper-case hex digits, so bytes {0x01,
                                    // 0xAB} give "01AB".
                                    var strBuilder = new System.Text.StringBuilder();
                                    foreach (byte b in configBytes)
                                    {
                                        strBuilder.Append(b.ToString("X2"));
                                    }
                                    result.ModuleTypeCode = strBuilder.ToString();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // The first failed parameter ends the loop, so the fields of later
                        // parameters keep their defaults.
                        break;
                    }
                    // Set after each successful reply, so SlotNumber is filled in exactly when at
                    // least one parameter was read.
                    result.SlotNumber = slotNumber.ToString();
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Gets all necessary device properties from the underlaying communication modul.
        /// </summary>
        /// <param name="slotNumber">The slot number of the communcation modul in the underlaying PLC system.</param>
        /// <returns>All necessary device properties for topology check.</returns>
        public DeviceValues GetTopologyIds(ushort slotNumber)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            var result = new DeviceValues();
            try
            {
                // Reads only the hardware revision, software revision and module type code, with
                // the same request layout and reply checks as GetDeviceBaseProfile.
                var parameters = new ushort[3] { 0x000B, 0x000C, 0x0037 };
                ushort[] rcvMsg = null;
                for (int i = 0; i < parameters.Length; i++)
                {
                    var request = new[] { (ushort)0x0081, (ushort)0x0004, slotNumber, (ushort)0x0000, parameters[i], (ushort)0x0000 };
                    var retCode = SendMessage(request, ref rcvMsg);
                    if (retCode == (int)DDIErr.ERR_OK && rcvMsg != null && rcvMsg[6] == 0 && rcvMsg[0] == 0x8081)
                    {
                        var configBytes = GetBytesFromWords(rcvMsg);
                        switch (parameters[i])
                        {
                            case 0x000B:
                                {
                                    result.IdHwRevision = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x000C:
                                {
                                    result.SoftwareRevision = System.Text.Encoding.ASCII.GetString(configBytes);
                                    break;
                                }
                            case 0x0037:
                                {
                                    if (configBytes == null || configBytes.Length == 0)
                                        result.ComProfile = "";

                                    var strBuilder = new System.Text.StringBuilder();
                                    foreach (byte b in configBytes)
                                    {
                                        strBuilder.Append(b.ToString("X2"));
                                    }
                                    result.ModuleTypeCode = strBuilder.ToString();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // Stops at the first failed read, as GetDeviceBaseProfile does.
                        break;
                    }
                    result.SlotNumber = slotNumber.ToString();
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return result;
        }

        private byte[] GetBytesFromWords(ushort[] confAr)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            byte[] confBytes = null;
            // The byte count is the low byte of reply word 5, and the data starts at word 7, high
            // byte first.
            confBytes = new byte[(confAr[5] & 0xFF)];
            var byteArIndex = 0;
            var len = (ushort)(confAr[5] & 0xFF);
            //New byte array
            for (var i = 0; i < confAr.Length - 7; i++)
            {
                confBytes[byteArIndex] = (byte)((confAr[i + 7] & 0xFF00) >> 8);
                // Each word yields two bytes, and the low byte of the last word is dropped when
                // the count is odd: with a count of 5 and data words 0x0102, 0x0304, 0x0500 the
                // result is 01 02 03 04 05.
                if ((byteArIndex + 1) < confBytes.Length)
                    confBytes[byteArIndex + 1] = (byte)(confAr[i + 7] & 0xFF);
                byteArIndex += 2;
            }
            return confBytes;
        }

        /// <summary>
        /// Gets all diagnosis properties of communication modul.
        /// </summary>
        /// <param name="slotNumber">The slot number of the communcation modul in the underlaying PLC system.</param>
        /// <returns>Object that contains the properties of the communcation modul.</returns>
        public DiagModuleProperties GetDeviceDiagInfo(ushort slotNumber)
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            // Stays null unless a valid reply arrives, so callers must expect null.
            DiagModuleProperties result = null;
            try
            {
                ushort[] rcvMsg = null;
                // Same request layout as GetDeviceBaseProfile with parameter number 0x0018 in word
                // 4; the slot goes into word 2 below.
                var request = new ushort[] { 0x0081, 0x0004, 0x0000, 0x0000, 0x0018, 0x0000 };
                request[2] = slotNumber;
                var retCode = SendMessage(request, ref rcvMsg);
                // A reply is used only with a zero result in word 6 and code 0x8081; if no reply
                // arrived, rcvMsg is still null here, the exception is caught below and null is
                // returned.
                if (rcvMsg[6] == 0 && rcvMsg[0] == 0x8081)
                {
                    result = new DiagModuleProperties();

                    result.ErrorNumber = rcvMsg[7];
                    // Word 8 packs two bytes: the high byte is the priority and the low byte the
                    // channel, so 0x0203 gives priority 2 and channel 3.
                    result.Priority = (byte)((rcvMsg[8] & 0xFF00) >> 8);
                    result.Channel = (byte)(rcvMsg[8] & 0xFF);

                    result.ErrorCode = rcvMsg[9];
                    // The code word is turned into text by the ErrorHandler created in the
                    // constructor.
                    result.ErrorText = errorHandler.GetErrorCode(result.ErrorCode);

                    result.MoreFollows = (byte)((rcvMsg[10] & 0xFF00) >> 8);

                    result.ModuleInfoToError = "";
                    // The low byte of word 5 sets both the text buffer size and the last word
                    // read. With 20 it allocates 20 * 2 - 20 = 20 bytes, takes the low byte of
                    // word 10 and both bytes of words 11 to 16, 13 bytes in all, and leaves the
                    // rest zero.
                    var msgLength = rcvMsg[5] & 0xFF;
                    if (msgLength > 8)
                    {
                        var buffer = new byte[(msgLength * 2 - 20)];
                        var index = 0;
                        for (var i = 10; i < msgLength - 3; i++)
                        {
                            if (i == 10)
                            {
                                buffer[index] = (byte)(rcvMsg[i] & 0xFF);
                                index++;
                            }
                            else
                            {
                                buffer[index] = (byte)((rcvMsg[i] & 0xFF00) >> 8);
                                buffer[index + 1] = (byte)(rcvMsg[i] & 0xFF);
                                index += 2;
                            }
                        }
                        result.ModuleInfoToError = System.Text.Encoding.ASCII.GetString(buffer);
                        var nullTerminatorIndex = result.ModuleInfoToError.IndexOf('\0');
                        // The zero bytes left at the end of the buffer are cut off at the first
                        // NUL.
                        if (nullTerminatorIndex >= 0)
                            result.ModuleInfoToError = result.ModuleInfoToError.Remove(nullTerminatorIndex); 
                    }
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Get all important data from Controller
        /// </summary>
        /// <returns>Some important data from bus master</returns>
        public BkValues GetBkValues()
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            var result = new BkValues();

            try
            {
                ushort[] request;
                byte number = 0;
                var st = new byte[10];
                ushort[] rcvMsg = null;

                // Request code 0x032A with no parameter words, 4 bytes long; its reply is used
                // only with a zero result in word 2 and code 0x832A.
                request = new ushort[] { 0x032A, 0x0000 };
                var retCode = SendMessage(request, ref rcvMsg);
                if (rcvMsg != null && rcvMsg[2] == 0 && rcvMsg[0] == 0x832A)
                {
                    // Words 50 to 54 hold ten bytes, high byte first, which are read as an ASCII
                    // name and cut at the first NUL.
                    number = (byte)((rcvMsg[50] & 0xFF00) >> 8);
                    st[0] = number;
                    number = (byte)(rcvMsg[50] & 0xFF);
                    st[1] = number;
                    number = (byte)((rcvMsg[51] & 0xFF00) >> 8);
                    st[2] = number;
                    number = (byte)(rcvMsg[51] & 0xFF);
                    st[3] = number;
                    number = (byte)((rcvMsg[52] & 0xFF00) >> 8);
                    st[4] = number;
                    number = (byte)(rcvMsg[52] & 0xFF);
                    st[5] = number;
                    number = (byte)((rcvMsg[53] & 0xFF00) >> 8);
                    st[6] = number;
                    number = (byte)(rcvMsg[53] & 0xFF);
                    st[7] = number;
                    number = (byte)((rcvMsg[54] & 0xFF00) >> 8);
                    st[8] = number;
                    number = (byte)(rcvMsg[54] & 0xFF);
                    st[9] = number;
                    result.Name = System.Text.Encoding.ASCII.GetString(st);
                    var nullTerminatorIndex = result.Name.IndexOf('\0');
                    if (nullTerminatorIndex >= 0)
                        result.Name = result.Name.Remove(nullTerminatorIndex);
                }

                // A second request with code 0x0351 and three parameters, 0x0104, 0x0105 and
                // 0x0109, whose values are read from reply words 5, 7 and 9.
                request = new ushort[] { 0x0351, 0x0004, 0x0003, 0x0104, 0x0105, 0x0109 };
                retCode = SendMessage(request, ref rcvMsg);
                // Only the code is tested here; since SendMessage leaves rcvMsg unchanged on
                // failure, the 0x8351 test is what keeps the first reply from being read as this
                // one.
                if (rcvMsg != null && rcvMsg[0] == 0x8351)
                {
                    result.diagStateReg = (BusStates)rcvMsg[5];
                    result.diagParamReg = (ushort)rcvMsg[7];
                    result.diagParamContent = (ushort)rcvMsg[9];
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Gets the bus state of the underlaying communcation modul.
        /// </summary>
        /// <returns>BusState - The bus state of the communcation modul</returns>
        public BusStates GetControllerState()
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            var result = BusStates.UNKNOWN;
            try
            {
                ushort[] request;
                ushort[] rcvMsg = null;

                request = new ushort[] { 0x0351, 0x0002, 0x0001, 0x0104 }; //Baugruppenzustand (USTATE)
                var retCode = SendMessage(request, ref rcvMsg);
                // Word 5 is cast to the flag enum BusStates, so 0x05 reads as USER | BF; any
                // failure leaves the result UNKNOWN.
                if (rcvMsg != null && rcvMsg[2] == 0 && rcvMsg[0] == 0x8351)
                    result = (BusStates) rcvMsg[5];
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Gets the connected devices.
        /// </summary>
        /// <returns>Number of devices connected</returns>
        public ushort DeviceCount()
        {
            Debug(GetType(), System.Reflection.MethodBase.GetCurrentMethod());
            ushort devCount = 0;
            try
            {
                ushort[] request;
                ushort[] rcvMsg = null;

                // Request code 0x0309 with four parameter words; a valid reply has a zero result
                // in word 6 and code 0x8309, and the count is read from word 7. Any failure
                // returns 0, the same as no devices.
                request = new ushort[] { 0x0309, 0x0004 , 0x0001, 0x0006, 0x0000, 0x0000 };
                var retCode = SendMessage(request, ref rcvMsg);
                if (rcvMsg != null && rcvMsg[6] == 0 && rcvMsg[0] == 0x8309)
                {
                    devCount = (ushort)rcvMsg[7];
                }
            }
            catch (Exception e)
            {
                Error(GetType(), e.Message, e);
            }
            return devCount;
        } 
        #endregion

        #region Privates

        private void Configure()
        {
        }

        /// <summary>
        /// Receives the type, message and exception from each catch block in this class; a null
        /// type is skipped, and nothing is thrown, so callers carry on with their current results.
        /// </summary>
        private static void Error(Type type, object message, Exception exception)
        {
            if (type != null)
            {
                var appName = type.Assembly.GetName().Name;
            }
        }

        /// <summary>
        /// Called at the start of most methods with the current method or a short text; being
        /// public and static it needs no instance, and a null type is skipped.
        /// </summary>
        public static void Debug(Type type, object message)
        {
            if (null != type)
            {
                var appName = type.Assembly.GetName().Name;
            }
        }

        #endregion Privates
    }
}
