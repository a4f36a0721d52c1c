using System;
using System.Globalization;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Operating mode, program execution, wet/dry mode and the global flow corrections of the
	/// dispense process, read from the RAPID data of module DPBASE in one task. The events come on
	/// the controller's thread.
	/// </summary>
	public class GlobalState : IDisposable
	{
		private const string _baseModule = "DPBASE";

		private Controller _controller;
		private RapidData _rdDry;
		private RapidData _rdFl1Corr;
		private RapidData _rdFl2Corr;
		private RapidData _rdMaxCorr;
		private CtrlOperatingMode _opMode;
		private bool _isExecuting;
		private bool _isDry;

		public event EventHandler OperatingModeChanged;
		public event EventHandler ExecutionStatusChanged;
		public event EventHandler SimulatedChanged;

		public GlobalState(Controller controller, string task)
		{
			_controller = controller;
			_rdDry = controller.Rapid.GetRapidData(task, _baseModule, "dp_dry_run");
			_rdFl1Corr = controller.Rapid.GetRapidData(task, _baseModule, "dp_glob_fl1_corr");
			_rdFl2Corr = controller.Rapid.GetRapidData(task, _baseModule, "dp_glob_fl2_corr");
			_rdMaxCorr = controller.Rapid.GetRapidData(task, _baseModule, "DP_MAX_FL_CORR");
			UpdateGlobalData();
			_controller.OperatingModeChanged += OnOperatingModeChanged;
			_controller.Rapid.ExecutionStatusChanged += OnExecutionStatusChanged;
			_rdDry.ValueChanged += OnDryChanged;
		}

		public CtrlOperatingMode OperatingMode
		{
			get { return _opMode; }
		}

		public bool IsExecuting
		{
			get { return _isExecuting; }
		}

		/// <summary>
		/// Dry mode: the robot runs the program without dispensing. Set writes dp_dry_run.
		/// </summary>
		public bool IsDry
		{
			get { return _isDry; }
			set
			{
				Write(_rdDry, value ? "TRUE" : "FALSE");
				_isDry = value;
			}
		}

		/// <summary>
		/// Global correction of flow 1 in percent (100 is no correction). A value outside 0 to
		/// DP_MAX_FL_CORR is refused with ArgumentOutOfRangeException and nothing is written.
		/// </summary>
		public int GlobalFl1Corr
		{
			get { return ReadInt(_rdFl1Corr); }
			set { WriteCorr(_rdFl1Corr, value); }
		}

		public int GlobalFl2Corr
		{
			get { return ReadInt(_rdFl2Corr); }
			set { WriteCorr(_rdFl2Corr, value); }
		}

		/// <summary>
		/// Reads mode, execution and wet/dry mode again from the controller.
		/// </summary>
		public void UpdateGlobalData()
		{
			_opMode = ReadOperatingMode();
			_isExecuting = _controller.Rapid.ExecutionStatus == ExecutionStatus.Running;
			_isDry = _rdDry.Value.ToString().ToUpper() == "TRUE";
		}

		private void WriteCorr(RapidData rd, int value)
		{
			int max = ReadInt(_rdMaxCorr);
			if(value < 0 || value > max)
				throw new ArgumentOutOfRangeException(rd.Name, value, string.Format("The flow correction must be 0 to {0} %.", max));
			Write(rd, value.ToString(CultureInfo.InvariantCulture));
		}

		private static void Write(RapidData rd, string text)
		{
			IRapidData data = rd.Value;
			data.FillFromString(text);
			rd.Value = data;
		}

		private static int ReadInt(RapidData rd)
		{
			return (int)Math.Round(double.Parse(rd.Value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		private CtrlOperatingMode ReadOperatingMode()
		{
			return CtrlOperatingModes.From(_controller.OperatingMode);
		}

		private void OnOperatingModeChanged(object sender, EventArgs e)
		{
			_opMode = ReadOperatingMode();
			if(OperatingModeChanged != null)
				OperatingModeChanged(this, EventArgs.Empty);
		}

		private void OnExecutionStatusChanged(object sender, EventArgs e)
		{
			_isExecuting = _controller.Rapid.ExecutionStatus == ExecutionStatus.Running;
			if(ExecutionStatusChanged != null)
				ExecutionStatusChanged(this, EventArgs.Empty);
		}

		private void OnDryChanged(object sender, DataValueChangedEventArgs e)
		{
			_isDry = _rdDry.Value.ToString().ToUpper() == "TRUE";
			if(SimulatedChanged != null)
				SimulatedChanged(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			if(_controller != null)
			{
				_controller.OperatingModeChanged -= OnOperatingModeChanged;
				_controller.Rapid.ExecutionStatusChanged -= OnExecutionStatusChanged;
				_controller = null;
			}
			if(_rdDry != null)
			{
				_rdDry.ValueChanged -= OnDryChanged;
				_rdDry.Dispose();
				_rdDry = null;
			}
			foreach(RapidData rd in new RapidData[] { _rdFl1Corr, _rdFl2Corr, _rdMaxCorr })
				if(rd != null)
					rd.Dispose();
			_rdFl1Corr = _rdFl2Corr = _rdMaxCorr = null;
		}
	}
}
