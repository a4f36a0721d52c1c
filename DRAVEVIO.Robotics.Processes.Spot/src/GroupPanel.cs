/*
 * A panel control that lists the current equipment's group signals for one view caption and gun
 * number. Each row shows the signal's value, or an invalid marker when its quality is not Good. A
 * value can be edited through an external numpad. A host calls SetSelectedItem, which lays a text
 * box over the selected row and raises OnShowNumpad, then calls UpdateGroupValue with the entered
 * text, which writes a changed value to the controller. UpdateView rebuilds the list and keeps the
 * previous selection only when the same gun and view are shown again.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
	using DRAVEVIO.Robotics.Tps.Controls;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
	using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
	using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
	using TextBox = System.Windows.Forms.TextBox;

	internal class GroupPanel : TpsControl
	{
		/// <summary>
		/// Shown in the value column for signals whose quality is not Good; ShowNumpad compares
		/// against it to refuse editing those rows.
		/// </summary>
		private const string _notValidSignal = "X";

		private SpotSystem          _spotSystem;
		private TpsResourceManager  _tpsRm      = null;
		private TpsCtrlGroupBox     _groupBox   = null;

		private ListView    _listViewGroupSignals = null;
		private ColumnHeader _clmNameGroup        = null;
		private ColumnHeader _clmValue            = null;

		private ListViewItem _active_listitem     = null;

		private TextBox _numpadTextbox = null;
		/// <summary>
		/// True from SetSelectedItem until UpdateGroupValue, and selects which branch ShowNumpad
		/// takes.
		/// </summary>
		private bool _numPadmode;
		/// <summary>
		/// Accept flag from the numpad; a value is written to the controller only when it is true.
		/// </summary>
		private bool _numPadOk;
		private uint _maxValue;

		// Group item changed event dispatcher
		public event EventHandler OnListViewItemClick;
		public event EventHandler OnShowNumpad;

		private string _selectedView = string.Empty;
		private int _height = 100;
		private int _width = 260;
		/// <summary>
		/// Starts at zero with _selectedView empty, so the first rebuild restores an earlier
		/// selection only for gun 0 and an empty view.
		/// </summary>
		private int _selectedEq;

		public GroupPanel(SpotSystem spotSys, TpsResourceManager manager, string selView, int gunNum, int width, int height)
		{
			_spotSystem = spotSys;
			_tpsRm = manager;
			_width = width;
			_height = height;
			this.InitializeComponent();
			// UpdateGroupValues reads the list view, so it must run after InitializeComponent has
			// created it.
			this.UpdateGroupValues(selView, gunNum);

			this.ShiftModeAppearance();
		}

		public TextBox TextBox 
		{
			get { return _numpadTextbox; }
		}

		public bool EnableListView
		{
			set { _listViewGroupSignals.Enabled = value; }
		}

		public uint MaxValue
		{
			get { return _maxValue; }
		}

		/// <summary>
		/// Setter only; assigning the index already selected is skipped.
		/// </summary>
		public int SelectedIndex
		{
			set 
			{ 
				if(_listViewGroupSignals.SelectedIndex != value)
				{
					_listViewGroupSignals.SelectedIndex = value;
				}
			}
		}

		/// <summary>
		/// The value column takes the width left after the 150-pixel name column, so a width of 260
		/// gives 110.
		/// </summary>
		private void InitializeComponent()
		{
			this.Size = new System.Drawing.Size(_width, _height);

			_groupBox = new TpsCtrlGroupBox();
			_groupBox.Size = this.Size;

			// Init column header.
			_clmNameGroup = new ColumnHeader();
			_clmNameGroup.Width = 150;
			_clmNameGroup.Text = _tpsRm.GetString("SPOT_TXT_GROUPSIG");
			_clmNameGroup.TextAlign = HorizontalAlignment.Left;

			// Init column header.
			_clmValue = new ColumnHeader();
			_clmValue.Width = this.Width - _clmNameGroup.Width;
			_clmValue.Text = _tpsRm.GetString("SPOT_TXT_VALUE");
			_clmValue.TextAlign = HorizontalAlignment.Center;

			// Init listview
			_listViewGroupSignals = new ListView();
			_listViewGroupSignals.Location = new Point(0, 0);
			_listViewGroupSignals.Size     = this.Size;
			_listViewGroupSignals.View     = View.Details;
			_listViewGroupSignals.Font     = TpsFont.Font13;
			_listViewGroupSignals.ShowSelection = true;
			_listViewGroupSignals.Scrollable    = true;
			_listViewGroupSignals.Columns.Add(_clmNameGroup);
			_listViewGroupSignals.Columns.Add(_clmValue);
			_listViewGroupSignals.ItemHeigth = 34;
			_listViewGroupSignals.Enabled    = true;
			_listViewGroupSignals.ItemActivate  += new EventHandler(_onGroupSignalItemClick);

			_groupBox.Controls.Add(_listViewGroupSignals);
			this.Controls.Add(_groupBox);

		}

		/// <summary>
		/// Adds one row holding the name and either the value or the invalid marker, and tags it
		/// with the signal for later edits; any exception is discarded and the row is not added.
		/// </summary>
		private void AddListViewItems(EquipmentSignal s, string realName, uint newVal, SignalQuality sigQ)
		{
			try
			{
				_listViewGroupSignals.SuspendLayout();
				ListViewItem item = new ListViewItem(realName);

				if( sigQ == SignalQuality.Good )
				{
					item.SubItems.Add( Convert.ToString(newVal.ToString()) );
				}
				else
				{
					item.SubItems.Add(_notValidSignal);
				}

				item.Tag = s;

				_listViewGroupSignals.Items.Add(item);

				_listViewGroupSignals.ResumeLayout();
			} 
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Clears and rebuilds the list from signals of type "group" whose caption and gun number
		/// match; signals not yet updated are read first.
		/// </summary>
		private void UpdateGroupValues(string selectedView, int gunNum)
		{
			int prevIdx = _listViewGroupSignals.SelectedIndex;
			_listViewGroupSignals.Items.Clear();

			foreach (SpotGroupSignal gsig in SpotViewProcess.CurrentEquipment.GroupSignals)
			{
                if (gsig.SignalType == "group" && gsig.Caption == selectedView && gsig.GunNumber == gunNum)
				{
					if(!gsig.Updated)
					{
						gsig.UpdateValue();
					}
					UpdateOutputValue(gsig, gsig.RealName, gsig.GValue, gsig.SignalQuality);
				}
			}

			// The old index is reapplied only when the same gun and view are redisplayed.
			if(_selectedEq == gunNum && _selectedView == selectedView)
			{
				_listViewGroupSignals.SelectedIndex = prevIdx;
			}

			_selectedEq = gunNum;
			_selectedView = selectedView;
		}

		private void InitNumPad()
		{
			try
			{
				_numpadTextbox = new TextBox();
				_numpadTextbox.TextAlign = HorizontalAlignment.Left;

				this.Controls.Add(_numpadTextbox);
				_numpadTextbox.SendToBack();

			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Runs in two phases chosen by _numPadmode: opening places the text box over the active
		/// row's value cell, and closing hides it and applies the entered text.
		/// </summary>
		private void ShowNumpad(string numpadText)
		{
			// Rows showing the invalid marker cannot be edited.
			if (_listViewGroupSignals.SelectedItem.SubItems[1].Text.Equals(_notValidSignal))
			{
				return;
			}

			if(_numPadmode)
			{
				if(_numpadTextbox == null)
				{
					InitNumPad();
				}
				_numpadTextbox.Font   = _listViewGroupSignals.Font;
				// Sized to the value column minus 2 pixels and placed 1 pixel right of the name
				// column at the active row's top, so it covers only the value cell.
				_numpadTextbox.Size   = new Size(_listViewGroupSignals.Columns[1].Width - 2,
					_active_listitem.Bounds.Height);
				_numpadTextbox.Location = new Point(_listViewGroupSignals.Columns[0].Width + 1,
					(_active_listitem.Bounds.Top));
				_numpadTextbox.Text = _listViewGroupSignals.SelectedItem.SubItems[1].Text;

				EquipmentSignal eqSig = _listViewGroupSignals.SelectedItem.Tag as EquipmentSignal;
				_maxValue = eqSig.MaxValue;
				// Notify event
				OnShowNumpad?.Invoke(this, EventArgs.Empty);
			} 
			else if(numpadText != string.Empty)
			{
				// Send numpadText and return
				_numpadTextbox.SendToBack();
				_numpadTextbox.Visible = false;
				// The cell is changed and written only when the numpad was accepted and the text
				// differs from the shown value.
				if (_numPadOk && _listViewGroupSignals.SelectedItem.SubItems[1].Text != numpadText)
				{	// if the value is changed
					_listViewGroupSignals.SelectedItem.SubItems[1].Text = numpadText;
					EquipmentSignal es = (EquipmentSignal)_listViewGroupSignals.SelectedItem.Tag;
					// The text must parse as an unsigned 32-bit number.
					es.WriteGroupToController( Convert.ToUInt32(numpadText));
				}

				_listViewGroupSignals.Refresh();
				_listViewGroupSignals.Enabled = true;
			}
		}

		/// <summary>
		/// The selection highlight and the text box visibility both follow AutoAppearance.
		/// </summary>
		internal void ShiftModeAppearance()
		{
			try
			{
				bool readOnlyMode = SpotViewProcess.AutoAppearance;
				_listViewGroupSignals.ShowSelection = readOnlyMode;

				if (_numpadTextbox != null)
					_numpadTextbox.Visible = readOnlyMode;
			}
			catch (Exception)
			{
			}
		}
		
		internal void UpdateOutputValue(EquipmentSignal s, string realName, uint newVal, SignalQuality sigQ)
		{
			AddListViewItems(s, realName, newVal, sigQ);
		}

		/// <summary>
		/// Clearing _numPadmode first routes ShowNumpad to its closing branch; empty text leaves
		/// the text box as it is.
		/// </summary>
		public void UpdateGroupValue(string numpadText, bool resultOK)
		{
			_numPadmode = false;
			_numPadOk   = resultOK;
			ShowNumpad(numpadText);
		}

		public void SetSelectedItem()
		{	//called to modify a group signal value
			try
			{
				// This row's bounds size and place the text box in ShowNumpad.
				_active_listitem = _listViewGroupSignals.SelectedItem;
				_numPadmode = true;
				ShowNumpad(string.Empty);
			}
			catch(Exception)
			{
			}
		}

		public void UpdateView(String selectedView, int gunNum)
		{
			this.UpdateGroupValues(selectedView, gunNum);
		}

		/// <summary>
		/// Updates the first row whose text equals realName by case-sensitive comparison; sigQ is
		/// not checked, so a row showing the invalid marker also gets a number.
		/// </summary>
		public void UpdateListViewItem(
			string realName, 
			uint newVal, 
			SignalQuality sigQ)
		{
			try
			{
				foreach(ListViewItem lw in _listViewGroupSignals.Items)
				{
					if (string.Compare(lw.Text, realName)==0)
					{
						lw.SubItems[1].Text = newVal.ToString();
						_listViewGroupSignals.Refresh();
						break;
					}			
				}
			} 
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Ignored unless AutoAppearance is true; the event carries the controller signal's type
		/// and is raised only for Good quality.
		/// </summary>
		private void _onGroupSignalItemClick(object sender, EventArgs e)
		{
			try
			{
				// Send numpad event
				if(!SpotViewProcess.AutoAppearance)
				{
					return;
				}
				EquipmentSignal eqs = _listViewGroupSignals.SelectedItem.Tag as EquipmentSignal;
				SpotEventArgs spoteAgr = new SpotEventArgs(false, eqs.IOSys.GetSignal(eqs.RealName).Type);

				if(eqs.SignalQuality == SignalQuality.Good && OnListViewItemClick != null ) 
				{
					OnListViewItemClick(this, spoteAgr);
				}
			}
			catch(Exception)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check makes repeated calls do nothing; child columns and group box
			// controls are disposed before the group box itself.
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					// Remove the event handlers to prevent possible null exceptions
					_listViewGroupSignals.ItemActivate  -= new EventHandler(_onGroupSignalItemClick);

					if (_numpadTextbox != null)
					{
						_numpadTextbox.Dispose();
						_numpadTextbox = null;
					}

					if (_active_listitem != null)
					{
						_active_listitem.Dispose();
						_active_listitem = null;
					}

					if (_listViewGroupSignals != null && _listViewGroupSignals.Columns != null)
					{
						for (int i = 0; i < _listViewGroupSignals.Columns.Count; i++)
						{
							if (_listViewGroupSignals.Columns[i] != null)
							{
								((IDisposable)_listViewGroupSignals.Columns[i]).Dispose();
							}
						}
					}
					_clmNameGroup = null;
					_clmValue = null;

					if (_groupBox != null)
					{
						for (int i = 0; i < _groupBox.Controls.Count; i++)
						{
							if (_groupBox.Controls[i] != null)
							{
								_groupBox.Controls[i].Dispose();
							}
						}
						_groupBox.Dispose();
						_groupBox = null;
					}

					_listViewGroupSignals = null;
					_spotSystem = null;
					_tpsRm = null;
				}

				base.Dispose(disposing);
			}
		}
	}
}
