/*
 * Shows the project's state errors in a dialog, newest first. The constructor creates the window
 * handle at once and subscribes to PmProject.StateError, so errors are collected before the dialog
 * is ever shown. Each error arrives in PmProject_StateError on the thread that raised it. That
 * method uses Invoke to pass it to PmProject_StateError_UI, which adds the row on the dialog's own
 * thread. Dispose removes the subscription.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// The error messages of the project while production runs, newest first. It collects from its
	/// construction on, also while hidden.
	/// </summary>
	public class PmViewErrorMessages : GTPUMasterDialog
	{
		private PmProject _pmProject;
		private TpsResourceManager _ResMan;
		private ListView _lviewMessages = new ListView();
		private ColumnHeader _columnHeaderTime = new ColumnHeader();
		private ColumnHeader _columnHeaderMessage = new ColumnHeader();

		public PmViewErrorMessages(PmProject PmProj, TpsResourceManager ResMan)
		{
			_pmProject = PmProj;
			_ResMan = ResMan;
			// The errors come before the dialog is first shown, and are Invoked onto its handle.
			CreateHandle();
			Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_PROD_MESS"));
			Menu = new MainMenu();
			CancelItemEnabled = true;
			CancelItem.Text = _ResMan.GetString("OPTPM_COMMON_CLOSE");
			_lviewMessages.Columns.Add(_columnHeaderTime);
			_lviewMessages.Columns.Add(_columnHeaderMessage);
			_columnHeaderTime.Width = 100;
			_columnHeaderMessage.Width = 540;
			_lviewMessages.Size = new Size(640, 300);
			_lviewMessages.View = View.Details;
			MainPanel.Controls.Add(_lviewMessages);
			_pmProject.StateError += new StateErrorEventHandler(PmProject_StateError);
		}

		private void PmProject_StateError(StateErrorArgs e)
		{
			try
			{
				// Invoke waits until the row has been added. Any exception it throws is dropped,
				// so an error that comes in while the dialog is being torn down is lost and is not
				// thrown back to the raising thread.
				Invoke(new EventHandler(PmProject_StateError_UI), this, e);
			}
			catch (Exception)
			{
			}
		}

		private void PmProject_StateError_UI(object sender, EventArgs e)
		{
			StateErrorArgs args = (StateErrorArgs)e;
			// The time has no date. For example, 14:05:09 reads the same on any day.
			ListViewItem item = new ListViewItem(DateTime.Now.ToString("HH:mm:ss"));
			item.SubItems.Add(string.Format("{0}: {1}", args.Error, args.Message));
			// Inserting at index 0 keeps the newest error at the top.
			_lviewMessages.Items.Insert(0, item);
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			CloseMe();
		}

		protected override void Dispose(bool disposing)
		{
			// A new delegate for the same method and target still removes the earlier
			// subscription. Without this, the project would keep calling Invoke on a disposed
			// dialog.
			if (!IsDisposed && disposing)
				_pmProject.StateError -= new StateErrorEventHandler(PmProject_StateError);
			base.Dispose(disposing);
		}
	}
}
