/*
 * Shows a read-only list of input signals for one view caption and gun number, with an icon for
 * each signal's state. The constructor builds the controls and then fills the list. UpdateView
 * later clears the list and refills it from SpotViewProcess.CurrentEquipment, while
 * UpdateListViewItem changes the icon of an existing row in place. Each row keeps its
 * EquipmentSignal in Tag. SpotEventArgs, declared alongside, carries a boolean and a signal type
 * for the item click event that OutputPanel raises.
 */
using System;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// SpotEventArgs
	/// </summary>
	public class SpotEventArgs : System.EventArgs
	{
		/// <summary>
		/// Returned unchanged through Value; OutputPanel creates these arguments with true here.
		/// </summary>
		private bool _choice;
		private SignalType _signalType;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ch"></param>
		/// <param name="signalType"></param>
		public SpotEventArgs(bool ch, SignalType signalType)
		{
			_choice=ch;
			_signalType=signalType;
		}

		/// <summary>
		/// Gets the value of the object
		/// </summary>
		public bool Value
		{
			get
			{
				return _choice;
			}


		}

		/// <summary>
		/// Gets the SignalType of the object
		/// </summary>
		public SignalType SignalType
		{

			get
			{
				return _signalType;
			}


		}

	}

	/// <summary>
	/// Summary description for InputPanel.
	/// </summary>
	class InputPanel: TpsControl
	{
		#region Class variables
		private SpotSystem _spotSystem;
		private TpsResourceManager _tpsRm;
		private TpsCtrlGroupBox _groupBox;
		private ListView _listViewInputSignals;
		private ColumnHeader _clmNameStatus;
		/// <summary>
		/// These defaults are replaced by the constructor arguments before InitializeComponent
		/// sizes the control from them.
		/// </summary>
		private int _height=170;
		private int _width=260;
		private ImageList _imageListLarge;
		#endregion

		#region Constructor
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="spotSys"></param>
		/// <param name="manager"></param>
		/// <param name="selView"></param>
		/// <param name="gunNum"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public InputPanel(SpotSystem spotSys, TpsResourceManager manager, string selView, int gunNum, int width, int height)
		{
			_spotSystem=spotSys;
			_tpsRm=manager;
			_width=width;
			_height=height;

			// Must run before UpdateInputValues, which clears and fills the list view created
			// here.
			InitializeComponent();
			UpdateInputValues(selView,gunNum);
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Sizes the group box, the list view and its single column to the whole panel. The three
		/// images are added in an order that fixes indices 0, 1 and 2, which the icon logic below
		/// relies on.
		/// </summary>
		void InitializeComponent()
		{
			this.Size = new Size(_width,_height);

			_groupBox = new TpsCtrlGroupBox();
			_groupBox.Size = this.Size;

			_clmNameStatus = new ColumnHeader();
			_clmNameStatus.Width = this.Width;
			_clmNameStatus.Text = _tpsRm.GetString("SPOT_TXT_INPUTSIG");
			_clmNameStatus.TextAlign = HorizontalAlignment.Left;

			this._imageListLarge = new ImageList();
			this._imageListLarge.ImageSize = new System.Drawing.Size(33,30);
			this._imageListLarge.Images.Add(_tpsRm.GetImage("SWdigital_0_ListView.gif"));
			this._imageListLarge.Images.Add(_tpsRm.GetImage("SWdigital_1_ListView.gif"));
			this._imageListLarge.Images.Add(_tpsRm.GetImage("SWdigital_error_ListView.gif"));


			_listViewInputSignals = new ListView();
			_listViewInputSignals.Location = new Point(0,0);
			_listViewInputSignals.Size = this.Size;
			_listViewInputSignals.View = View.Details; 
			_listViewInputSignals.Font = TpsFont.Font13;
			_listViewInputSignals.Columns.Add(_clmNameStatus);
			_listViewInputSignals.ShowSelection = false;
			_listViewInputSignals.Scrollable = true;
			_listViewInputSignals.ItemHeigth = 34;
			_listViewInputSignals.Enabled = true;
			_listViewInputSignals.SmallImageList = this._imageListLarge;
			_groupBox.Controls.Add(_listViewInputSignals);
			this.Controls.Add(_groupBox);
		}

		/// <summary>
		/// Appends one row named realName. Icon 1 is used only when the value is exactly 1 and the
		/// quality is Good, and icon 0 only when the value is exactly 0 and the quality is Good.
		/// Icon 2 is used for any quality other than Good; that check comes last, so it wins. Any
		/// exception is swallowed, and the row is then not added.
		/// </summary>
		private void AddListViewItems(EquipmentSignal s,string realName,float newVal, SignalQuality sigQ)
		{
			try
			{
				this._listViewInputSignals.SuspendLayout();
				ListViewItem lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(realName);
			
				if(newVal==1 && sigQ == SignalQuality.Good)
				{
					lvi.ImageIndex = 1;
				}
				if(newVal==0 && sigQ == SignalQuality.Good)
				{
					lvi.ImageIndex = 0;
				}
				if(sigQ != SignalQuality.Good)
				{
					lvi.ImageIndex = 2;
				}
				// Keeps the signal on the row so that code reading the row later can reach the
				// signal again.
				lvi.Tag = s;
				this._listViewInputSignals.Items.Add(lvi);
				this._listViewInputSignals.ResumeLayout ();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Rebuilds the list from scratch. Rows are added for water-and-air signals first, then
		/// process cabinet signals, then gun signals. Only signals whose SignalType is "input",
		/// whose Caption equals selectedView and whose GunNumber equals gunNum are kept. A signal
		/// is read with UpdateValue only when its Updated flag is false, so values already fetched
		/// are reused.
		/// </summary>
		private void UpdateInputValues(string selectedView, int gunNum)
		{
			_listViewInputSignals.Items.Clear();
			// First update Water and Air Signals
			foreach(WaterAndAirSignal waterAndAirSig in SpotViewProcess.CurrentEquipment.WaterAndAirSignals)
			{
				if(waterAndAirSig.SignalType == "input" && waterAndAirSig.Caption == selectedView && waterAndAirSig.GunNumber == gunNum)
				{
					if(!waterAndAirSig.Updated)
					{
						waterAndAirSig.UpdateValue();
					}
					UpdateInputValue(waterAndAirSig, waterAndAirSig.RealName,waterAndAirSig.Value, waterAndAirSig.SignalQuality);
				}
			}
			// Now Update Process Cabinet Signals
			foreach(ProcessCabinetSignal s in SpotViewProcess.CurrentEquipment.ProcessCabinetSignals)
			{
				if(s.SignalType == "input" && s.Caption == selectedView && s.GunNumber==gunNum)
				{
					if(!s.Updated)
					{
						s.UpdateValue();
					}
					UpdateInputValue(s, s.RealName, s.Value, s.SignalQuality);
				}
			}
			// Update Gun Signals
			foreach(GunSignal gunSig in  SpotViewProcess.CurrentEquipment.GunSignals)
			{
				if(gunSig.SignalType == "input" && gunSig.Caption == selectedView && gunSig.GunNumber == gunNum)
				{
					if(!gunSig.Updated)
					{
						gunSig.UpdateValue();
					}
					UpdateInputValue(gunSig, gunSig.RealName,gunSig.Value, gunSig.SignalQuality);
				}
			}
		}

		/// <summary>
		/// The single entry point for adding a row; it only forwards to AddListViewItems.
		/// </summary>
		internal void UpdateInputValue(EquipmentSignal s,string realName,float newVal, SignalQuality sigQ)
		{
			AddListViewItems(s, realName,newVal,sigQ);

		}

		/// <summary>
		/// Calls the UpdateInputValues method to update the input panel view
		/// </summary>
		/// <param name="selectedView"></param>
		/// <param name="gunNum"></param>
		public void UpdateView(string selectedView, int gunNum)
		{
			UpdateInputValues(selectedView, gunNum);
		}

		/// <summary>
		/// UpdateListViewItem
		/// </summary>
		/// <param name="realName"></param>
		/// <param name="newVal"></param>
		/// <param name="sigQ"></param>
		public void UpdateListViewItem(string realName,float newVal, SignalQuality sigQ)
		{
			// Finds the first row whose text equals realName under String.Compare and stops there,
			// so a duplicate name further down is left unchanged. Unlike row creation, any nonzero
			// value with Good quality shows icon 1; for example, 0.5 gives index 1. A value of 0
			// with Good quality falls through to index 0.
			try
			{			
				foreach(ListViewItem item in this._listViewInputSignals.Items)
				{
					if(String.Compare(item.Text,realName)==0)
					{
						if(newVal != 0 && sigQ == SignalQuality.Good)
						{
							item.ImageIndex = 1;
						}
						else if(newVal != 1 && sigQ == SignalQuality.Good)
						{
							item.ImageIndex = 0;
						}
						else if(sigQ != SignalQuality.Good)
						{
							item.ImageIndex = 2;
						}

						// Redraws the list so the new icon shows at once.
						this._listViewInputSignals.Refresh();
						break;				
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion

		#region Cleanup
		/// <summary>
		/// Releases the resources used by the Control.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if( !this.IsDisposed )
			{
				// If disposing equals true, dispose the Managed Objects
				if(disposing)
				{
					if(_imageListLarge != null)
					{
						this._imageListLarge=null;
					}

					// Dispose Managed Objects
					if (_listViewInputSignals != null && _listViewInputSignals.Columns!=null)
					{
						for (int i = 0 ; i < this._listViewInputSignals.Columns.Count ; i++) 
						{
							if (_listViewInputSignals.Columns[i] != null && _listViewInputSignals.Columns[i] != null)						
								_listViewInputSignals.Columns[i].Dispose();
						}
					}
					this._clmNameStatus = null;

					if(this._groupBox!=null)
					{
						for (int i = 0 ; i < this._groupBox.Controls.Count ; i++) 
						{
							if (_groupBox.Controls[i] != null && _groupBox.Controls[i] != null)						
								_groupBox.Controls[i].Dispose();
						}
						// Each child control, including the list view, is disposed before the
						// group box itself.
						_groupBox.Dispose();
						_groupBox = null;
					}
					
					// Drops the references so the panel holds none of these objects after
					// disposal.
					_listViewInputSignals = null;
					_spotSystem = null;
					_tpsRm = null;
				}
				// Call Dispose in the base class.
				base.Dispose(disposing);
			}
		}
		#endregion
	}


}
