using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// Defines a datum through a calibration method of Dcl.Rapid. The list shows the method's points; the
	/// field takes a point's position "x,y,z,q1,q2,q3,q4", which Modify position stores in the selected
	/// point. The first OK runs the method once every point is set and shows the result; the second OK
	/// writes it to the datum and closes.
	/// </summary>
	public abstract class TpsCtrlDataCalib : GTPUMasterDialog_Input1
	{
		protected TpsResourceManager _tpsRM = new TpsResourceManager();
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _input = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miModify = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
		private ArrayList _points = new ArrayList();
		private Method _method;
		private MethodReadyEventArgs _result;

		/// <summary>
		/// Raised when a run of the method has ended, on the thread that ran it.
		/// </summary>
		public event MethodReadyEventHandler MethodReady;

		protected TpsCtrlDataCalib()
		{
			// The main panel lies under the header: the list of up to four points and the field fit in it.
			_listView.Bounds = new Rectangle(2, 4, 636, 4 * 32 + 28);
			_listView.View = View.Details;
			_listView.Columns.Add(_tpsRM.GetString("VIEWCAL_TXT_POINT"), 200, HorizontalAlignment.Left);
			_listView.Columns.Add(_tpsRM.GetString("VIEWCAL_TXT_POSITION"), 436, HorizontalAlignment.Left);
			_listView.ShowSelection = true;
			_listView.Name = "CalibPointsLV";
			_input.Bounds = new Rectangle(8, _listView.Bottom + 8, 620, 28);
			_input.Name = "CalibPointInput";
			_miModify.Text = _tpsRM.GetString("VIEWCAL_TXT_MODPOS");
			_miModify.Click += new EventHandler(Modify_Click);
			MainPanel.Controls.Add(_listView);
			MainPanel.Controls.Add(_input);
			Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
			Menu.MenuItems.Add(_miModify);
			ActionItemEnabled = true;
			CancelItemEnabled = true;
		}

		/// <summary>
		/// The position typed for the selected point.
		/// </summary>
		public string PositionText
		{
			get { return _input.Text; }
			set { _input.Text = value; }
		}

		/// <summary>
		/// The list of the points.
		/// </summary>
		public DRAVEVIO.Robotics.Tps.Windows.Forms.ListView PointList
		{
			get { return _listView; }
		}

		/// <summary>
		/// Shows the datum and lists the points: the robtarget and pose parameters of pointsMethod, those in
		/// its point collections included; method is the one run and committed.
		/// </summary>
		protected void InitMethod(RapidDataInfo info, Method method, Method pointsMethod)
		{
			_method = method;
			LabelItem.Text = info.Name;
			LabelItemType.Text = method.Name;
			_points.Clear();
			foreach (MethodParameter p in pointsMethod.Parameters)
			{
				MethodParameterCollection list = p.Value as MethodParameterCollection;
				foreach (MethodParameter point in list != null ? list : new MethodParameterCollection { p })
				{
					if (point.Type == DRAVEVIO.Robotics.Dcl.Rapid.RapidDataType.ROBTARGET || point.Type == DRAVEVIO.Robotics.Dcl.Rapid.RapidDataType.Pose)
					{
						_points.Add(point);
					}
				}
			}
			_method.MethodReady += new MethodReadyEventHandler(OnMethodReady);
			UpdateList();
		}

		private void UpdateList()
		{
			int selected = _listView.SelectedIndex;
			_listView.Items.Clear();
			foreach (MethodParameter point in _points)
			{
				DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(point.Name);
				RobTarget t = point.Value as RobTarget;
				item.SubItems.Add(t != null ? t.Trans.ToString() + "," + t.Rot.ToString() : "-");
				_listView.Items.Add(item);
			}
			_listView.SelectedIndex = selected;
			_listView.Invalidate();
		}

		private void Modify_Click(object sender, EventArgs e)
		{
			try
			{
				string[] v = _input.Text.Split(new char[] { ',', '[', ']', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (_listView.SelectedIndex < 0 || v.Length != 7)
				{
					throw new ArgumentException(_tpsRM.GetString("VIEWCAL_TXT_POSFORMAT"));
				}
				float[] f = Array.ConvertAll(v, delegate(string s) { return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); });
				RobTarget t = new RobTarget();
				t.Trans.X = f[0]; t.Trans.Y = f[1]; t.Trans.Z = f[2];
				t.Rot.Q1 = f[3]; t.Rot.Q2 = f[4]; t.Rot.Q3 = f[5]; t.Rot.Q4 = f[6];
				((MethodParameter)_points[_listView.SelectedIndex]).Value = t;
				_result = null;
				UpdateList();
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null, ex.Message, _tpsRM.GetString("COMMON_TXT_UNEXPECTEDTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		private void OnMethodReady(object sender, MethodReadyEventArgs e)
		{
			_result = e;
			if (IsHandleCreated)
			{
				BeginInvoke(new EventHandler(ShowResult), new object[] { this, EventArgs.Empty });
			}
			if (MethodReady != null)
			{
				MethodReady(this, e);
			}
		}

		private void ShowResult(object sender, EventArgs e)
		{
			LabelDescription.Text = _result == null ? string.Empty : _result.Success ? ResultText((MethodParameterCollection)_result.Result) : _tpsRM.GetString("VIEWCAL_TXT_CALCFAILED");
		}

		private static string ResultText(MethodParameterCollection result)
		{
			string text = string.Empty;
			foreach (MethodParameter p in result)
			{
				text += p.Name + " " + (p.Value is float ? ((float)p.Value).ToString("0.##", CultureInfo.InvariantCulture) : p.Value.ToString()) + "  ";
			}
			return text;
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (_result != null && _result.Success)
				{
					_method.Commit();
					base.ActionItem_Click(sender, e);
					return;
				}
				foreach (MethodParameter point in _points)
				{
					if (point.Value == null)
					{
						throw new ArgumentException(_tpsRM.GetString("VIEWCAL_TXT_POINTMISSING"));
					}
				}
				_method.RunMethod();
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null, ex.Message, _tpsRM.GetString("COMMON_TXT_UNEXPECTEDTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _method != null)
			{
				_method.MethodReady -= new MethodReadyEventHandler(OnMethodReady);
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Defines a tool's TCP from four approach points (ToolDataCalib's TCP method).
	/// </summary>
	public class TpsCtrlToolCalib : TpsCtrlDataCalib
	{
		public TpsCtrlToolCalib()
		{
			Name = "ToolCalib";
		}

		public void Init(RapidDataInfo info)
		{
			Method method = new ToolDataCalib(info).CalibrationMethods[0];
			InitMethod(info, method, method);
		}
	}

	/// <summary>
	/// Defines a work object's user frame from three points, two on its X axis and one on its Y axis
	/// (WorkObjectDataCalib's frames method); the object frame is left as it is.
	/// </summary>
	public class TpsCtrlWorkObjectCalib : TpsCtrlDataCalib
	{
		public TpsCtrlWorkObjectCalib()
		{
			Name = "WobjCalib";
		}

		public void Init(RapidDataInfo info)
		{
			WorkObjectDataCalib calib = new WorkObjectDataCalib(info);
			Method method = calib.CalibrationMethods[0];
			Method frame = calib.CalibrationFrameMethods[1];
			method.Parameters.GetParamItem("UFrameMethod").Value = frame;
			method.Parameters.GetParamItem("OFrameMethod").Value = calib.CalibrationFrameMethods[0];
			InitMethod(info, method, frame);
		}
	}
}
