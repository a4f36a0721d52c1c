/*
 * Lists the beaddata and equipdata records of one dispensing task and opens a DataEditView on the
 * selected record. FillList rebuilds the rows and the parallel _scopes list together, so a row's
 * index picks its scope. Choosing a task from the Task menu sets the shared static task and
 * refills the list. Closing the editor refills it too, so values written with OK show.
 */
using System;
using System.Collections;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// The process data of one dispensing task: its bead and equipment records with their values.
	/// Edit opens the selected record; the Task menu switches task.
	/// </summary>
	public class DispenseViewData : DispensMasterDialog
	{
		/// <summary>
		/// The order of this array is the order of the rows: all beaddata records come before all
		/// equipdata records.
		/// </summary>
		private static readonly string[] _dataTypes = { "beaddata", "equipdata" };
		/// <summary>
		/// Static, so every instance shares it and SelectedTask can still read it after the view
		/// closes; each constructor overwrites it.
		/// </summary>
		private static string _selectedTask;

		private TpsResourceManager _tpsRm;
		private DispenseSystem _dispenseSystem;
		private System.Windows.Forms.ListBox _list;
		/// <summary>
		/// Holds each row's scope (a string[]) at the same index as the row in _list; FillList
		/// keeps the two in step, and Edit reads the scope by SelectedIndex.
		/// </summary>
		private ArrayList _scopes = new ArrayList();
		private MenuItem _miTask;
		private MenuItem _miEdit;
		private DataEditView _editView;

		public DispenseViewData(DispenseSystem dpSys, TpsResourceManager tpsRm, string task)
		{
			_dispenseSystem = dpSys;
			_tpsRm = tpsRm;
			// Without a task name, the first dispensing task is shown.
			_selectedTask = task != null ? task : ((DispensingTask)dpSys.DispensingTasks[0]).TaskName;
			Text = _tpsRm.GetString("OPTGLD_DATA_TXT_CAPTION");

			_list = new System.Windows.Forms.ListBox();
			_list.Font = TpsFont.Font11b;
			_list.Bounds = new Rectangle(10, 10, 620, 296);
			MainPanel.Controls.Add(_list);

			MainMenu menu = new MainMenu();
			_miTask = new MenuItem();
			_miTask.Text = _tpsRm.GetString("OPTGLD_COMMON_TXT_TASK");
			foreach(DispensingTask t in dpSys.DispensingTasks)
			{
				MenuItem item = new MenuItem();
				item.Text = t.TaskName;
				item.Click += new EventHandler(_miTask_Click);
				_miTask.MenuItems.Add(item);
			}
			_miEdit = new MenuItem();
			_miEdit.Text = _tpsRm.GetString("OPTGLD_COMMON_TXT_EDIT");
			_miEdit.Click += new EventHandler(_miEdit_Click);
			menu.MenuItems.Add(_miTask);
			menu.MenuItems.Add(_miEdit);
			Menu = menu;
			CancelItemEnabled = true;
			CancelItem.Text = _tpsRm.GetString("OPTGLD_COMMON_TXT_CLOSE");
			// Runs after the Task menu is built, because FillList also sets the check marks of its
			// items.
			FillList();
		}

		/// <summary>
		/// The task the view shows; the desktop opens the next view on it.
		/// </summary>
		public static string SelectedTask
		{
			get { return _selectedTask; }
		}

		/// <summary>
		/// The rows shown: "name  (type)  value".
		/// </summary>
		public System.Windows.Forms.ListBox List
		{
			get { return _list; }
		}

		public DataEditView EditView
		{
			get { return _editView; }
		}

		private void FillList()
		{
			_list.Items.Clear();
			_scopes.Clear();
			// Checks only the menu item whose text matches the selected task.
			foreach(MenuItem item in _miTask.MenuItems)
				item.Checked = item.Text == _selectedTask;
			foreach(string type in _dataTypes)
			{
				foreach(RapidSymbol symbol in SymbolSearch.FindDataTypes(_selectedTask, type, SymbolSearchMethod.Exact))
				{
					// Each value is read once for the row text, and its RapidData is disposed
					// right away; the editor later gets a fresh one from the stored scope.
					RapidData rd = DispenseSystem.Controller.Rapid.GetRapidData(symbol.Scope);
					_list.Items.Add(string.Format("{0}  ({1})  {2}", symbol.Name, type, rd.Value));
					_scopes.Add(symbol.Scope);
					rd.Dispose();
					symbol.Dispose();
				}
			}
		}

		private void _miTask_Click(object sender, EventArgs e)
		{
			// The menu item's text is the task name, as the constructor set it.
			_selectedTask = ((MenuItem)sender).Text;
			FillList();
		}

		private void _miEdit_Click(object sender, EventArgs e)
		{
			if(_list.SelectedIndex < 0)
				return;
			try
			{
				// The DataEditView keeps this RapidData and disposes it when it is disposed.
				_editView = new DataEditView(_tpsRm, DispenseSystem.Controller.Rapid.GetRapidData((string[])_scopes[_list.SelectedIndex]));
				_editView.Closing += new System.ComponentModel.CancelEventHandler(EditView_Closing);
				_editView.ShowMe(this);
			}
			catch(Exception ex)
			{
				// A failing lookup or editor construction is shown as a message, so the exception
				// does not leave the click handler.
				GTPUMessageBox.Show(this, null, string.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_OPENEDITDATA"), ex.Message),
					_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"), System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		private void EditView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Removing a new delegate works because delegates on the same method and target are
			// equal; detaching here gives one refill per opened editor.
			_editView.Closing -= new System.ComponentModel.CancelEventHandler(EditView_Closing);
			FillList();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && _editView != null)
			{
				// Only the most recently opened editor is held and disposed here.
				_editView.Dispose();
				_editView = null;
			}
			base.Dispose(disposing);
		}
	}
}
