using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A RAPID data panel: the datum's name and type in the header, a text field for what is typed and OK
	/// and Cancel. OK runs Apply; when it fails the error is shown and the panel stays open.
	/// </summary>
	public abstract class TpsCtrlRapidDataPanel : GTPUMasterDialog_Input1
	{
		protected TpsResourceManager _tpsRM = new TpsResourceManager();
		protected DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _input = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();

		protected TpsCtrlRapidDataPanel(string captionKey)
		{
			Text = _tpsRM.GetString(captionKey);
			LabelAction.Text = Text;
			Icon = _tpsRM.GetImage("tpu-Jogging32.gif");
			_input.Bounds = new Rectangle(8, 90, 600, 28);
			_input.Name = "RDataInput";
			MainPanel.Controls.Add(_input);
			ActionItemEnabled = true;
			CancelItemEnabled = true;
		}

		/// <summary>
		/// The text in the field.
		/// </summary>
		public string InputText
		{
			get { return _input.Text; }
			set { _input.Text = value; }
		}

		protected void ShowData(RapidDataInfo info)
		{
			LabelItem.Text = info.Name;
			LabelItemType.Text = info.DataType;
		}

		protected abstract void Apply();

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				Apply();
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null, ex.Message, _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				return;
			}
			base.ActionItem_Click(sender, e);
		}
	}

	/// <summary>
	/// Declares new persistent data of a type in a module; the field holds its name.
	/// </summary>
	public class TpsCtrlRapidDataAdd : TpsCtrlRapidDataPanel
	{
		private string _dataTypeName;
		private string _moduleUrl;

		public TpsCtrlRapidDataAdd() : base("VIEWJOG_TXT_ADD")
		{
			Name = "RDataAdd";
		}

		/// <summary>
		/// The url of the first program module of the task at taskUrl (".../RAPID/task") that may be
		/// written, or an empty string when there is none.
		/// </summary>
		public static string GetValidDeclaringModule(string taskUrl)
		{
			string taskName = taskUrl.Substring(taskUrl.LastIndexOf('/') + 1);
			using (Task task = new Task(new TaskInfo(taskName)))
			{
				foreach (Module module in task.GetModules())
				{
					if (!module.IsSystemModule && !module.Attributes.ReadOnly && !module.Attributes.ViewOnly)
					{
						return taskUrl + "/" + module.Name;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// The type of the new datum and the url of its module; the field proposes the first free name
		/// made of the type's name without "data" and a number.
		/// </summary>
		public void Init(string dataTypeName, string moduleUrl, string dataTypeUrl)
		{
			_dataTypeName = dataTypeName;
			_moduleUrl = moduleUrl;
			LabelItem.Text = moduleUrl.Substring(moduleUrl.LastIndexOf('/') + 1);
			LabelItemType.Text = dataTypeName;
			string stem = dataTypeName.Replace("data", string.Empty);
			// The names of the tools, work objects and payloads, read once; case is ignored.
			HashSet<string> names = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
			using (Jogging jogging = new Jogging())
			{
				foreach (RapidDataInfo[] list in new RapidDataInfo[][] { jogging.GetTools(), jogging.GetWorkObjects(), jogging.GetPayLoadObjects() })
				{
					foreach (RapidDataInfo info in list)
					{
						names.Add(info.Name);
					}
				}
			}
			int n = 1;
			while (names.Contains(stem + n))
			{
				n++;
			}
			InputText = stem + n;
		}

		protected override void Apply()
		{
			using (Module module = new Module(ModuleInfo.CreateFromUrl(_moduleUrl)))
			{
				module.DeclareData(InputText.Trim(), _dataTypeName);
			}
		}
	}

	/// <summary>
	/// Changes the declaration of a datum: the field holds its name.
	/// </summary>
	public class TpsCtrlRapidDataEditDeclaration : TpsCtrlRapidDataPanel
	{
		private RapidDataInfo _info;

		public TpsCtrlRapidDataEditDeclaration() : base("VIEWJOG_TXT_CHANGEDECL")
		{
			Name = "RDataDecl";
		}

		public void Init(RapidDataInfo info)
		{
			_info = info;
			ShowData(info);
			InputText = info.Name;
		}

		protected override void Apply()
		{
			if (InputText.Trim() != _info.Name)
			{
				using (RapidData rd = new RapidData(_info))
				{
					rd.Rename(InputText.Trim());
				}
			}
		}
	}

	/// <summary>
	/// Changes the value of a datum: the field holds its value text.
	/// </summary>
	public class TpsCtrlRapidDataEditValue : TpsCtrlRapidDataPanel
	{
		private RapidDataInfo _info;

		public TpsCtrlRapidDataEditValue() : base("VIEWJOG_TXT_CHANGEVALUE")
		{
			Name = "RDataValue";
		}

		public void Init(RapidDataInfo info)
		{
			_info = info;
			ShowData(info);
			using (RapidData rd = new RapidData(info))
			{
				InputText = rd.Read(RapidData.ValueType.Value);
			}
		}

		protected override void Apply()
		{
			using (RapidData rd = new RapidData(_info))
			{
				rd.Write(InputText.Trim(), RapidData.ValueType.Value);
			}
		}
	}

	/// <summary>
	/// Asks whether to delete a datum; OK deletes it.
	/// </summary>
	public class TpsCtrlRapidDataDelete : TpsCtrlRapidDataPanel
	{
		private RapidDataInfo _info;

		public TpsCtrlRapidDataDelete(RapidDataInfo info) : base("VIEWJOG_TXT_DELETE")
		{
			_info = info;
			ShowData(info);
			_input.Visible = false;
			Name = "RDataDelete";
		}

		protected override void Apply()
		{
			using (RapidData rd = new RapidData(_info))
			{
				rd.Delete();
			}
		}
	}
}
