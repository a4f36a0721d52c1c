using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.SettingsXmlDomain;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Summary description for SpotData.
    /// </summary>
    internal class SpotData : TpsControl
    {
		#region Variables

		#region Private

		//local variable
		SpotSystem _spotSystem;
		TpsResourceManager _tpsRm;

		private TpsCtrlGroupBox _groupBox;
		private ListView _lvData; 
		private ColumnHeader _clmData;
		private ColumnHeader _clmCurrent;
		private ColumnHeader _clmModule;

		private ListViewItem _selectedLVItem;
		private string _lastClickedItem = string.Empty;
		private int _rapidDataIndex;

		private static string _tagInfo;
		private string _instanceName;
		private string _rapidDataTypeName;
		private string _moduleName;
		private ArrayList _recordDataName;
		private ArrayList _recordDataType;
		private int _lastClickedindex;

		/// <summary>
		/// Event handler to catch DoubleClick on ItemView
		/// </summary>
		public EventHandler ListViewItemDoubleClick;
		/// <summary>
		/// Event handler to catch Single Click on ItemView
		/// </summary>
		public EventHandler ItemActivate;
		#endregion

		#endregion

		#region Construction

		/// <summary>
		/// Constructor that creates this view.
		/// </summary>
		/// <param name="spotSys">The spot system object that encapsulates controllers and tasks.</param>
		/// <param name="manager">The TPS resource manager, populated with all TPU message resources.</param>
		/// <param name="selectedTask">Current selected task</param>
		/// <param name="rapidDataType">User Data type selected</param>
		public SpotData(SpotSystem spotSys, TpsResourceManager manager, string selectedTask, string rapidDataType)
		{
			// Local variables
			this._spotSystem = spotSys;
			this._tpsRm = manager;

			// Must come after _tpsRm is set, because the column titles are read from it. It must
			// also come before the list is filled, because _lvData is created here.
			InitializeComponent();
			UpdateListViewItems(selectedTask, rapidDataType);
		}
		#endregion

		#region Properties

		/// <summary>
		/// The Currently selected RAPID data item in the list.
		/// </summary>
		public ListViewItem SelectedItem
		{
			get { return this._selectedLVItem; }
		}
		/// <summary>
		/// Gets the name of the Rapid Data
		/// </summary>
		public string InstanceName
		{
			get { return _instanceName; }
		}

		/// <summary>
		/// Gets the Record data component name
		/// </summary>
		public ArrayList RecordDataName
		{
			get { return _recordDataName; }
		}

		/// <summary>
		/// Gets the name of Rapid Data type name
		/// </summary>
		public string DataTypeName
		{
			get { return _rapidDataTypeName; }
		}

		/// <summary>
		/// Gets the DataType of the Record data component
		/// </summary>
		public ArrayList RecordDataType
		{
			get { return _recordDataType; }
		}

		/// <summary>
		/// Gets the Module Name of the selected Rapid Data
		/// </summary>
		public string ModuleName
		{
			get { return _moduleName; }
		}

		/// <summary>
		/// Provides Index Value, if the Rapid Data selected is an array
		/// </summary>
		public int DataIndex
		{
			get { return _rapidDataIndex; }
		}

		/// <summary>
		/// Provides Tag info selected Rapid Data
		/// </summary>
		public static string TagInfo
		{
			get { return _tagInfo; }
			set { _tagInfo = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates the user interface.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// groupBoxMain
			// 
			this._groupBox = new TpsCtrlGroupBox();
			this._groupBox.Size = new System.Drawing.Size(640, 222);
			// 
			// columnHeaderName
			// 
			this._clmData = new ColumnHeader();
			this._clmData.Text = this._tpsRm.GetString("SPOT_COMMON_TXT_NAME");
			this._clmData.Width = 213;
			this._clmData.TextAlign = HorizontalAlignment.Left;
			// 
			// columnHeaderValue
			// 
			this._clmCurrent = new ColumnHeader();
			this._clmCurrent.Text = this._tpsRm.GetString("SPOT_COMMON_TXT_VALUE");
			this._clmCurrent.Width = 213;
			this._clmCurrent.TextAlign = HorizontalAlignment.Left;
			// 
			// columnHeaderModule
			// 
			this._clmModule = new ColumnHeader();
			this._clmModule.Text = this._tpsRm.GetString("SPOT_COMMON_TXT_MODULE");
			this._clmModule.Width = 214;
			this._clmModule.TextAlign = HorizontalAlignment.Left;

			// 
			// lvData
			// 
			this._lvData = new ListView();
			this._lvData.Location = new System.Drawing.Point(0, 0);
			this._lvData.Size = new System.Drawing.Size(640, 222);
			this._lvData.View = View.Details;
			this._lvData.SelectionEnabledOverScrollbuttons = true;
			this._lvData.ShowSelection = true;
			this._lvData.ShowNumberOfItems = true;
			this._lvData.ForeColor = Color.Green;

			// 
			// Columns
			// 
			this._lvData.Columns.Add(this._clmData);
			this._lvData.Columns.Add(this._clmCurrent);
			this._lvData.Columns.Add(this._clmModule);

			// 
			// Event Handlers
			// 
			this._lvData.ItemActivate += new EventHandler(this._lvData_ItemActivate);
			this._lvData.ItemActivate += new EventHandler(this._lvData_DoubleClick);

			// 
			// groupBoxMain controls
			// 
			this._groupBox.Controls.Add(this._lvData);

			// 
			// SpotData
			// 
			this.Size = new System.Drawing.Size(640, 222);
			this.Controls.Add(this._groupBox);
		}

		/// <summary>
		/// Update the View to reflect changes in the window
		/// </summary>
		/// <param name="selectedTask">Current task</param>
		/// <param name="rapidDataType">Selected User Data type</param>
		internal void UpdateView(string selectedTask, string rapidDataType)
		{
			AddListViewItems(selectedTask, rapidDataType);
			if (_lastClickedItem != string.Empty)
			{
				// Selects the last clicked row again by its position, not by its name.
				_lvData.SelectedIndex = _lastClickedindex;
			}
			_groupBox.Refresh();
		}

		/// <summary>
		/// Used to Enable/Disable the controls in this view depending upon system state 
		/// (e.g., MotorOn/MotorOff).
		/// </summary>
		internal void ShiftModeAppearance()
		{
		}

		/// <summary>
		/// Stores the name, index, value and module of the selected list view item.
		/// </summary>
		private void SetActiveListViewItemProperties()
		{
			try
			{
				// Kept so the ItemActivate and ListViewItemDoubleClick subscribers can read
				// SelectedItem after this handler returns.
				_selectedLVItem = this._lvData.SelectedItem;		// remember this, it is necessary for event callback
				/// If the RAPID Data is an array Data then to remove '{amd} from the RapidData instance Name 
				if(_lvData.SelectedItem.Text.EndsWith("}"))
				{
					string name = _lvData.SelectedItem.Text; 
					int textLength = name.Length;
					int openBrace = name.LastIndexOf('{');
					// The index is the text between the last '{' and the closing '}': for
					// "spot{3}", length 7 and openBrace 4 give Substring(5, 1) = "3", and the
					// instance name becomes "spot".
					string index = name.Substring(openBrace + 1, textLength - openBrace - 2);
					_instanceName = name.Substring(0, openBrace);
					name = null;
					// A non-numeric index throws here; the empty catch below swallows it, so the
					// fields set after this point keep their previous values.
					_rapidDataIndex = Convert.ToInt32(index);
					index = null;
				}
				else
				{
					_instanceName = _lvData.SelectedItem.Text;
				}
				// TagInfo is static, so every SpotData instance shares the value of the last
				// selection made in any of them.
				TagInfo = this._lvData.SelectedItem.SubItems[1].Text;/// Gets the instance Value.
				_moduleName = this._lvData.SelectedItem.SubItems[2].Text;/// Gets the Module name
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Filling data in the list view
		/// </summary>
		/// <param name="selectedTask">Current Task</param>
		/// <param name="rapidDataType">Selected User Data type</param>
		private void AddListViewItems(string selectedTask, string rapidDataType)
		{
			try
			{
				// #1 first remove the existing items from the list view.
				for (int i = 0; i < this._lvData.Items.Count; i++)
				{
					if (this._lvData.Items[i] != null && this._lvData.Items[i].Tag is IDisposable)
						((IDisposable)this._lvData.Items[i].Tag).Dispose();
				}
				this._lvData.Items.Clear();
				this._lvData.SuspendLayout();
				SearchForAllData(selectedTask, rapidDataType);
				//Sorting the Items
				this._lvData.Sort();
				this._lvData.ResumeLayout();
				this._lvData.Invalidate();
			}
			catch (Exception) 
			{
				GTPUMessageBox.Show(this, null, this._tpsRm.GetString("SPOT_MSGBOX_TXT_LISTVIEWITEMERROR"), this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Stop, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Method to update List View items.
		/// </summary>
		/// <param name="selectedTask">Current Task</param>
		/// <param name="rapidDataType">Current User Data type</param>
		private void UpdateListViewItems(string selectedTask, string rapidDataType)
		{
			AddListViewItems(selectedTask, rapidDataType); // updates the items in the list view.
		}

		/// <summary>
		/// To search all the Data
		/// </summary>
		/// <param name="selectedTask">The name of the Task searched</param>
		/// <param name="rapidDataType">The DataType of the Data selected</param>
		private void SearchForAllData(string selectedTask, string rapidDataType)
		{
			DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData rapidType = null;
			DRAVEVIO.Robotics.Controllers.RapidDomain.RapidDataType pDataType = null ;
			DRAVEVIO.Robotics.Controllers.RapidDomain.UserDefined myRapidType = new DRAVEVIO.Robotics.Controllers.RapidDomain.UserDefined();
			DRAVEVIO.Robotics.Dcl.Rapid.RapidData myData = null;

			try
			{
				//Get all the Data under the DataType (output, input, persistent and Constants)
				RapidSymbol[] symbols = SymbolSearch.FindDataTypes(selectedTask, rapidDataType, SymbolSearchMethod.StartsWith);
				for (int count = 0; count < symbols.Length; count++)
				{
				
					// The scope is copied before the symbol is disposed. scope[1] is shown as the
					// module and scope[2] as the name.
					string[] scope = symbols[count].Scope;
					if (symbols[count] != null) symbols[count].Dispose();
					symbols[count] = null;
					rapidType = SpotSystem.Controller.Rapid.GetRapidData(scope);
					if (rapidType == null)
					{
						// Throwing here abandons the remaining symbols. Items already added stay
						// in the list, and the catch below reports the message.
						throw new Exception (string.Format("Unable to read RAPID-value at {0}{1}{2}", scope[0], scope[1], scope[2]));
					}
					//Check to remove the Local data if any.
					if (rapidType.RoutineName.Equals(string.Empty))
					{
						if (rapidType.IsArray)
						{
							IRapidData rapidData = rapidType.Value;
							// The parsed strings are used only to count the elements. Each
							// element's value is then read from the controller.
							string[] items = MakeItems(rapidData.ToString());
							for (int i = 0; i< items.GetLength(0); i++)
							{
								ListViewItem myListViewItem = new ListViewItem();
								// RAPID arrays are 1-based. The "name{n}" form is what
								// SetActiveListViewItemProperties parses back into a name and an
								// index.
								myListViewItem.Text = scope[2] + '{' + (i+1) + '}';
								rapidData = rapidType.ReadItem((i+1));
								myListViewItem.SubItems.Add(rapidData.ToString());
								myListViewItem.SubItems.Add(scope[1]);
								// The Tag owns the IRapidData. It is disposed when the list is
								// refilled and when the control is disposed.
								myListViewItem.Tag = rapidData;
								_lvData.Items.Add(myListViewItem);
							}
						}
						else
						{
							IRapidData rapidData = rapidType.Value;
							ListViewItem myListViewItem = new ListViewItem();
							myListViewItem.Text = scope[2];
							myListViewItem.SubItems.Add(rapidData.ToString());
							myListViewItem.SubItems.Add(scope[1]);
							myListViewItem.Tag = rapidData;
							_lvData.Items.Add(myListViewItem);
						}
						// The record name and type lists are rebuilt for every module-level
						// symbol, so the last symbol found decides them.
						pDataType = rapidType.DataType;
						myRapidType = new DRAVEVIO.Robotics.Controllers.RapidDomain.UserDefined(pDataType);
						_rapidDataTypeName = pDataType.Name;		//  Gets the DataType Name 
						myData = new DRAVEVIO.Robotics.Dcl.Rapid.RapidData(_rapidDataTypeName);	/// Declares object to instantiate the Record Data
						SymbolDefinition[] recordDataComponent = myData.GetDataTypeDefinition().Components;	/// Gets the Components under the Record Data
						_recordDataName = new ArrayList();
						_recordDataType = new ArrayList();
						/// Get the data component under the record data
						for (int myCount = 0; myCount < recordDataComponent.GetLength(0); myCount++)
						{
							_recordDataName.Add(recordDataComponent[myCount].Name);
							// Index myCount is used in both component arrays, so their lengths and
							// order must match.
							_recordDataType.Add(myRapidType.Components[myCount].GetType().Name);
						}
						pDataType.Dispose();
						pDataType = null;
						myData.Dispose();
						myData = null;
						myRapidType.Dispose();
					}
					rapidType.Dispose();
					rapidType = null;
				}
			}
			catch (Exception ErrorInfo)
			{
				string strErrorMesg = ErrorInfo.Message;
				// The message is shown over the parent, and the controller's error text is
				// appended to the localized message.
				GTPUMessageBox.Show(this.Parent, null, this._tpsRm.GetString("SPOT_MSGBOX_TXT_RAPIDDATAEERROR")+strErrorMesg, this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Stop,MessageBoxButtons.OK);	
				strErrorMesg = null;
			}
			finally
			{
				// Disposes whatever the loop still held when an exception ended it early.
				if (rapidType != null) rapidType.Dispose();
				rapidType = null;
				if (myData != null) myData.Dispose();
				myData = null;
				if (pDataType != null) pDataType.Dispose();
				pDataType = null;
				myRapidType.Dispose();
			}
		}

		/// <summary>
		/// If the items are Arrays - make a string array of all the values.
		/// </summary>
		/// <param name="rapidArray">string</param>
		/// <returns>string</returns>
		private string[] MakeItems(string rapidArray)
		{
			ArrayList list = new ArrayList();
			// Drops the outer brackets. For "[1,[2,3],4]" the loop splits only at top-level commas
			// and yields "1", "[2,3]" and "4".
			rapidArray = rapidArray.Substring(1, rapidArray.Length-2);
			int index = 0;
			int count = 0;
			/// Looks for any predifined Value for the Item in the Array.
			for(int i = 0; i < rapidArray.Length; i++)
			{
				switch(rapidArray[i])
				{
					// count tracks bracket depth, and commas inside a nested bracket are not split
					// points. index marks where a nested element begins.
					case '[':/// If its  a two dimensional array - skip the values of it.
						if(count == 0) 
						{
							index = i;
						}
						count++;
						continue;
					case ']':
						count--;
						continue;
					case ',':
						break;
					default:
						continue;
				}

				if(count == 0)
				{
					string temp = rapidArray.Substring(index, i - index);
					index = i+1;
					list.Add(temp.Trim());
					temp = null;
				}
			}
			// The text after the last top-level comma is the final element. An empty inner string
			// still gives one empty entry.
			list.Add(rapidArray.Substring(index).Trim());

			return (string[])list.ToArray(typeof(string));
		}
		/// <summary>
		/// Handles a single Click on an LVItem
		/// </summary>
		/// <param name="sender">Specify the sending object</param>
		/// <param name="e">Specify the event fired</param>
		private void _lvData_ItemActivate(object sender, System.EventArgs e)
		{
			// Set data in variables
			this.SetActiveListViewItemProperties();

			// Call external event handler delegate, if attached
			if (this.ItemActivate != null)
				this.ItemActivate(this, EventArgs.Empty);
		}

		/// <summary>
		/// Handles a doubleclick in this view
		/// </summary>
		/// <param name="sender">Specify the sending object</param>
		/// <param name="e">Specify the event fired</param>
		private void _lvData_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				ListView sendingObject = (ListView)sender;
				ListViewItem selectedObject = sendingObject.SelectedItem;
				// The first activation only records the item. The action fires when the same item
				// text is activated again. _lastClickedItem is not reset afterwards, so each
				// further activation of that item fires again.
				if (_lastClickedItem != string.Empty)
				{
					if (selectedObject.Text == _lastClickedItem)
					{
						this.SetActiveListViewItemProperties();
						// Call external event handler delegate, if attached
						if (this.ListViewItemDoubleClick != null)
							this.ListViewItemDoubleClick(this, EventArgs.Empty);
					}
				}
				_lastClickedItem = selectedObject.Text;
				_lastClickedindex = selectedObject.Index;
			}
			catch (Exception) { }
		}

		/// <summary>
		/// To Dispose Rapid data.
		/// </summary>
		/// <param name="disposing">Indicates Dispose call</param>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed check makes a second Dispose call do nothing.
			if (this.IsDisposed == false)
			{
				if( disposing )
				{
					if (null != this._lvData)
					{
						this._lvData.ItemActivate -= new EventHandler (this._lvData_ItemActivate);
						this._lvData.DoubleClick -= new EventHandler (this._lvData_DoubleClick);
						for (int i = 0; i < this._lvData.Items.Count; i++)
						{
							if (this._lvData.Items[i] != null && this._lvData.Items[i].Tag is IDisposable)
								((IDisposable)this._lvData.Items[i].Tag).Dispose();
						}
						for (int i = 0; i < this._lvData.Columns.Count; i++)
						{
							if (null != this._lvData.Columns[i])
							{
								((IDisposable) this._lvData.Columns[i]).Dispose();
							}
						}
						this._lvData.Dispose();
						this._lvData = null;
					}
					this._clmData = null;
					this._clmCurrent = null;
					this._clmModule = null;
					if (null != this._selectedLVItem)
					{
						this._selectedLVItem.Dispose();
						this._selectedLVItem = null;
					}
					
					if (null != this._groupBox)
					{
						this._groupBox.Dispose();
						this._groupBox = null;
					}
					this._instanceName = null;
					this._rapidDataTypeName = null;
					this._moduleName = null;
					this._lastClickedItem = null;
					if(this._recordDataName != null)
					{
						this._recordDataName.Clear();
						this._recordDataName = null;
					}
					if(this._recordDataType != null)
					{
						this._recordDataType.Clear();
						this._recordDataType = null;
					}
					this._spotSystem = null;
					this._tpsRm = null;
				}
				base.Dispose( disposing );
			}
		}
		#endregion
    }
}
