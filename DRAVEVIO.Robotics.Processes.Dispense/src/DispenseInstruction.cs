/*
 * Shows the equipment and bead of the selected dispensing task, read from the static
 * DispenseViewStatus.SelectedDPTask. It also offers two arrow buttons that open a data view for
 * the task's bead data or equipment data. Each click creates a DataShortcut, hooks its view's
 * Closing event and shows the view over the control two levels up. The Closing handler detaches
 * itself, closes and disposes the view, and drops the shortcut. The owning dialog refreshes the
 * labels through UpdateGui or UpdateData, so SelectedDPTask must be set before this control is
 * constructed.
 */
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Specialisation of a TpsControl to enable all necessary functionality for Optimized Gluing. 
	/// This control shows the current equipment and bead of the selected dispensing task.
	/// </summary>
	internal class DispenseInstruction : TpsControl
	{
		private TpsResourceManager _tpsRm;
		private DispenseSystem _dispenseSystem;
		/// <summary>
		/// Holds the shortcut opened by the latest button click; it is cleared when its view
		/// closes, and Dispose disposes it if it is still held.
		/// </summary>
		private DataShortcut _dataShortcut;

		private TpsCtrlGroupBox _groupBox;
		private TpsLabel _lblEquipment;
		private TpsLabel _lblEquipmentValue;
		private TpsLabel _lblBead;
		private TpsLabel _lblBeadValue;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnEquipment;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnBead;
		/// <summary>
		/// True from subscribing a view's Closing event until that handler runs, so Dispose knows
		/// whether the handler must still be detached.
		/// </summary>
		private bool _isSubscribingDialogClosing;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DispenseInstruction(DispenseSystem dpSys, TpsResourceManager tpsRM)
		{
			_dispenseSystem = dpSys;
			_tpsRm = tpsRM;

			// _tpsRm is assigned first because every caption, label text and button image below is
			// read from it.
			this.InitializeComponent ();

			UpdateGui();
		}

		private void InitializeComponent()
		{
			_groupBox				= new DRAVEVIO.Robotics.Tps.Controls.TpsCtrlGroupBox();
			_lblEquipment			= new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			_lblEquipmentValue		= new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			_lblBead				= new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			_lblBeadValue			= new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            _btnEquipment           = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			_btnBead				= new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			
			// _groupBox
			_groupBox.Size = new Size(319,172);
			_groupBox.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_DATABOX");
			_groupBox.Controls.Add(_lblEquipment);
			_groupBox.Controls.Add(_lblBead);
			_groupBox.Controls.Add(_btnEquipment);
			_groupBox.Controls.Add(_btnBead);
			_groupBox.Controls.Add(_lblBeadValue);
			_groupBox.Controls.Add(_lblEquipmentValue);

			// _lblEquipment
			_lblEquipment.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
			_lblEquipment.Location = new Point(20, 105);
			_lblEquipment.Size = new Size(98, 20);
			_lblEquipment.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_EQUIPMENT");

			// _lblBead
			_lblBead.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
			_lblBead.Location = new Point(20, 55);
			_lblBead.Size = new Size(98, 20);
			_lblBead.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_BEAD");

			// _lblEquipmentValue
			_lblEquipmentValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
			_lblEquipmentValue.Location = new Point(125, 105);
			_lblEquipmentValue.Size = new Size(130, 20);

			// _lblBeadValue
			_lblBeadValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
			_lblBeadValue.Location = new Point(125, 55);
			_lblBeadValue.Size = new Size(130, 20);
			
			// _btnBead 
			_btnBead.Location = new Point(255, 50);
			_btnBead.Size = new Size(33,30);
			_btnBead.BackgroundImage = _tpsRm.GetImage("DPArrowG16.gif");
			_btnBead.Click += new System.EventHandler(this.beadButton_Clicked);
			
			// _btnEquipment
			_btnEquipment.Location = new Point(255, 100);
			_btnEquipment.Size = new Size(33,30);
			_btnEquipment.BackgroundImage = _tpsRm.GetImage("DPArrowG16.gif");
			_btnEquipment.Click += new System.EventHandler(this.equipButton_Clicked);

			//_DispenseInstruction
			this.Controls.Add(this._groupBox);
			this.BackColor			= Color.White;
			this.Size				= new Size(319,172);
		}

		private void beadButton_Clicked(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// The string selects which data the view edits, here bead data, for the task named
				// by DispenseViewStatus.SelectedTask.
				_dataShortcut = new DataShortcut(_dispenseSystem, _tpsRm, "beaddata", DispenseViewStatus.SelectedTask);
				// subscribe to the Closing event
				_dataShortcut.DataView.Closing += new System.ComponentModel.CancelEventHandler(DataView_Closing);
				// The flag is set before ShowMe, so Dispose can detach the handler while the view
				// is still open.
				_isSubscribingDialogClosing = true;
				_dataShortcut.DataView.ShowMe(this.Parent.Parent);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this.Parent.Parent, null,
					string.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_OPENEDITDATA"), ex.ToString()),
					_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void equipButton_Clicked(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Same flow as the bead button, but the view edits equipment data.
				_dataShortcut = new DataShortcut(_dispenseSystem, _tpsRm, "equipdata", DispenseViewStatus.SelectedTask);
				// subscribe to the Closing event
				_dataShortcut.DataView.Closing += new System.ComponentModel.CancelEventHandler(DataView_Closing);
				_isSubscribingDialogClosing = true;
				_dataShortcut.DataView.ShowMe(this.Parent.Parent);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this.Parent.Parent, null,
					string.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_OPENEDITDATA"), ex.ToString()),
					_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void DataView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(sender as GTPUMasterDialog != null)
			{
				GTPUMasterDialog _dataView = (GTPUMasterDialog)sender;
				// The handler and flag are cleared before closing, so a later Dispose does not try
				// to detach it again.
				_dataView.Closing -= new System.ComponentModel.CancelEventHandler(DataView_Closing);
				_isSubscribingDialogClosing = false;
				_dataView.CloseMe();
				if(_dataView != null)
				{
					_dataView.Dispose();
					_dataView = null;
				}
				_dataShortcut = null;
			}
		}

		internal void UpdateGui()
		{
			// CurrentEq "0" means no equipment, so both values are blanked; otherwise the string
			// is parsed as a number, e.g. "2" gives GetCustomizedEquipmentName(2), and a
			// non-numeric value makes int.Parse throw.
			if(DispenseViewStatus.SelectedDPTask.CurrentEq != "0")
			{
				_lblEquipmentValue.Text = _dispenseSystem.GetCustomizedEquipmentName(int.Parse(DispenseViewStatus.SelectedDPTask.CurrentEq));
				_lblBeadValue.Text = DispenseViewStatus.SelectedDPTask.CurrentBead;
			}
			else
			{
				_lblEquipmentValue.Text = string.Empty;
				_lblBeadValue.Text = string.Empty;
			}
			this._groupBox.Invalidate();
		}

		internal void UpdateData(object sender, EventArgs e)
		{
			try
			{
				// Event-shaped entry used through Invoke; any exception is swallowed, leaving the
				// labels as far as UpdateGui got.
				UpdateGui();
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!IsDisposed)
			{
				if(disposing)
				{
					if (this._btnBead != null)
					{
						this._btnBead.Click -= new System.EventHandler(this.beadButton_Clicked);
					}
					
					if (this._btnEquipment != null)
					{
						this._btnEquipment.Click -= new System.EventHandler(this.equipButton_Clicked);
					}

					// dispose all TpsControls in all ctrlPanels
					for(int i = 0; i < this._groupBox.Controls.Count; i++)
					{
						if(_groupBox.Controls[i] != null && _groupBox.Controls[i] != null)
						{
							_groupBox.Controls[i].Dispose();
						}
					}
					// An open data view still holds this control's Closing handler, so it is
					// detached before the shortcut is disposed.
					if(_isSubscribingDialogClosing)
					{
						_dataShortcut.DataView.Closing -= new System.ComponentModel.CancelEventHandler(DataView_Closing);
					}
					if(_dataShortcut != null)
					{
						_dataShortcut.Dispose();
						_dataShortcut = null;
					}
				}
				base.Dispose(disposing);
			}
		}
	}
}
