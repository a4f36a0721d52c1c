using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	/// <summary>
	/// Creates, activates and closes the items of the main frame: system items from the configuration,
	/// views with their task bar buttons, child controls and system dialogs. Every call runs on the
	/// thread of the main frame.
	/// </summary>
	internal class TafMaster : ITafMaster
	{
		/// <summary>
		/// One created TAC: its container id (the descriptor of its context), instance and task bar button.
		/// </summary>
		private class TafItem
		{
			public int Id;
			public object Instance;
			public TacLaunchInfo Info;
			public bool System;
			public TacContainerType ContainerType;
			public TaskBarButton Button;
			public bool CloseButton = true;

			public Control Control
			{
				get { return Instance as Control; }
			}
		}

		private MainFrame _frame;
		private TafComponentManager _componentManager;
		private SiteServices _site;
		private ArrayList _items = new ArrayList();
		private ArrayList _dialogs = new ArrayList();
		private TafItem _active;
		private int _lastId;
		private Font _font = new Font(FontFamily.GenericSansSerif, 8f);

		public TafMaster(MainFrame frame, TafComponentManager componentManager)
		{
			_frame = frame;
			_componentManager = componentManager;
		}

		public SiteServices Site
		{
			get { return _site; }
			set { _site = value; }
		}

		private void Gui(MethodInvoker call)
		{
			if (_frame != null && _frame.InvokeRequired)
				_frame.Invoke(call);
			else
				call();
		}

		#region Items

		/// <summary>
		/// Creates the configured system items that are not running (in system failure also the
		/// sysfail items), then installs them: every ITacSetupPrePhase first, then every ITacSetup, then
		/// every ITacSetupPostPhase. The running system items but the root are closed first and start
		/// again, as they read the user once: this runs again after every log-on. False when an item
		/// could not be created.
		/// </summary>
		public bool CreateSystemItems()
		{
			bool ok = true;
			Gui(delegate
			{
				for (int i = _items.Count - 1; i >= 0; i--)
				{
					TafItem running = (TafItem)_items[i];
					if (running.System && running.ContainerType != TacContainerType.TpuTp)
						Close(running);
				}
				ArrayList infos = new ArrayList(_componentManager.SystemItems);
				if (DclBase.SysFailState)
					infos.AddRange(_componentManager.SysFailItems);
				ArrayList created = new ArrayList();
				foreach (TacLaunchInfo info in infos)
				{
					if (Find(info.ControlType) != null)
						continue;
					TafItem item = Create(info, !_componentManager.SysFailItems.Contains(info));
					if (item == null)
						ok = false;
					else
						created.Add(item);
				}
				foreach (TafItem item in created)
				{
					if (item.Instance is ITacSetupPrePhase)
						((ITacSetupPrePhase)item.Instance).Install(_site, item.Info.InitData);
				}
				foreach (TafItem item in created)
				{
					if (item.Instance is ITacSetup)
						((ITacSetup)item.Instance).Install(_site, item.Info.InitData);
				}
				foreach (TafItem item in created)
				{
					if (item.Instance is ITacSetupPostPhase)
						((ITacSetupPostPhase)item.Instance).Install(_site, item.Info.InitData);
					if (!item.System && item.Control != null)
						Activate(item);
				}
			});
			return ok;
		}

		/// <summary>
		/// Creates and installs the item, or only activates the running one when no new instance is
		/// asked for.
		/// </summary>
		public bool CreateItem(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext)
		{
			TacLaunchInfo info = launchInfo;
			TafItem item = null;
			Gui(delegate
			{
				item = info.CreateNewInstance ? null : Find(info.ControlType);
				if (item == null)
				{
					item = Create(info, false);
					if (item == null)
						return;
					bool installed;
					try
					{
						installed = !(item.Instance is ITacSetup) || ((ITacSetup)item.Instance).Install(_site, info.InitData);
					}
					catch
					{
						Remove(item);
						throw;
					}
					if (!installed)
					{
						Remove(item);
						item = null;
						return;
					}
				}
				if (item.Control != null)
					Activate(item);
			});
			containerContext = (item != null) ? new TacContainerContext(item.Id) : new TacContainerContext();
			return item != null;
		}

		/// <summary>
		/// Loads the assembly, creates the type and places it: a view in the client area with a task bar
		/// button, a system control in the frame. Null when the assembly or type is not found.
		/// </summary>
		private TafItem Create(TacLaunchInfo info, bool system)
		{
			Assembly asm = TafAssembly.Load(info.AssemblyName);
			Type type = (asm != null) ? asm.GetType(info.ControlType) : null;
			if (type == null)
			{
				NetTrace.Write("[Taf] '{0}' in '{1}' not found\n", info.ControlType, info.AssemblyName);
				return null;
			}
			TafItem item = new TafItem();
			item.Id = ++_lastId;
			item.Info = info;
			item.System = system;
			item.CloseButton = !info.NoCloseBtn;
			item.ContainerType = TacContainerType.Task;
			foreach (TacAttribute a in type.GetCustomAttributes(typeof(TacAttribute), false))
				item.ContainerType = a.ContainerType;
			item.Instance = Activator.CreateInstance(type);
			_items.Add(item);

			Control control = item.Control;
			if (control == null)
				return item;
			if (system)
			{
				_frame.AddFrameControl(control, item.ContainerType);
				return item;
			}
			Form form = control as Form;
			if (form != null)
			{
				form.TopLevel = false;
				form.FormBorderStyle = FormBorderStyle.None;
			}
			control.Visible = false;
			control.Bounds = _frame.ClientArea.ClientRectangle;
			_frame.ClientArea.Controls.Add(control);

			Image icon;
			item.Button = new TaskBarButton(_componentManager.ResourceManager, _font);
			item.Button.Text = _componentManager.TaskBarText(type, out icon);
			item.Button.TaskBarIcon = icon;
			TafItem pressed = item;
			item.Button.TaskBarButtonPressed += delegate { Activate(pressed); };
			// A view that closes itself (taken from the client area or disposed) is closed here too, but
			// not while the frame is disposed with its views.
			control.ParentChanged += delegate { if (control.Parent == null && !_frame.Disposing && _items.Contains(pressed)) Close(pressed); };
			_frame.AddTaskBarButton(item.Button);
			return item;
		}

		/// <summary>
		/// Shows the item's view and its selected button; the view shown before is hidden and deactivated.
		/// </summary>
		private void Activate(TafItem item)
		{
			if (_active == item)
			{
				if (item != null && item.Button != null)
					item.Button.Selected = true;
				return;
			}
			TafItem previous = _active;
			_active = item;
			if (previous != null)
			{
				previous.Button.Selected = false;
				previous.Control.Visible = false;
			}
			if (item != null)
			{
				item.Control.Visible = true;
				item.Control.BringToFront();
				item.Button.Selected = true;
			}
			_frame.SetCloseButton(item != null && item.CloseButton);
			if (previous != null && previous.Instance is ITacActivation)
				((ITacActivation)previous.Instance).Deactivate();
			if (item != null && item.Instance is ITacActivation)
				((ITacActivation)item.Instance).Activate();
		}

		/// <summary>
		/// Uninstalls the item and removes its view and button. When it was the active view, the view
		/// opened last before it is shown.
		/// </summary>
		private void Close(TafItem item)
		{
			if (_active == item)
			{
				TafItem next = null;
				foreach (TafItem other in _items)
				{
					if (other != item && other.Button != null)
						next = other;
				}
				Activate(next);
			}
			if (item.Instance is ITacSetup)
				((ITacSetup)item.Instance).Uninstall();
			Remove(item);
		}

		private void Remove(TafItem item)
		{
			_items.Remove(item);
			if (_active == item)
				_active = null;
			if (item.Button != null)
			{
				_frame.RemoveTaskBarButton(item.Button);
				item.Button.Dispose();
			}
			else if (item.System && item.Control != null)
				_frame.RemoveFrameControl(item.Control);
			if (item.Control != null)
			{
				if (item.Control.Parent != null)
					item.Control.Parent.Controls.Remove(item.Control);
				item.Control.Dispose();
			}
		}

		private TafItem Find(string controlType)
		{
			foreach (TafItem item in _items)
			{
				if (item.Info.ControlType == controlType)
					return item;
			}
			return null;
		}

		private TafItem Find(TacContainerContext context)
		{
			foreach (TafItem item in _items)
			{
				if (context != null && item.Id == (int)context.Descriptor)
					return item;
			}
			return null;
		}

		/// <summary>
		/// The item that is the object, or whose view holds the control.
		/// </summary>
		private TafItem FindOwner(object obj)
		{
			for (object o = obj; o != null; o = (o is Control) ? ((Control)o).Parent : null)
			{
				foreach (TafItem item in _items)
				{
					if (item.Instance == o)
						return item;
				}
			}
			return null;
		}

		public void CloseAllItems()
		{
			Gui(delegate
			{
				for (int i = _items.Count - 1; i >= 0; i--)
					Close((TafItem)_items[i]);
			});
		}

		/// <summary>
		/// Closes every item but the root TAC, system items included; StartSysItems starts them again.
		/// </summary>
		public void CloseAllItemsEx()
		{
			Gui(delegate
			{
				for (int i = _items.Count - 1; i >= 0; i--)
				{
					if (((TafItem)_items[i]).ContainerType != TacContainerType.TpuTp)
						Close((TafItem)_items[i]);
				}
			});
		}

		public void CloseItem(ref TacContainerContext containerContext)
		{
			TacContainerContext context = containerContext;
			Gui(delegate
			{
				TafItem item = Find(context);
				if (item != null)
					Close(item);
			});
		}

		public bool CloseActiveViewItem()
		{
			bool closed = false;
			Gui(delegate
			{
				if (_active != null)
				{
					Close(_active);
					closed = true;
				}
			});
			return closed;
		}

		public TacContainerContext GetContainerContextForItem(object item)
		{
			TafItem owner = null;
			Gui(delegate { owner = FindOwner(item); });
			return (owner != null) ? new TacContainerContext(owner.Id) : new TacContainerContext();
		}

		/// <summary>
		/// The full type name of the active view, or null.
		/// </summary>
		public object GetActiveItem()
		{
			TafItem active = _active;
			return (active != null) ? active.Info.ControlType : null;
		}

		#endregion Items

		#region Child controls and dialogs

		public bool AddChildItem(ref TacContainerContext parentContainerContext, Control childControl)
		{
			TacContainerContext context = parentContainerContext;
			Gui(delegate
			{
				TafItem parent = Find(context);
				Control host = (parent != null && parent.Control != null) ? parent.Control : _frame.ClientArea;
				host.Controls.Add(childControl);
				childControl.BringToFront();
			});
			return true;
		}

		public bool CloseChildItem(ref TacContainerContext parentContainerContext, Control childControl)
		{
			return RemoveFromParent(childControl);
		}

		public bool AddSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl)
		{
			Gui(delegate
			{
				_frame.Controls.Add(systemChildControl);
				systemChildControl.BringToFront();
			});
			return true;
		}

		public bool CloseSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl)
		{
			return RemoveFromParent(systemChildControl);
		}

		private bool RemoveFromParent(Control control)
		{
			bool removed = false;
			Gui(delegate
			{
				if (control.Parent != null)
				{
					control.Parent.Controls.Remove(control);
					removed = true;
				}
			});
			return removed;
		}

		public bool IsSystemDialogOpen
		{
			get { return _dialogs.Count > 0; }
		}

		/// <summary>
		/// Shows the dialog over the client area, above everything else, and tells it it is open.
		/// </summary>
		public bool AddSystemDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status)
		{
			Gui(delegate
			{
				Form form = dialogControl as Form;
				if (form != null)
				{
					form.TopLevel = false;
					form.FormBorderStyle = FormBorderStyle.None;
				}
				Rectangle area = _frame.ClientArea.Bounds;
				if (dialogControl.Width == 0 || dialogControl.Height == 0)
					dialogControl.Bounds = area;
				else
					dialogControl.Location = new Point(area.X + Math.Max(0, (area.Width - dialogControl.Width) / 2), area.Y + Math.Max(0, (area.Height - dialogControl.Height) / 2));
				_frame.Controls.Add(dialogControl);
				dialogControl.Visible = true;
				dialogControl.BringToFront();
				_dialogs.Add(dialogControl);
				((ITacDialog)dialogControl).OpenDialog();
			});
			status = TacDialogStatus.Opened;
			return true;
		}

		public bool CloseSystemDialog(Control dialogControl, out object dialogResultObject)
		{
			object result = null;
			bool closed = false;
			Gui(delegate
			{
				if (!_dialogs.Contains(dialogControl))
					return;
				((ITacDialog)dialogControl).CloseDialog(out result);
				_dialogs.Remove(dialogControl);
				_frame.Controls.Remove(dialogControl);
				closed = true;
			});
			dialogResultObject = result;
			return closed;
		}

		#endregion Child controls and dialogs

		#region Task bar

		public string GetTaskBarButtonText(ref TacContainerContext parentContainerContext)
		{
			TafItem item = Find(parentContainerContext);
			return (item != null && item.Button != null) ? item.Button.Text : string.Empty;
		}

		public bool SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text)
		{
			TafItem item = Find(parentContainerContext);
			if (item == null || item.Button == null)
				return false;
			Gui(delegate { item.Button.Text = text; });
			return true;
		}

		public void UpdateCloseButton(Control item, bool value)
		{
			Gui(delegate
			{
				TafItem owner = FindOwner(item);
				if (owner != null)
				{
					owner.CloseButton = value;
					if (owner == _active)
						_frame.SetCloseButton(value);
				}
			});
		}

		#endregion Task bar
	}
}
