using System;
using System.Windows.Forms;
using System.Collections;


namespace DRAVEVIO.Robotics.Dcl
{
	

	//Log Messages

	public class FPLogEventArgs : EventArgs
	{
		// just for standard conformity
		public FPLogEventArgs() {}
	}

	public class FPLogMsg
	{
		public string TitleResource;
		public string Title;
		public string DescriptionInfoResource;
		public string DescriptionInfo;
		public string ExtendedInfo;
		public string ExtendedInfoResource;
	}

	/// <summary>
	/// All log state and the handler registry share the lock on _logArray.SyncRoot, so registration
	/// and notification are serialized with log changes.
	/// </summary>
	public abstract class FPLog
	{
		/// <summary>
		/// A null owner keeps the handler for good. An owner implementing
		/// IPendingEventHandlerObjects keeps it weakly, so it lives only as long as that owner
		/// does.
		/// </summary>
		public static void AddChangeEventEventHandler(object ownerObject, EventHandler evtHandler)
		{
			lock (_logArray.SyncRoot)
			{
				if (_changeHandler == null)
				{
					_changeHandler = new StaticDelegate<EventHandler>();
				}

				_changeHandler.Add(ownerObject, evtHandler);
			}
		}


		public static void RemoveChangeEventEventHandler(object ownerObject, EventHandler evtHandler)
		{
			lock (_logArray.SyncRoot)
			{
				if (_changeHandler != null)
				{
					_changeHandler.Remove(ownerObject, evtHandler);
				}
			}
		}

		/// <summary>
		/// OnChange runs after the lock is released, so handlers can read the log and other threads
		/// are not held up while handlers execute.
		/// </summary>
		public static void Add(FPLogMsg msg)
		{
			lock (_logArray.SyncRoot)
			{
				_logArray.Add(msg);
			}
			OnChange();
		}

		/// <summary>
		/// The handler list is copied under the lock and invoked outside it. A handler that throws
		/// is passed to ExceptionHelp, and the remaining handlers still run. The sender is always
		/// null.
		/// </summary>
		private static void OnChange()
		{
			Delegate[] dels = null;
			lock (_logArray.SyncRoot)
			{
				if (_changeHandler != null)
				{
					dels = _changeHandler.GetInvocationList();
				}
			}

			if (dels != null)
			{
				for (int x = 0; x < dels.Length; x++)
				{
					Delegate del = dels[x];
					try
					{
						((EventHandler) del)(null, new FPLogEventArgs());
					}
					catch (Exception e)
					{
						// Events in this ERROR class shall not first be translate and handled by this class. They shall be handled externaly.
						// This because we can't cross process during execution.
						ExceptionHelp.HandleException(@"Dcl.Base/Base.cs","Add",e);
					}
				}
			}
		}


		public static int Count
		{
			get
			{
				int logCount;
				lock (_logArray.SyncRoot)
				{
					logCount = _logArray.Count;
				}

				return logCount;
			}
		}

		/// <summary>
		/// Count followed by Get is not atomic. A Clear on another thread in between makes the
		/// index invalid, and ArrayList then throws.
		/// </summary>
		public static FPLogMsg Get(int index)
		{
			FPLogMsg log;
			lock (_logArray.SyncRoot)
			{
				log = (FPLogMsg) _logArray[index];
			}

			return log;
		}

		/// <summary>
		/// Listeners are notified even when the log was already empty.
		/// </summary>
		public static void Clear()
		{
			lock (_logArray.SyncRoot)
			{
				_logArray.Clear();
			}
			OnChange();
		}

		private static ArrayList _logArray = new ArrayList(5);
		private static StaticDelegate<EventHandler> _changeHandler = null;
	}

	
	/// <summary>
	/// This class is the base class for all DCL and should not be used
	/// directly. The subclasses are the ones that are to be used.
	/// </summary>
	public abstract class DclBase : FPBase, IPendingEventHandlerObjects
	{
		private string _url;

		/// <summary>
		/// The "callback" object. 
		/// </summary>
		private CallbackHandler _cbHandler;

		private DclCallType _calltype;

		/// <summary>
		/// The count starts at 1 for the creator. AddRef and Release return the new count, are not
		/// synchronized, and nothing stops the count going below zero.
		/// </summary>
		protected class DclBaseCounter
		{
			private DclBase _class;
			private int _refCount;

			public DclBaseCounter(DclBase dclClass)
			{
				_class = dclClass;
				_refCount  = 1;
			}

			public DclBase Class
			{
				get
				{
					return _class;
				}
			}
			public int AddRef()
			{
				return ++_refCount;
			}

			public int Release()
			{
				return --_refCount;
			}
		}

		/// <summary>Controller's IP-address to which the client connects.
		/// </summary> 
        private static string _controllerUrl = "/192.168.126.1";

		/// <summary>For Backwards compatibility. This value should always be 0.
		/// </summary>
		private static uint _clientID = 0;

		private static bool _autoLogin = true;

		private static bool _sysFailStartMode = false;

		private static bool _sysFailState = false;

		private static DevicePlatform _platform = DevicePlatform.SXTPU3;

		/// <summary>
		/// Constructor
		/// </summary> 
		public DclBase()
		{
			// The URL is copied at construction, so a later change to ControllerUrl does not
			// affect existing instances.
			_url = _controllerUrl;

			_lockPendingObjects = new object();
		}

		/// <summary>
		/// Exceptions are caught here because an exception escaping a finalizer ends the process.
		/// </summary>
		~DclBase()
		{
			try
			{
				NetTrace.Write("~DclBase() called for {0} [{1}]\n",this.GetType().ToString(),System.Environment.TickCount);

				Dispose(false);
			}
			catch (Exception dcle)
			{
				ExceptionHelp.HandleException(this, "~DclBase", dcle);
			}
		}

		/// <summary>Set to true gives the controller's state FAIL, 
		/// That means the controller simulates that it is in FAIL state when it is in start up mode.
		/// </summary> 
		public static bool SysFailStartMode
		{
			get
			{
				return _sysFailStartMode;
			}
			set
			{
				_sysFailStartMode = value;
			}
		}

		/// <summary>Controller or device's state, true equals FAIL
		/// </summary> 
		public static bool SysFailState
		{
			get
			{
				return _sysFailState;
			}
			set
			{
				_sysFailState = value;
			}
		}

		/// <summary>If true the login is automatic when a dcl client is created. (Only when called the first time).
		///  The client login is done with the same parameters as the previous one if there were any, else by default.
		/// </summary> 
		public static bool AutoLogin
		{
			get
			{
				return _autoLogin;
			}
			set
			{
				_autoLogin = value;
			}
		}

		/// <summary>For Backwards compatibility. This value should always be 0.
		/// </summary>
		public static uint ClientID
		{
			get
			{
				return _clientID;
			}
			set
			{
				_clientID = value;
			}
		}

		/// <summary>Controller's IP-address to which the client connects.
		/// </summary> 
		public static string ControllerUrl
		{
			get
			{
				return _controllerUrl;
			}
			set
			{
				_controllerUrl = value;
			}
		}

		/// <summary>The protected Url property allows the subclasses access to the URL.		
		/// </summary> 
		protected string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		/// <summary>
		/// The CallType property determines whether the client should be
		/// synchronous or asynchronous with the server.
		/// </summary>
		public virtual DclCallType CallType
		{
			get
			{
				return _calltype;
			}
			set
			{
				_calltype = value;
			}
		}

		private int _delay = 2000;
		public virtual int Delay
		{
			get
			{
				return _delay;
			}
			set
			{
				_delay = value;
			}
		}

		/// <summary>
		/// The Platform property determines which platform to connect to.
		/// </summary>
		public static DevicePlatform Platform
		{
			get
			{
				return _platform;
			}
			set
			{
				_platform = value;
			}
		}

		/// <summary>
		/// The callback property, manages the callback.
		/// To get status, ProgramChange or EventLog events 
		/// use this property
		/// </summary>
		public virtual CallbackHandler Callback
		{
			get
			{
				return _cbHandler;
			}
			set
			{
				_cbHandler = value;
			}
		}

		
		private bool m_IsDisposed = false;
		protected bool IsDisposed
		{
			get { return m_IsDisposed; }
		}

		public void Dispose()
		{			
			try
			{			
				Dispose(true);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}

		/// <summary>
		/// m_IsDisposed makes repeated calls no-ops. The finalizer is suppressed only on the
		/// explicit Dispose path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{			
			try
			{
				if (!m_IsDisposed)
				{	
					if (disposing)
					{
						// Suppress the finalizer because we do not need to run it since we have already executed the dispose method
						GC.SuppressFinalize(this);
					}

					m_IsDisposed = true;

				}				
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}





		/// <summary>
		/// Holds strong references to handlers registered with this object as owner, so their weak
		/// entries stay alive until this object is collected or they are removed.
		/// </summary>
		private object _lockPendingObjects;
		private ArrayList _pendingObjects;

		void IPendingEventHandlerObjects.AddPendingObject(object obj)
		{
			lock (_lockPendingObjects)
			{
				if (_pendingObjects == null)
				{
					_pendingObjects = new ArrayList();
				}

				_pendingObjects.Add(obj);
			}

		}

		void IPendingEventHandlerObjects.RemovePendingObject(object obj)
		{
			lock (_lockPendingObjects)
			{
				if (_pendingObjects != null)
				{
					_pendingObjects.Remove(obj);
				}
			}
		}
	}
	
	
	
	
	/// <summary>
	/// Provides data for all DCL events.
	/// </summary>
	public class DclEventArgs : EventArgs
	{
		/// <summary>Time for the event. Base class doesn't contain any logic to update this property. 
		/// Event classes inherited should handle this.
		/// </summary> 
		protected DateTime _time;

		/// <summary>
		/// Only this constructor registers the instance with ObjectTracker. The time overload does
		/// not.
		/// </summary>
		public DclEventArgs()
		{
			DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
		}

		public DclEventArgs(DateTime time)
		{
			_time = time;
		}


		public DateTime Time
		{
			get
			{
				return _time;
			}
		}
	}












//----- StaticDelegate Base Class -----------------
	
	public abstract class StaticDelegateBase
	{
		/// <summary>
		/// Weak entries belong to owners implementing IPendingEventHandlerObjects. Static entries
		/// are held until removed.
		/// </summary>
		private ArrayList _delegates_weak;
		private ArrayList _delegates_static;
		protected object _lockObj;
	
		protected StaticDelegateBase()
		{
			_lockObj = new object();
			_delegates_weak = new ArrayList();
			_delegates_static = new ArrayList();
		}

		/// <summary>
		/// Dead weak entries are pruned as a side effect. The result lists live weak handlers
		/// first, then static ones. Example: 3 weak entries with 1 dead, plus 2 static, give an
		/// array of 4.
		/// </summary>
		public Delegate[] GetInvocationList()
		{
			Delegate[] b = null;

			lock (_lockObj)
			{
				int s_weak = _delegates_weak.Count;
				Delegate[] b1 = null;
				// b1 stays null when there are no weak entries, and the copy loop below then never
				// reads it.
				if (s_weak > 0)
				{
					b1 = new Delegate[s_weak];
				}

				// first stage. We build a top level weak delegates.
				int x;
				for (x = 0 ; x < s_weak ;)
				{
					Delegate del = (Delegate) ((WeakReference) _delegates_weak[x]).Target;
					if (del == null)
					{
						// this is a dead weak one. Cleanup
						_delegates_weak.RemoveAt(x);
						s_weak--;
					}
					else
					{
						b1[x] = del;
						x++;
					}
				}

				//total size
				int si = _delegates_weak.Count;
				si += _delegates_static.Count;


				//then we build the whole thing.
				b = new Delegate[si];
				x = 0;
				for (;x < s_weak; x++)
				{
					b[x] = b1[x];
				}

				int y = 0;
				for (; x < si ; x++)
				{
					b[x] = (Delegate) _delegates_static[y];
					y++;
				}
			}
			return b;
		}

		public int Size
		{
			get
			{
				int si = 0;

				lock (_lockObj)
				{
					// first stage. We build a top level weak delegates.
					si = _delegates_weak.Count;

					int x;
					for (x = 0 ; x < si;)
					{
						Delegate del = (Delegate) ((WeakReference) _delegates_weak[x]).Target;
						if (del == null)
						{
							// this is a dead weak one. Cleanup
							_delegates_weak.RemoveAt(x);
							si--;
						}
						else
						{
							x++;
						}
					}

					si += _delegates_static.Count;
				}
				return si;
			}
		}

		/// <summary>
		/// The delegate is stored weakly here, and the owner is given the strong reference. Its
		/// lifetime therefore follows the owner's.
		/// </summary>
		protected void Add(object ownerObj, object delegat)
		{
			lock (_lockObj)
			{
				// see if a pending handler object can handle this.
				IPendingEventHandlerObjects pendingObj = ownerObj as IPendingEventHandlerObjects; 
				if (pendingObj == null)
				{
					// no. a static add (keep for ever.)
					Add(delegat);
				}
				else
				{
					// a weak one.
					_delegates_weak.Add(new WeakReference(delegat));
					pendingObj.AddPendingObject(delegat);
				}
			}
		}

		protected void Add(object delegat)
		{
			lock (_lockObj)
			{
				// a static add (keep for ever.)
				_delegates_static.Add(delegat);
			}
		}

		/// <summary>
		/// Only the first live entry equal to delegat is removed, because setting s = x ends the
		/// loop. Dead entries met before it are pruned.
		/// </summary>
		protected void Remove(object ownerObj, object delegat)
		{
			lock (_lockObj)
			{
				// if this is s weak, we have to search in that structure
				IPendingEventHandlerObjects pendingObj = ownerObj as IPendingEventHandlerObjects; 
				if (pendingObj == null)
				{
					Remove(delegat);
				}
				else
				{
					int x;
					int s = _delegates_weak.Count;
					for (x = 0; x < s; )
					{
						Delegate del = (Delegate) ((WeakReference) _delegates_weak[x]).Target;
						if (del == null)
						{
							_delegates_weak.RemoveAt(x);
							s--;
						}
						else if (del == (delegat as Delegate))
						{
							// remove this one.
							_delegates_weak.RemoveAt(x);
							pendingObj.RemovePendingObject(delegat);
							s = x;
						}
						else
						{
							x++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Add accepts duplicates, and ArrayList.Remove drops only the first equal entry. A handler
		/// added twice needs two removals.
		/// </summary>
		protected void Remove(object delegat)
		{
			lock (_lockObj)
			{
				_delegates_static.Remove(delegat);
			}
		}
	}











	//----- StaticDelegate Class -----------------
			
	public class StaticDelegate<T> : StaticDelegateBase
	{
		/// <summary>
		/// A null owner means static registration. A null delegate throws ArgumentException.
		/// </summary>
		public void Add(object ownerObj, T delegat)
		{
			if (delegat == null)
			{
				throw new ArgumentException(string.Format("Inparameter delegat == null"));
			}

			if (ownerObj == null)
			{
				Add(delegat);
			}
			else
			{
				base.Add(ownerObj, delegat);
			}
		}

		public void Remove(object ownerObj, T delegat)
		{
			if (delegat == null)
			{
				throw new ArgumentException(string.Format("Inparameter delegat == null"));
			}

			if (ownerObj == null)
			{
				Remove(delegat);
			}
			else
			{
				base.Remove(ownerObj, delegat);
			}
		}
	}

}
