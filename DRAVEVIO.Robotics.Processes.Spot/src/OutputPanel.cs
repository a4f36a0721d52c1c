/*
 * Shows a selectable list of output signals for one view caption and gun number. It is filled from
 * SpotViewProcess.CurrentEquipment in the same way as the input panel. It also remembers the last
 * view and gun, so refreshing the same view keeps the selected row. ShiftModeAppearance attaches
 * or removes the item activation handler and shows or hides selection according to
 * SpotViewProcess.AutoAppearance. When a row with Good quality is activated in auto mode,
 * OnListViewItemClick is raised with a SpotEventArgs, and SetSelectedItem writes a new value for
 * the selected row's signal to the controller.
 */
using System;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Summary description for Output Panel.
  /// </summary>
	class OutputPanel: TpsControl
	{
		private SpotSystem _spotSystem;
		private TpsResourceManager _tpsRm;
		private TpsCtrlGroupBox _groupBox;
		private ListView _listViewOutputSignals;
		private ColumnHeader _clmNameControl;
		/// <summary>
		/// Together with _selectedEq, records the view and gun of the last fill. The initial empty
		/// string and 0 match a first call made with those same arguments.
		/// </summary>
		private string _selectedView = String.Empty;
		private int _selectedEq = 0;
		private int _height=280;
		private int _width=260;
		private ImageList _imageListLarge;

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
		public OutputPanel(SpotSystem spotSys, TpsResourceManager manager, string selView, int gunNum, int width, int height)
		{
			_spotSystem=spotSys;
			_tpsRm=manager;
			_width=width;
			_height=height;

			// The order matters: the list view must exist before it is filled, and
			// ShiftModeAppearance then adjusts the handler that InitializeComponent attached.
			InitializeComponent();
			UpdateOutputValues(selView,gunNum);
			ShiftModeAppearance();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Sets the value of the Enable property of the listView control
		/// </summary>
		public bool EnableListView
		{
			set{_listViewOutputSignals.Enabled = value;}
		}

		/// <summary>
		/// Sets the value of the SelectedIndex property of the ListView control.
		/// </summary>
		public int SelectedIndex
		{
			set{
				// Assigns only when the index changes, so setting the current index again leaves
				// the list view untouched.
				if(_listViewOutputSignals.SelectedIndex != value)
				{
					_listViewOutputSignals.SelectedIndex = value;
				}
			}
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Builds the same layout as the input panel, but with selection shown and the activation
		/// handler attached. The images are added in the order that gives indices 0, 1 and 2 to
		/// value 0, value 1 and non-Good quality.
		/// </summary>
		void InitializeComponent()
		{
			this.Size = new Size(_width,_height);

			_groupBox = new TpsCtrlGroupBox();
			_groupBox.Size = this.Size;

			_clmNameControl = new ColumnHeader();
			_clmNameControl.Width = this.Width;
			_clmNameControl.Text = _tpsRm.GetString("SPOT_TXT_OUTPUTSIG");
			_clmNameControl.TextAlign = HorizontalAlignment.Left;

			this._imageListLarge = new ImageList();
			this._imageListLarge.ImageSize = new System.Drawing.Size(33,30);
			this._imageListLarge.Images.Add(_tpsRm.GetImage("SWdigital_0_ListView.gif"));
			this._imageListLarge.Images.Add(_tpsRm.GetImage("SWdigital_1_ListView.gif"));
			this._imageListLarge.Images.Add(_tpsRm.GetImage("SWdigital_error_ListView.gif"));

			_listViewOutputSignals = new ListView();
			_listViewOutputSignals.Location = new Point(0,0);
			_listViewOutputSignals.Size = this.Size;
			_listViewOutputSignals.View = View.Details; 
			_listViewOutputSignals.Font = TpsFont.Font13;
			_listViewOutputSignals.ShowSelection = true;
			_listViewOutputSignals.Scrollable = true;
			_listViewOutputSignals.Columns.Add(_clmNameControl);
			_listViewOutputSignals.ItemHeigth = 34;
			_listViewOutputSignals.SmallImageList = this._imageListLarge;
			_listViewOutputSignals.Enabled = true;
			_listViewOutputSignals.ItemActivate += new System.EventHandler(this._onIOSignalItemClick);
			_groupBox.Controls.Add(_listViewOutputSignals);
			this.Controls.Add(_groupBox);
		}

		/// <summary>
		/// Icon 1 is used only for a Good value of exactly 1, icon 0 only for a Good value of
		/// exactly 0, and icon 2 for any other quality. Exceptions are swallowed, and the row is
		/// then not added. The signal is stored in Tag, where SetSelectedItem and the click handler
		/// read it.
		/// </summary>
		private void AddListViewItems(EquipmentSignal s,string realName,float newVal, SignalQuality sigQ)
		{
			try
			{
				this._listViewOutputSignals.SuspendLayout();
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
				lvi.Tag = s;
				this._listViewOutputSignals.Items.Add(lvi);
				this._listViewOutputSignals.ResumeLayout ();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Keeps only rows whose SignalType is "output", whose Caption equals selectedView and
		/// whose GunNumber equals gunNum. Rows are added in the order water-and-air, process
		/// cabinet, then gun. Values are read only for signals not yet marked Updated.
		/// </summary>
		private void UpdateOutputValues(string selectedView, int gunNum)
		{
			// Saved before Clear, which empties the list along with its selection.
			int oldSellerIndex = this._listViewOutputSignals.SelectedIndex;
			_listViewOutputSignals.Items.Clear();
			// First update Water and Air Signals
			foreach(WaterAndAirSignal waterAndAirSig in SpotViewProcess.CurrentEquipment.WaterAndAirSignals)
			{
				if(waterAndAirSig.SignalType == "output" && waterAndAirSig.Caption == selectedView && waterAndAirSig.GunNumber == gunNum)
				{
					if(!waterAndAirSig.Updated)
					{
						waterAndAirSig.UpdateValue();
					}
					UpdateOutputValue(waterAndAirSig, waterAndAirSig.RealName, waterAndAirSig.Value, waterAndAirSig.SignalQuality);
				}
			}
			// Now Update Process Cabinet Signals
			foreach(ProcessCabinetSignal s in SpotViewProcess.CurrentEquipment.ProcessCabinetSignals)
			{
				if(s.SignalType == "output" && s.Caption == selectedView && s.GunNumber==gunNum)
				{
					if(!s.Updated)
					{
						s.UpdateValue();
					}
					UpdateOutputValue(s, s.RealName, s.Value, s.SignalQuality);
				}
			}
			// Update Gun Signals
			foreach(GunSignal s in SpotViewProcess.CurrentEquipment.GunSignals)
			{
				if(s.SignalType == "output" && s.Caption == selectedView && s.GunNumber==gunNum)
				{
					if(!s.Updated)
					{
						s.UpdateValue();
					}
					UpdateOutputValue(s, s.RealName, s.Value, s.SignalQuality);
				}
			}

			// if the view and gunnumber are the same as before, restore the previous selection
			if(_selectedEq == gunNum && _selectedView == selectedView)
			{
					// The selection is restored only for the same view and gun. For example, a
					// refresh with ("A", 1) after ("A", 1) keeps the selected index, but ("B", 1)
					// after ("A", 1) does not restore it.
					_listViewOutputSignals.SelectedIndex = oldSellerIndex;
			}
			// Stored after the comparison, so the next call compares against this fill.
			_selectedEq = gunNum;
			_selectedView = selectedView;

		}

		// Attaches the item activation handler only if the Appearance mode is auto
		internal void ShiftModeAppearance()
		{
			try
			{
				bool autoMode = SpotViewProcess.AutoAppearance;
				// Removing the handler before adding it keeps at most one subscription. Removal
				// matches any delegate with the same target and method, even a newly created
				// instance.
				if(autoMode)
				{ this._listViewOutputSignals.ItemActivate -= new System.EventHandler(this._onIOSignalItemClick);
				  this._listViewOutputSignals.ItemActivate += new System.EventHandler(this._onIOSignalItemClick); }
				else
				{ _listViewOutputSignals.ItemActivate -= new System.EventHandler(this._onIOSignalItemClick);}
				// Selection is shown only in auto mode, in step with whether activation is
				// handled.
				this._listViewOutputSignals.ShowSelection = autoMode;
			}
			catch(Exception)
			{
			}
		}
		internal void UpdateOutputValue(EquipmentSignal s,string realName,float newVal, SignalQuality sigQ)
		{
			AddListViewItems(s, realName,newVal,sigQ);

		}

		/// <summary>
		/// Sets the selected item to the specified choice.
		/// </summary>
		/// <param name="choice"></param>
		public void SetSelectedItem(double choice)
		{
			// Reads the signal from the selected row's Tag. The value is written, cast to float,
			// only when choice differs from the signal's current value.
			EquipmentSignal eSignal = this._listViewOutputSignals.SelectedItem.Tag as EquipmentSignal;
			if(choice!=eSignal.Value)
				eSignal.WriteToController((float)choice);
		}

		/// <summary>
		/// Calls the UpdateOutputValues method to update the Output panel view
		/// </summary>
		/// <param name="selectedView"></param>
		/// <param name="gunNum"></param>
		public void UpdateView(string selectedView, int gunNum)
		{
			UpdateOutputValues(selectedView, gunNum);
		}

		/// <summary>
		/// Uses the same matching as the input panel: the first row whose text equals realName is
		/// updated, and the search stops. Any nonzero Good value shows icon 1, zero with Good
		/// quality shows icon 0, and any other quality shows icon 2.
		/// </summary>
		public void UpdateListViewItem(string realName, float newVal, SignalQuality sigQ)
		{
			try
			{			
				foreach(ListViewItem item in this._listViewOutputSignals.Items)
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

						this._listViewOutputSignals.Refresh();
						break;				
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion
		#region Event Management
		/// <summary>
		/// Raised from _onIOSignalItemClick only in auto mode, and only for a selected signal whose
		/// quality is Good.
		/// </summary>
		public event System.EventHandler OnListViewItemClick;

		private void _onIOSignalItemClick(object sender, System.EventArgs e)
		{	
			try
			{
				// Re-checked at activation time in case AutoAppearance has changed since
				// ShiftModeAppearance ran.
				if(!SpotViewProcess.AutoAppearance)
					return;

				EquipmentSignal eSignal = this._listViewOutputSignals.SelectedItem.Tag as EquipmentSignal;
				// The signal type is looked up by RealName in the signal's I/O system, and the
				// argument's value is always true. Any exception along the way is swallowed, and
				// no event is raised.
				SpotEventArgs spotEventArgs = new SpotEventArgs(true, eSignal.IOSys.GetSignal(eSignal.RealName).Type);
				if(eSignal.SignalQuality == SignalQuality.Good)
				{if(this.OnListViewItemClick != null)
				 this.OnListViewItemClick(this, spotEventArgs);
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
					// Detaches the activation handler before the list view and its siblings are
					// disposed below.
					this._listViewOutputSignals.ItemActivate -= new System.EventHandler(this._onIOSignalItemClick);
					if(_imageListLarge != null)
					{
						this._imageListLarge=null;
					}

					// Dispose Managed Objects
					if(_listViewOutputSignals!=null && _listViewOutputSignals.Columns!=null)
					{
						for (int i = 0 ; i < this._listViewOutputSignals.Columns.Count ; i++) 
						{
							if(_listViewOutputSignals.Columns[i]!=null && _listViewOutputSignals.Columns[i]!=null)						
								_listViewOutputSignals.Columns[i].Dispose();
						}
					}
					this._clmNameControl=null;
					if(this._groupBox!=null)
					{
						for (int i = 0 ; i < this._groupBox.Controls.Count ; i++) 
						{
							if (_groupBox.Controls[i] != null && _groupBox.Controls[i] != null)
								_groupBox.Controls[i].Dispose();
						}
						// Each child of the group box, including the list view, is disposed before
						// the box itself.
						_groupBox.Dispose();
						_groupBox = null;
					}
					_listViewOutputSignals = null;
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
