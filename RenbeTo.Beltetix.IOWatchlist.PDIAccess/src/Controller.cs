/*
 * Wraps a CTRLCONNLib controller object and turns its bus, sysfail and connection events into
 * cached state plus observer notifications. Each event handler updates a state field and stores
 * the kind of change in notificationType. It then calls NotifyObservers with itself, so observers
 * read NotifyType, State, SysFail and BusStateRun back from this object while Notify runs.
 * EstablishConnection has a real overload that drives the library and an emulation overload where
 * a 2000 ms timer later reports ONLINE or OFFLINE. ReleaseConnection follows whichever mode the
 * last EstablishConnection call selected.
 */
namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    using System;
    using System.Timers;
    using CTRLCONNLib;

    /// Implements the access to the PLC device
    public class Controller : Subject, IItemIdentInfo
    {
        /// <value>Timer to notify test mode connect or disconnect</value>
        private Timer timerEmulationMode;

        /// <value>Emulation mode will connect successfully</value>
        private bool emulateConnectSuccess;

        /// <value>Emulation mode is on/off</value>
        private bool emulationMode;

        /// <summary>
        /// Set by the Offline and NoConnection handlers, which already report OFFLINE themselves,
        /// so that the next ConnectionReleased event is ignored once instead of reporting OFFLINE a
        /// second time.
        /// </summary>
        private bool isDuplicateConnectionEvent = false;

        /// <summary>
        /// Passed to GetConnectionErrorMessage by the three connection-loss handlers; it stays null
        /// until SetLanguage is called.
        /// </summary>
        private string languagePhoneCode;

        /// <value>new emulation connection state</value>
        private Controller.ConnectionState emulatingState;

        /// <summary>Notification types send to observers</summary>
        public enum NotificationType
        {
            /// <value>Connection state has changed</value>
            CONNECTION_STATE_CHANGE = 0,

            /// <value>Sysfail state has changed</value>
            SYSFAIL_CHANGE = 1,

            /// <value>Bus state has changed</value>
            BUS_STATE_CHANGE = 2
        }

        /// <summary>
        /// Every handler overwrites this field just before notifying, so it describes the current
        /// change only while observers are inside Notify.
        /// </summary>
        public NotificationType NotifyType { get { return this.notificationType; } }

        /// Connection state
        public enum ConnectionState
        {
            /// <value>PLC is online</value>
            ONLINE = 0,

            /// <value>PLC is offline</value>
            OFFLINE = 1,

            /// <value>PLC is in connecting state</value>
            CONNECTING = 2,

            /// <value>PLC is in disconnectiong state</value>
            DISCONNECTING = 3
        }

        /// <value>Notification type for observers</value>
        private NotificationType notificationType;

        /// <value>State</value>
        private ConnectionState state;

        /// Returns the connection state  
        public ConnectionState State { get { return this.state; } }

        /// <value>Sysfail state</value>
        private bool sysFail;

        /// Returns the sysfail state
        public bool SysFail { get { return this.sysFail; } }

        /// <value>Bus state</value>
        private bool run;

        /// Returns the bus state
        public bool BusStateRun { get { return this.run; } }

        /// <value>CtrlConn controller object</value>
        private CTRLCONNLib.Controller ctrlConnController;

        /// Returns the CtrlConn controller object
        public CTRLCONNLib.Controller CtrlConnController { get { return this.ctrlConnController; } }

        /// <value>Connnection error message</value>
        private string connectionErrorMessage;

        /// Returns connection error messages
        public string ConnectionErrorMessage { get { return this.connectionErrorMessage; } }

        /// <summary>
        /// Creates the library controller and subscribes every handler; no connection is opened
        /// here. Until a connection event arrives, State reads ONLINE, the zero value of
        /// ConnectionState.
        /// </summary>
        public Controller()
        {
            this.ctrlConnController = new CTRLCONNLib.ControllerClass();
            this.ctrlConnController.BusReady += ctrlConnController_BusReady;
            this.ctrlConnController.BusError += ctrlConnController_BusError;
            this.ctrlConnController.BusActive += ctrlConnController_BusActive;
            this.ctrlConnController.BusRun += ctrlConnController_BusRun;
            this.ctrlConnController.SysfailSet += ctrlConnController_SysfailSet;
            this.ctrlConnController.SysfailReset += ctrlConnController_SysfailReset;
            this.ctrlConnController.Online += controller_Online;
            this.ctrlConnController.Offline += controller_Offline;
            this.ctrlConnController.NoConnection += controller_NoConnection;
            this.ctrlConnController.ConnectionReleased += controller_ConnectionReleased;
        }

        /// <summary>
        /// BusReady, BusError and BusActive all clear run; only BusRun sets it, so BusStateRun is
        /// true just for the run state.
        /// </summary>
        private void ctrlConnController_BusReady()
        {
            this.run = false;
            this.notificationType = Controller.NotificationType.BUS_STATE_CHANGE;
            NotifyObservers(this);
        }

        private void ctrlConnController_BusError()
        {
            this.run = false;
            this.notificationType = Controller.NotificationType.BUS_STATE_CHANGE;
            NotifyObservers(this);
        }

        private void ctrlConnController_BusActive()
        {
            this.run = false;
            this.notificationType = Controller.NotificationType.BUS_STATE_CHANGE;
            NotifyObservers(this);
        }

        private void ctrlConnController_BusRun()
        {
            this.run = true;
            this.notificationType = Controller.NotificationType.BUS_STATE_CHANGE;
            NotifyObservers(this);
        }

        /// <summary>
        /// SysfailSet and SysfailReset only flip sysFail and notify; the value is also re-read from
        /// the diagnostic register in controller_Online.
        /// </summary>
        private void ctrlConnController_SysfailSet()
        {
            this.sysFail = true;
            this.notificationType = Controller.NotificationType.SYSFAIL_CHANGE;
            NotifyObservers(this);
        }

        private void ctrlConnController_SysfailReset()
        {
            this.sysFail = false;
            this.notificationType = Controller.NotificationType.SYSFAIL_CHANGE;
            NotifyObservers(this);
        }

        /// Return the status message of the connection
        /// 
        /// Status messages are not supported
        public string GetStatusMessage()
        {
            // Always returns an empty string.
            return "";
        }

        /// Connect, disconnect notification timer for emulation mode (test mode)
        private void timerEmulationMode_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first makes each Start produce exactly one tick, so one emulated connect or
            // release gives one delayed notification.
            this.timerEmulationMode.Stop();

            // If the real EstablishConnection was called after an emulated one, emulationMode is
            // false and a pending tick reports nothing.
            if (this.emulationMode)
            {
                // ONLINE results only when emulatingState is ONLINE and the connect was set to
                // succeed. For example, EstablishConnection(x, false) reports CONNECTING at once
                // and OFFLINE after 2000 ms, and a release always ends in OFFLINE.
                this.state = ConnectionState.OFFLINE;
                if (ConnectionState.ONLINE == this.emulatingState)
                {
                    if (this.emulateConnectSuccess)
                    {
                        this.state = ConnectionState.ONLINE;
                    }
                }

                this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
                NotifyObservers(this);
            }
        }

        /// <summary>
        /// Only stores the code; it takes effect the next time an error message is fetched.
        /// </summary>
        public void SetLanguage(string phoneCode)
        {
            languagePhoneCode = phoneCode;
        }

        /// <summary>
        /// The timer is created once and then reused by later connects and releases;
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the delayed notification
        /// reaches observers on another thread.
        /// </summary>
        public void EstablishConnection(string CommWay, bool emulateConnectSuccess)
        {
            if (null == this.timerEmulationMode)
            {
                this.timerEmulationMode = new Timer();
                this.timerEmulationMode.Elapsed += new ElapsedEventHandler(timerEmulationMode_Elapsed);
                this.timerEmulationMode.Interval = 2000.0;
            }

            this.emulationMode = true;

            this.emulateConnectSuccess = emulateConnectSuccess;
            this.emulatingState = Controller.ConnectionState.ONLINE;

            // delay the connection event for test mode
            this.timerEmulationMode.Start();

            // CONNECTING is reported synchronously, so observers always see it before the timer's
            // ONLINE or OFFLINE.
            this.state = Controller.ConnectionState.CONNECTING;
            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
            NotifyObservers(this);
        }

        /// <summary>
        /// Leaves emulation and destroys any existing connection before connecting, so a reconnect
        /// starts fresh; the outcome arrives later through the Online, Offline or NoConnection
        /// events.
        /// </summary>
        public void EstablishConnection(string CommWay)
        {
            this.emulationMode = false;

            this.ctrlConnController.DestroyConnection();
            this.ctrlConnController.EstablishConnection(CommWay, "");

            this.state = ConnectionState.CONNECTING;
            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;

            NotifyObservers(this);
        }

        /// <summary>
        /// DISCONNECTING is notified before DestroyConnection, so PDIManager can still send its
        /// force-off mailbox request over the open connection.
        /// </summary>
        public void ReleaseConnection()
        {
            this.state = ConnectionState.DISCONNECTING;
            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
            NotifyObservers(this);

            // In emulation no library call is made; the timer later reports OFFLINE because
            // emulatingState is set to OFFLINE.
            if (emulationMode)
            {
                // only for test mode
                emulatingState = ConnectionState.OFFLINE;
                // delay the notification of the disconnect event for test mode
                timerEmulationMode.Start();
                return;
            }

            this.ctrlConnController.DestroyConnection();
        }

        /// <summary>
        /// Besides the state change, reads the controller state and diagnostic register, so the run
        /// and sysfail values match the device at once; a single CONNECTION_STATE_CHANGE
        /// notification carries all three.
        /// </summary>
        private void controller_Online()
        {
            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
            this.state = Controller.ConnectionState.ONLINE;

            // refresh bus state and register
            this.ctrlConnController.RefreshStateEx(IBS_REFRESH_STATE.IBS_REFRESH_STATE_ALL);
            IBS_CONTROLLER_STATE sysState;
            this.ctrlConnController.GetState(out sysState);

            // set bus state run for the new connection (Online)
            if (IBS_CONTROLLER_STATE.IBS_CONTROLLER_STATE_RUN == sysState)
            {
                this.run = true;
            }
            else
            {
                this.run = false;
            }

            // set sysfail for the new connection (Online)
            if (0 != (this.ctrlConnController.DiagBitReg & 0x200))
            {
                // Reached when bit 0x200 of DiagBitReg is set; for example 0x0220 & 0x200 gives
                // 0x200, so sysFail becomes true.
                this.sysFail = true;
            }
            else
            {
                this.sysFail = false;
            }

            NotifyObservers(this);
        }

        /// <summary>
        /// Ignored once after Offline or NoConnection, which already reported OFFLINE; otherwise
        /// reports OFFLINE with the library's error message.
        /// </summary>
        private void controller_ConnectionReleased()
        {
            if (isDuplicateConnectionEvent)
            {
                isDuplicateConnectionEvent = false;
                return;
            }

            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
            this.state = ConnectionState.OFFLINE;
            this.connectionErrorMessage = this.ctrlConnController.GetConnectionErrorMessage(languagePhoneCode);
            NotifyObservers(this);
        }

        /// <summary>
        /// The flag is set before DestroyConnection, so a ConnectionReleased event raised from then
        /// on is swallowed once.
        /// </summary>
        private void controller_NoConnection()
        {
            isDuplicateConnectionEvent = true;

            this.connectionErrorMessage = this.ctrlConnController.GetConnectionErrorMessage(languagePhoneCode);

            this.ctrlConnController.DestroyConnection();

            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
            this.state = Controller.ConnectionState.OFFLINE;
            NotifyObservers(this);
        }

        /// <summary>
        /// Handled the same way as NoConnection: sets the duplicate flag, fetches the error
        /// message, destroys the connection and reports OFFLINE.
        /// </summary>
        private void controller_Offline()
        {
            isDuplicateConnectionEvent = true;

            this.connectionErrorMessage = this.ctrlConnController.GetConnectionErrorMessage(languagePhoneCode);

            this.ctrlConnController.DestroyConnection();

            this.notificationType = Controller.NotificationType.CONNECTION_STATE_CHANGE;
            this.state = Controller.ConnectionState.OFFLINE;
            NotifyObservers(this);
        }

        /// Returns the label with dpecified index
        /// 
        /// <param name="id">Label index</param>
        /// <returns>Label</returns>

        public string GetDisplayLabel(Int32 id)
        {
            // Returns an empty string when no labels are set or the index is outside the array;
            // with the two labels from PDIManager.Init, ids 0 and 1 are valid and 2 returns "".
            if (null == this.labels || id >= this.labels.Length || id < 0)
            {
                return "";
            }

            return (this.labels[id]);
        }

        /// Returns the label count
        /// 
        /// <returns>Label count</returns>
        public Int32 GetDisplayLabelCount()
        {
            // Zero until SetLabels has been called.
            if (null == this.labels)
            {
                return 0;
            }

            return this.labels.Length;
        }

        /// <value>Labels</value>
        private string[] labels;

        /// <value>item ID</value>
        private string ID;

        /// Return item type
        /// 
        /// <returns>PLC type</returns>
        public ItemType GetItemType()
        {
            return ItemType.PLC;
        }

        /// Returns the parent of the item
        /// 
        /// <returns>intem parent</returns>
        public IItemIdentInfo GetParent()
        {
            // The PLC is the root of the item tree, so it has no parent.
            return null;
        }

        /// Returns the ID of the item
        /// 
        /// <returns>intem ID</returns>
        public string GetID()
        {
            // Null until SetLabels has been called.
            return ID;
        }

        /// Set labels for PDIAccess
        /// 
        /// <param name="labels">Labels</param>
        internal void SetLabels(string[] labels, string ID)
        {
            // PDIManager.Init passes the default label first and the equipment ID second, together
            // with the PLC ID.
            this.labels = labels;
            this.ID = ID;
        }
    }
}
