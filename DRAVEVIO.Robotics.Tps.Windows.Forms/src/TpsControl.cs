using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Base of the pendant's controls. Its window handle is created at construction, so that a control
	/// can Invoke onto the GUI thread before it is shown. Added to a parent that has no handle yet, it
	/// keeps its handle and is added to the parent again once the parent has one, as Mono does not
	/// move a handle made earlier into the parent's window. Adding moves the handle and its children's;
	/// making it again would leave the children's old windows behind in the new one.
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
			Control parent = _waitedParent;
			int index = parent.Controls.GetChildIndex(this);
			parent.Controls.Remove(this);
			parent.Controls.Add(this);
			parent.Controls.SetChildIndex(this, index);
		}
	}
}
