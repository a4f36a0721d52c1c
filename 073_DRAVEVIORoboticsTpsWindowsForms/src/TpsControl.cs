using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Base of the pendant's controls. Its window handle is created at construction, so that a control
	/// can Invoke onto the GUI thread before it is shown. Added to a parent that has no handle yet, it
	/// keeps its handle and makes it again under the parent once the parent has one, as Mono does not
	/// move a handle made earlier into the parent's window.
	/// </summary>
	public class TpsControl : UserControl
	{
		private Control _waitedParent;

		/// <summary>
		/// A control with its handle created.
		/// </summary>
		public TpsControl()
		{
			CreateHandle();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if(_waitedParent != null)
			{
				_waitedParent.HandleCreated -= new EventHandler(OnParentHandleCreated);
				_waitedParent = null;
			}
			if(IsHandleCreated && Parent != null && !Parent.IsHandleCreated)
			{
				_waitedParent = Parent;
				_waitedParent.HandleCreated += new EventHandler(OnParentHandleCreated);
			}
		}

		private void OnParentHandleCreated(object sender, EventArgs e)
		{
			_waitedParent.HandleCreated -= new EventHandler(OnParentHandleCreated);
			_waitedParent = null;
			RecreateHandle();
		}
	}
}
