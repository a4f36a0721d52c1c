using System;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using TextBox = System.Windows.Forms.TextBox;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Opens the editor of the datum that a task uses now: for "beaddata" the bead named by its
	/// cur_bead, for "equipdata" the record whose first component is its current equipment number.
	/// Throws when the task uses none.
	/// </summary>
	public class DataShortcut : IDisposable
	{
		private DataEditView _dataView;

		public DataShortcut(DispenseSystem dpSys, TpsResourceManager tpsRm, string dataType, string task)
		{
			DispensingTask dpTask = null;
			foreach(DispensingTask t in dpSys.DispensingTasks)
				if(t.TaskName == task)
					dpTask = t;
			if(dpTask == null || dpTask.CurrentEq == "0")
				throw new InvalidOperationException(string.Format("Task {0} uses no {1}.", task, dataType));
			RapidData data = null;
			if(dataType == "beaddata")
				data = SymbolSearch.FindRapidData(task, dataType, dpTask.CurrentBead);
			else
			{
				foreach(RapidSymbol symbol in SymbolSearch.FindDataTypes(task, dataType, SymbolSearchMethod.Exact))
				{
					RapidData rd = DispenseSystem.Controller.Rapid.GetRapidData(symbol.Scope);
					if(data == null && GuiConfig_Equipment.SplitRecord(rd.Value.ToString())[0] == dpTask.CurrentEq)
						data = rd;
					else
						rd.Dispose();
				}
				if(data == null)
					throw new InvalidOperationException(string.Format("No {0} for equipment {1} in task {2}.", dataType, dpTask.CurrentEq, task));
			}
			_dataView = new DataEditView(tpsRm, data);
		}

		/// <summary>
		/// The editor; OK writes the edited value.
		/// </summary>
		public GTPUMasterDialog DataView
		{
			get { return _dataView; }
		}

		public void Dispose()
		{
			if(_dataView != null && !_dataView.IsDisposed)
				_dataView.Dispose();
			_dataView = null;
		}
	}

	/// <summary>
	/// Edits the components of one RAPID record, one text box each; OK writes the record.
	/// </summary>
	public class DataEditView : DispensMasterDialog
	{
		private TpsResourceManager _tpsRm;
		private RapidData _data;
		private TextBox[] _boxes;
		// Which components are strings, quoted again in the edited record.
		private bool[] _quoted;

		public DataEditView(TpsResourceManager tpsRm, RapidData data)
		{
			_tpsRm = tpsRm;
			_data = data;
			Text = string.Format(_tpsRm.GetString("OPTGLD_DATA_TXT_EDITCAPTION"), data.Name);
			string[] values = GuiConfig_Equipment.SplitRecord(data.Value.ToString(), true);
			string[] names = ComponentNames(data.DataType.Name, values.Length);
			_boxes = new TextBox[values.Length];
			_quoted = new bool[values.Length];
			for(int i = 0; i < values.Length; i++)
			{
				TpsLabel label = new TpsLabel();
				label.Font = TpsFont.Font11b;
				label.Text = names[i];
				label.Bounds = new Rectangle(20, 10 + i * 34, 200, 26);
				_boxes[i] = new TextBox();
				_boxes[i].Font = TpsFont.Font11b;
				_boxes[i].Bounds = new Rectangle(230, 8 + i * 34, 300, 26);
				_quoted[i] = values[i].StartsWith("\"");
				_boxes[i].Text = values[i].Replace("\"", "");
				MainPanel.Controls.Add(label);
				MainPanel.Controls.Add(_boxes[i]);
			}
			ActionItemEnabled = true;
			CancelItemEnabled = true;
		}

		private static string[] ComponentNames(string typeName, int count)
		{
			string[] names = new string[count];
			SymbolDefinition[] comps = new DRAVEVIO.Robotics.Dcl.Rapid.RapidData(typeName).GetDataTypeDefinition().Components;
			for(int i = 0; i < count; i++)
				names[i] = i < comps.Length ? comps[i].Name : (i + 1).ToString();
			return names;
		}

		/// <summary>
		/// The record as RAPID text; a component that was a string is quoted again.
		/// </summary>
		public string EditedValue
		{
			get
			{
				string[] parts = new string[_boxes.Length];
				for(int i = 0; i < _boxes.Length; i++)
					parts[i] = _quoted[i] ? "\"" + _boxes[i].Text + "\"" : _boxes[i].Text;
				return "[" + string.Join(",", parts) + "]";
			}
		}

		public TextBox[] Boxes
		{
			get { return _boxes; }
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				IRapidData value = _data.Value;
				value.FillFromString(EditedValue);
				_data.Value = value;
				base.ActionItem_Click(sender, e);
			}
			catch(Exception ex)
			{
				GTPUMessageBox.Show(this, null, string.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_WRITEDATA"), ex.Message),
					_tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"), System.Windows.Forms.MessageBoxIcon.Stop, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && _data != null)
			{
				_data.Dispose();
				_data = null;
			}
			base.Dispose(disposing);
		}
	}
}
