/*
 * Lists the open project's I/O with its current values on the controller. First come the workarea
 * signal and event signal of each workarea, then each gripper's group output. FillList rebuilds
 * the whole list, once in the constructor and again on each Refresh. It opens its own Controller
 * for each fill and disposes it. Values are snapshots and do not follow later changes.
 * GripperCollection is filled by PmProject.OpenProject, not by the load in PmProject's
 * constructor, so gripper rows appear only for a project opened that way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// The I/O of the open project: the workarea and event signals of every workarea and the group
	/// outputs of the grippers, with their values on the controller.
	/// </summary>
	public class PmViewIO : GTPUMasterDialog
	{
		private PmProject _pmProject;
		private TpsResourceManager _ResMan;
		private ListView _lviewSignals = new ListView();
		private ColumnHeader _columnHeaderSignal = new ColumnHeader();
		private ColumnHeader _columnHeaderWorkarea = new ColumnHeader();
		private ColumnHeader _columnHeaderValue = new ColumnHeader();
		private MenuItem _mitemRefresh;

		public PmViewIO(PmProject PmProj, TpsResourceManager ResMan)
		{
			_pmProject = PmProj;
			_ResMan = ResMan;
			Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_MAIN_IOTEXT"));
			Menu = new MainMenu();
			CancelItemEnabled = true;
			CancelItem.Text = _ResMan.GetString("OPTPM_COMMON_CLOSE");
			_mitemRefresh = new MenuItem(_ResMan.GetString("OPTPM_OPENPROJ_REFRESH"));
			_mitemRefresh.Click += new EventHandler(Refresh_Click);
			Menu.MenuItems.Add(_mitemRefresh);

			_lviewSignals.Columns.Add(_columnHeaderSignal);
			_lviewSignals.Columns.Add(_columnHeaderWorkarea);
			_lviewSignals.Columns.Add(_columnHeaderValue);
			_columnHeaderSignal.Text = _ResMan.GetString("OPTPM_IO_SIGNAL");
			_columnHeaderWorkarea.Text = _ResMan.GetString("OPTPM_PROD_WORKAREA");
			_columnHeaderValue.Text = _ResMan.GetString("OPTPM_IO_VALUE");
			_columnHeaderSignal.Width = 260;
			_columnHeaderWorkarea.Width = 240;
			_columnHeaderValue.Width = 140;
			_lviewSignals.Size = new Size(640, 300);
			_lviewSignals.View = View.Details;
			MainPanel.Controls.Add(_lviewSignals);
			FillList();
		}

		/// <summary>
		/// Lists the signals; a signal the controller does not have shows its value as "-".
		/// </summary>
		private void FillList()
		{
			// Clearing first makes a refresh replace the rows rather than add to them.
			_lviewSignals.Items.Clear();
			// The try/finally disposes this connection even if building a row throws.
			Controller controller = new Controller();
			try
			{
				foreach (PmWorkarea wa in _pmProject.WorkareaCollection)
				{
					AddSignal(controller, wa.Signal, wa.Name);
					AddSignal(controller, wa.EventSignal, wa.Name);
				}
				foreach (PmGripper g in _pmProject.GripperCollection)
					AddSignal(controller, g.GroupOutput, string.Empty);
			}
			finally
			{
				controller.Dispose();
			}
		}

		private void AddSignal(Controller controller, string name, string workarea)
		{
			// An empty name adds no row, so a workarea with no event signal shows one row, not
			// two. Names are not merged, so a signal used by two workareas is listed twice.
			if (string.IsNullOrEmpty(name))
				return;
			// The value stays "-" when the controller returns no signal or the lookup throws.
			string value = "-";
			try
			{
				var signal = controller.IOSystem.GetSignal(name);
				if (signal != null)
					value = signal.Value.ToString();
			}
			catch (Exception)
			{
			}
			ListViewItem item = new ListViewItem(name);
			item.SubItems.Add(workarea);
			item.SubItems.Add(value);
			_lviewSignals.Items.Add(item);
		}

		/// <summary>
		/// Rereads every value from the controller. This is the only way the values change after
		/// the dialog opens.
		/// </summary>
		private void Refresh_Click(object sender, EventArgs e)
		{
			FillList();
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			CloseMe();
		}
	}
}
