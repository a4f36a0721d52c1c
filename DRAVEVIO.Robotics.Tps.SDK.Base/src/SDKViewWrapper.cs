using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Taf;

namespace DRAVEVIO.Robotics.Tps.SDK.Base
{
	/// <summary>
	/// A TAC that hosts a view written against the TpsView SDK: it loads the view's DLL, creates the
	/// view, fills itself with it and passes the framework's calls on to the view's interfaces.
	/// </summary>
	public class SDKViewWrapper : UserControl, ITacSetup, ITacActivation
	{
		private string _assemblyName;
		private string _typeName;
		private object _view;

		public SDKViewWrapper(string assemblyName, string typeName)
		{
			_assemblyName = assemblyName;
			_typeName = typeName;
			Name = typeName;
		}

		/// <summary>
		/// Creates and installs the view. The view's own Install result is not a failure: some views
		/// always return false, and some have no ITpsViewSetup at all.
		/// </summary>
		public bool Install(object tafSite, object initData)
		{
			Assembly asm = TafAssembly.Load(_assemblyName);
			if (asm == null)
			{
				TafConsole.WriteLine("[SDKViewWrapper] {0} not found", _assemblyName);
				return false;
			}
			_view = asm.CreateInstance(_typeName);
			if (_view == null)
			{
				TafConsole.WriteLine("[SDKViewWrapper] {0} has no type {1}", _assemblyName, _typeName);
				return false;
			}
			Control control = _view as Control;
			if (control != null)
			{
				Text = control.Text;
				control.Dock = DockStyle.Fill;
				Controls.Add(control);
				// A view that is a form starts hidden; hosted here it shows with the wrapper.
				control.Visible = true;
			}
			ITpsViewSetup setup = _view as ITpsViewSetup;
			if (setup != null)
				setup.Install(tafSite, initData);
			return true;
		}

		public void Uninstall()
		{
			ITpsViewSetup setup = _view as ITpsViewSetup;
			if (setup != null)
				setup.Uninstall();
			IDisposable disposable = _view as IDisposable;
			if (disposable != null)
				disposable.Dispose();
			_view = null;
		}

		public void Activate()
		{
			ITpsViewActivation activation = _view as ITpsViewActivation;
			if (activation != null)
				activation.Activate();
		}

		public void Deactivate()
		{
			ITpsViewActivation activation = _view as ITpsViewActivation;
			if (activation != null)
				activation.Deactivate();
		}

		public void InitNewContext(object o)
		{
			ITpsViewContext context = _view as ITpsViewContext;
			if (context != null)
				context.NewContext(o);
		}

		public override string ToString()
		{
			return _typeName;
		}
	}
}
