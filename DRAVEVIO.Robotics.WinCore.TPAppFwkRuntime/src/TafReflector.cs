using System;
using System.Collections;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
	/// <summary>
	/// Abstract with only static messaging members, so every screen in the process shares one set
	/// of subscriber lists.
	/// </summary>
	public abstract class TafReflector
	{
		private const string _THIS = "TafReflector.cs";

		/// <summary>
		/// There is one of these per category. Its own lock guards its subscriber list, so delivery
		/// on one category does not wait on another.
		/// </summary>
		private class TafReflectorCategoryHandler
		{
			private object _lockObj;
			private StaticDelegate<TafReflectorEventHandler> _tafReflDel;

			public TafReflectorCategoryHandler()
			{
				_lockObj = new object();
				_tafReflDel = new StaticDelegate<TafReflectorEventHandler>();
			}

			/// <summary> Notify all the subscribers. </summary>
			public void Notify(TafReflectionMessage msg)
			{
				try
				{
					Delegate[] list = null;
					// Only the fetch of the invocation list is locked. Handlers run after the lock
					// is released, so a slow handler does not hold up AddSubscriber or
					// RemoveSubscriber on other threads.
					lock(_lockObj)
					{
						list = _tafReflDel.GetInvocationList();
					}
					// A null list means there is nothing to deliver.
					if(list != null)
					{
						foreach(TafReflectorEventHandler handler in list)
						{
							// Each handler is called in its own try, so one that throws is
							// reported and the rest still get the message.
							try
							{
								// Sender is passed as null; a handler that needs the origin reads
								// message.Sender.
								handler(null, msg);
							}
							catch(System.Exception exc)
							{
								ExceptionHelp.HandleException(this, "Notify", exc);
							}
						}
					}
				}
				catch(System.Exception exc)
				{
					ExceptionHelp.GenerateException(this, "Notify", exc);
				}
			}

			public bool HasSubscribers
			{
				get
				{
					int count = 0;
					lock(_lockObj)
					{
						count = _tafReflDel.Size;
					}
					return count > 0;
				}
			}

			public void AddSubscriber(object ownerObj, TafReflectorEventHandler delegat)
			{
				lock(_lockObj)
				{
					_tafReflDel.Add(ownerObj, delegat);
				}
			}

			public void RemoveSubscriber(object ownerObj, TafReflectorEventHandler delegat)
			{
				lock(_lockObj)
				{
					_tafReflDel.Remove(ownerObj, delegat);
				}
			}
		}


		/// <summary> Table of subscribers (must be a HashTable unlike other TAF systems keyed on message (ie. category). It's the container for the reflector System. </summary>
		static Hashtable _htSubscribersList = new Hashtable();

		// Contains all the delegates for the messages
		public static StaticDelegate<EventHandler> ActivateCloseButton = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> UpdateStatusBar = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> DeactivateCloseButton = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> HideCloseButton = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> ShowCloseButton = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> CloseDRAVEVIOPanel = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> CloseQuickSetMenu = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> CloseStatusView = new StaticDelegate<EventHandler>();

		public static StaticDelegate<EventHandler> CloseTafForm = new StaticDelegate<EventHandler>();

		public static StaticDelegate<TafReflectorEventHandler> CloseTaf = new StaticDelegate<TafReflectorEventHandler>();

		static object _lockObj = new object();

		public static void SubscribeCategory(object ownerObj, TafReflectorEventHandler handler, params string[] stCategory)
		{
			try
			{
				// The lookup and the add happen under the same table lock; otherwise two threads
				// subscribing to a new category could both miss it, and the second Hashtable.Add
				// would throw a duplicate key error.
				lock(_htSubscribersList.SyncRoot)
				{
					// An empty category list does nothing. A null category makes the lookup throw,
					// and categories earlier in the array stay subscribed. Keys compare
					// case-sensitively, so "A" and "a" are separate categories.
					for(int i = 0; i < stCategory.Length; i++)
					{
						TafReflectorCategoryHandler ch = (TafReflectorCategoryHandler) _htSubscribersList[stCategory[i]];
						if(ch == null)
						{
							// The subscriber is added before the handler goes into the table, so
							// every stored category has at least one subscriber until
							// UnsubscribeCategory removes it.
							ch = new TafReflectorCategoryHandler();
							ch.AddSubscriber(ownerObj, handler);
							_htSubscribersList.Add(stCategory[i], ch);
						}
						else
						{
							ch.AddSubscriber(ownerObj, handler);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "Subscribe", exc);
			}
		}

		public static void UnsubscribeCategory(object ownerObj, TafReflectorEventHandler handler, params string[] stCategory)
		{
			try
			{
				lock(_htSubscribersList.SyncRoot)
				{
					// Categories that have no entry are skipped. If a lookup throws, the
					// categories before it are already unsubscribed.
					for(int i = 0; i < stCategory.Length; i++)
					{
						TafReflectorCategoryHandler ch = (TafReflectorCategoryHandler) _htSubscribersList[stCategory[i]];
						if(ch != null)
						{
							ch.RemoveSubscriber(ownerObj, handler);
							// This takes the category lock while the table lock is held. The
							// category lock is only ever taken alone or after the table lock, so
							// the two are never taken in opposite orders.
							if(!ch.HasSubscribers)
							{
								// The entry is dropped when its last subscriber leaves, so the
								// table does not keep empty categories; a later SubscribeCategory
								// creates it again.
								_htSubscribersList.Remove(stCategory[i]);
							}
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "Unsubscribe", exc);
			}
		}

		/// <summary> Object that keeps the reference to the main tafTpsStateManager. </summary>
		static object _tpsStateManagerRef;
		/// <summary> Property accessor for the main tafTpsStateManager. </summary>
		public object TpsStateManagerRef
		{
			// This instance property is backed by a static field. Every instance reads and writes
			// the same reference, and the last assignment wins.
			set
			{
				_tpsStateManagerRef = value;
			}
			get
			{
				return _tpsStateManagerRef;
			}
		}

		/// <summary>
		/// Each handler runs in its own try so one failure does not stop the rest. The other On
		/// methods below follow the same shape.
		/// </summary>
		protected static void OnActivateCloseButton(EventArgs e)
		{
			try
			{
				Delegate[] list = ActivateCloseButton.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnActivateCloseButton", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnActivateCloseButton", exc);
			}
		}

		protected static void OnUpdateStatusBar(EventArgs e)
		{
			try
			{
				Delegate[] list = UpdateStatusBar.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnUpdateStatusBar", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnUpdateStatusBar", exc);
			}
		}

		protected static void OnDeactivateCloseButton(EventArgs e)
		{
			try
			{
				Delegate[] list = DeactivateCloseButton.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnDeactivateCloseButton", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnDeactivateCloseButton", exc);
			}
		}

		protected static void OnHideCloseButton(EventArgs e)
		{
			try
			{
				Delegate[] list = HideCloseButton.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnHideCloseButton", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnHideCloseButton", exc);
			}
		}

		protected static void OnShowCloseButton(EventArgs e)
		{
			try
			{
				Delegate[] list = ShowCloseButton.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnShowCloseButton", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnShowCloseButton", exc);
			}
		}

		protected static void OnCloseDRAVEVIOPanel(EventArgs e)
		{
			try
			{
				Delegate[] list = CloseDRAVEVIOPanel.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnCloseDRAVEVIOPanel", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnCloseDRAVEVIOPanel", exc);
			}
		}

		protected static void OnCloseQuickSetMenu(EventArgs e)
		{
			try
			{
				Delegate[] list = CloseQuickSetMenu.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnCloseQuickSetMenu", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnCloseQuickSetMenu", exc);
			}
		}

		protected static void OnCloseStatusView(EventArgs e)
		{
			try
			{
				Delegate[] list = CloseStatusView.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnCloseStatusView", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnCloseStatusView", exc);
			}
		}

		protected static void OnCloseTafForm(EventArgs e)
		{
			try
			{
				Delegate[] list = CloseTafForm.GetInvocationList();
				if(list != null)
				{
					foreach(EventHandler handler in list)
					{
						try
						{
							handler(null, e);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnCloseTafForm", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnCloseTafForm", exc);
			}
		}

		protected static void OnTafReflectorMessage(TafReflectionMessage message)
		{
			try
			{
				TafReflectorCategoryHandler ch = null;
				// Only the category lookup holds the table lock. Notify runs after it is released,
				// so handlers do not keep SubscribeCategory or UnsubscribeCategory waiting on
				// other threads.
				lock(_htSubscribersList.SyncRoot)
				{
					// A null message throws here and is passed to GenerateException. A category
					// with no subscribers has no entry, so nothing is sent.
					ch = (TafReflectorCategoryHandler) _htSubscribersList[message.Category];
				}
				if(ch != null)
				{
					ch.Notify(message);
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnTafReflectorMessage", exc);
			}
		}

		/// <summary>
		/// CloseTaf is not keyed by category: every CloseTaf subscriber gets the message whatever
		/// its Category.
		/// </summary>
		protected static void OnCloseTaf(TafReflectionMessage message)
		{
			try
			{
				Delegate[] list = CloseTaf.GetInvocationList();
				if(list != null)
				{
					foreach(TafReflectorEventHandler handler in list)
					{
						try
						{
							handler(null, message);
						}
						catch( System.Exception exc )
						{
							ExceptionHelp.HandleException(_THIS, "OnCloseTaf", exc);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "OnCloseTaf", exc);
			}
		}

		/// <summary> Used to activate the close button by sending a message to the TAF's ActivityHost. </summary>
		public static void ActivateTafCloseButton()
		{
			try
			{
				// These commands carry no data, so subscribers receive EventArgs.Empty.
				OnActivateCloseButton(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "ActivateTafCloseButton", exc);
			}
		}

		/// <summary> Used to send a status message that one of the tags have been updated. This used instead of having the TAF update the DRAVEVIO Panel directly. </summary>
		public static void StatusBarUpdate()
		{
			try
			{
				OnUpdateStatusBar(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "StatusBarUpdate", exc);
			}
		}

		/// <summary> Used to deactivate the close button by sending a message to the TAF's ActivityHost. </summary>
		public static void DecactivateTafCloseButton()
		{
			try
			{
				OnDeactivateCloseButton(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "DecactivateTafCloseButton", exc);
			}
		}

		/// <summary> Used to hide the close button by sending a message to the TAF's ActivityHost. </summary>
		public static void HideTafCloseButton()
		{
			try
			{
				OnHideCloseButton(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "HideTafCloseButton", exc);
			}
		}

		/// <summary> Used to show the close button by sending a message to the TAF's ActivityHost. </summary>
		public static void ShowTafCloseButton()
		{
			try
			{
				OnShowCloseButton(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "ShowTafCloseButton", exc);
			}
		}

		/// <summary> Used to close the DRAVEVIO panel by sending a message to the TAF's ActivityHost. </summary>
		public static void CloseTpsDRAVEVIOPanel()
		{
			try
			{
				OnCloseDRAVEVIOPanel(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "CloseTpsDRAVEVIOPanel", exc);
			}
		}

		/// <summary> Used to close the quick set menu by sending a message to the TAF's ActivityHost. </summary>
		public static void CloseTpsQuickSetMenu()
		{
			try
			{
				OnCloseQuickSetMenu(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "CloseTpsQuickSetMenu", exc);
			}
		}

		/// <summary> Used to close the status view menu when the parameter field is selected by sending a message to the TAF's ActivityHost. </summary>
		public static void CloseTpsViewStatus()
		{
			try
			{
				OnCloseStatusView(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "CloseTpsViewStatus", exc);
			}
		}

		/// <summary> Used to close the Calibration or any TAF form from the TAF's ActivityHost.  Used when a tag is filled from TAF.</summary>
		public static void CloseAnyTafForms()
		{
			try
			{
				OnCloseTafForm(System.EventArgs.Empty);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "CloseAnyTafForms", exc);
			}
		}

		/// <summary> Used for general interaction/updated between TAFs.  PowerPac and TPU, TPUGUnAssistedCalibTAF and TPUGUnAssistedLowerMastCalibTAF, PowerPac and TPUG Touch-Up TAF. </summary>
		public static void SendTafReflectorMessage(TafReflectionMessage message)
		{
			try
			{
				OnTafReflectorMessage(message);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "SendTafReflectorMessage", exc);
			}
		}

		/// <summary> Used to close the TAF when coming back from the error message. </summary>
		public static void CloseTAF(TafReflectionMessage message)
		{
			try
			{
				OnCloseTaf(message);
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(_THIS, "CloseTAF", exc);
			}
		}
	}
}
