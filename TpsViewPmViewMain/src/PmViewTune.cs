/*
 * Lists each workarea of the project with its height tune value from the project, and lets the
 * user change one row through an on-screen numeric keypad. Activating a row enables Edit. Edit
 * lays a text box over the value cell, binds the keypad to it and locks the list. Closing the
 * keypad hides both and unlocks the list; on OK it writes the parsed number with SetTune and shows
 * what GetTune then returns. Test opens a fresh test view on each click, disposing the previous
 * one, and the dialog disposes the last one when it is disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Controls;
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
	/// Tuning of the open project: the height adjustment (mm) of every workarea, edited on the numeric
	/// keypad and written to the runtime. The test view is opened from here.
	/// </summary>
	public class PmViewTune : GTPUMasterDialog
	{
		private PmProject _pmProject;
		private TpsResourceManager _ResMan;
		private ListView _lviewWorkareas = new ListView();
		private ColumnHeader _columnHeaderWorkarea = new ColumnHeader();
		private ColumnHeader _columnHeaderValue = new ColumnHeader();
		private TpsCtrlNumPadWrapper _numPad = new TpsCtrlNumPadWrapper();
		private System.Windows.Forms.TextBox _tbxValue = new System.Windows.Forms.TextBox();
		private MenuItem _mitemEdit;
		private MenuItem _mitemTest;
		/// <summary>
		/// Holds at most one test view at a time: Test_Click replaces it, and Dispose releases it.
		/// </summary>
		private PmViewTest _pmViewTest;

		public PmViewTune(PmProject PmProj, TpsResourceManager ResMan)
		{
			_pmProject = PmProj;
			_ResMan = ResMan;
			Text = _pmProject.CaptionText(_ResMan.GetString("OPTPM_TUNE_TUNE"));
			Menu = new MainMenu();
			CancelItemEnabled = true;
			CancelItem.Text = _ResMan.GetString("OPTPM_COMMON_CLOSE");
			_mitemEdit = new MenuItem(_ResMan.GetString("OPTPM_TUNE_EDIT"));
			// Edit stays disabled until Workareas_ItemActivate sees an activated row.
			_mitemEdit.Enabled = false;
			_mitemEdit.Click += new EventHandler(Edit_Click);
			_mitemTest = new MenuItem(_ResMan.GetString("OPTPM_TUNE_TEST"));
			_mitemTest.Click += new EventHandler(Test_Click);
			Menu.MenuItems.Add(_mitemEdit);
			Menu.MenuItems.Add(_mitemTest);

			_lviewWorkareas.Columns.Add(_columnHeaderWorkarea);
			_lviewWorkareas.Columns.Add(_columnHeaderValue);
			_columnHeaderWorkarea.Text = _ResMan.GetString("OPTPM_PROD_WORKAREA");
			_columnHeaderValue.Text = _ResMan.GetString("OPTPM_TUNE_HEIGHT");
			_columnHeaderWorkarea.Width = 400;
			_columnHeaderValue.Width = 240;
			_lviewWorkareas.Size = new Size(640, 300);
			_lviewWorkareas.View = View.Details;
			_lviewWorkareas.ShowSelection = true;
			_lviewWorkareas.ItemActivate += new EventHandler(Workareas_ItemActivate);
			MainPanel.Controls.Add(_lviewWorkareas);

			_tbxValue.Visible = false;
			_tbxValue.Font = _lviewWorkareas.Font;
			MainPanel.Controls.Add(_tbxValue);
			// The keypad sits on the view, above its command bar, and takes the runtime's whole numbers.
			_numPad.Visible = false;
			_numPad.EnablePoint = false;
			_numPad.Min = int.MinValue;
			_numPad.Max = int.MaxValue;
			_numPad.Closed += new EventHandler(NumPad_Closed);
			Controls.Add(_numPad);
			// Rows are built once here; after that only NumPad_Closed updates single cells.
			FillList();
		}

		private void FillList()
		{
			_lviewWorkareas.Items.Clear();
			foreach (PmWorkarea wa in _pmProject.WorkareaCollection)
			{
				ListViewItem item = new ListViewItem(wa.Name);
				// The Tag keeps the workarea index, so NumPad_Closed can turn it back into the
				// short key with Convert.ToInt16, matching the cast on the next line.
				item.Tag = wa.Index;
				// The value is subitem 1, the cell that Edit_Click reads and NumPad_Closed
				// overwrites.
				item.SubItems.Add(_pmProject.GetTune((short)wa.Index).ToString());
				_lviewWorkareas.Items.Add(item);
			}
		}

		private void Workareas_ItemActivate(object sender, EventArgs e)
		{
			// Only activation updates Edit; selecting a row without activating it leaves the menu
			// item as it was.
			_mitemEdit.Enabled = _lviewWorkareas.SelectedItem != null;
		}

		private void Edit_Click(object sender, EventArgs e)
		{
			if (_lviewWorkareas.SelectedItem == null)
				return;
			// The value is typed over its cell, left of the keypad, with the old value selected for overwrite.
			Rectangle r = _lviewWorkareas.SelectedItem.Bounds;
			// The box starts at x = 400, the width of the workarea column, and reaches the
			// keypad's left edge, using the row's own top and height.
			_tbxValue.Bounds = new Rectangle(_columnHeaderWorkarea.Width, r.Top, _numPad.Left - _columnHeaderWorkarea.Width, r.Height);
			_tbxValue.Text = _lviewWorkareas.SelectedItem.SubItems[1].Text;
			_numPad.Target = _tbxValue;
			_tbxValue.Visible = true;
			_tbxValue.BringToFront();
			_tbxValue.SelectAll();
			_tbxValue.Focus();
			_numPad.Visible = true;
			_numPad.BringToFront();
			// Locking the list keeps the selection fixed while the keypad is open, so
			// NumPad_Closed writes to the row the edit started on.
			_lviewWorkareas.Enabled = false;
		}

		/// <summary>OK writes the value typed to the runtime and shows what the runtime holds.</summary>
		private void NumPad_Closed(object sender, EventArgs e)
		{
			_numPad.Visible = false;
			_tbxValue.Visible = false;
			// The view is restored before the OK check, so Cancel also hides the keypad and
			// unlocks the list.
			_lviewWorkareas.Enabled = true;
			ListViewItem item = _lviewWorkareas.SelectedItem;
			if (_numPad.DialogResult != DialogResult.OK || item == null)
				return;
			short index = Convert.ToInt16(item.Tag);
			// Convert.ToInt32 throws FormatException on empty or non-numeric text and
			// OverflowException outside the int range.
			_pmProject.SetTune(index, Convert.ToInt32(_tbxValue.Text));
			// The cell shows what GetTune returns after the write, not the typed text.
			item.SubItems[1].Text = _pmProject.GetTune(index).ToString();
			_lviewWorkareas.Invalidate();
		}

		private void Test_Click(object sender, EventArgs e)
		{
			// The previous test view is disposed first, so repeated clicks hold only the newest
			// one.
			if (_pmViewTest != null)
				_pmViewTest.Dispose();
			_pmViewTest = new PmViewTest();
			_pmViewTest.ShowMe(this);
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			CloseMe();
		}

		protected override void Dispose(bool disposing)
		{
			// The test view is released only on an explicit Dispose and only once, because
			// IsDisposed stops a second pass.
			if (!IsDisposed && disposing && _pmViewTest != null)
			{
				_pmViewTest.Dispose();
				_pmViewTest = null;
			}
			base.Dispose(disposing);
		}
	}
}
