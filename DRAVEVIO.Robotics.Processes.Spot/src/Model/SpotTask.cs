using System;
using System.Collections;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.SpotWelding;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	public enum GunTypes
	{
		Servo,
		Pneu
	}

	/// <summary>
	/// A spot welding gun as a task knows it: its RAPID name, its number and its kind.
	/// </summary>
	public class Gun
	{
		private string _rapidName;
		private int _gunNum;
		private GunTypes _gunType;

		public Gun(string rapidName, int gunNum, GunTypes gunType)
		{
			_rapidName = rapidName;
			_gunNum = gunNum;
			_gunType = gunType;
		}

		public string RapidName
		{
			get { return _rapidName; }
		}

		public int GunNum
		{
			get { return _gunNum; }
		}

		public GunTypes GunType
		{
			get { return _gunType; }
		}
	}

	/// <summary>
	/// A task that runs spot instructions. Its module SPOTBASE holds the latest instruction's target
	/// (curr_target), spot data names (curr_spot_name) and gun names (curr_gun_name), and the weld
	/// progress (curr_weld_state). Subscribe and UnSubscribe are counted, so views can share a task;
	/// while subscribed, the task follows the controller and raises its events on the controller's
	/// thread.
	/// </summary>
	public class SpotTask : IDisposable
	{
		private Task _task;
		private string _taskName;
		private string _programName = string.Empty;
		private Gun[] _guns;
		private RapidData _rdTarget;
		private RapidData _rdSpot;
		private RapidData _rdGun;
		private RapidData _rdState;

		private string _curTarget = string.Empty;
		private string[] _curSpotName = new string[0];
		private string[] _curGunName = new string[0];
		private int _subscriptions;
		private bool _updated;

		public event EventHandler CurrentSpotChanged;
		public event EventHandler CurrentTargetChanged;
		public event EventHandler CurrentGunChanged;
		public event EventHandler WeldingStateChanged;

		public SpotTask(Controller controller, Task task, Gun[] guns)
		{
			_task = task;
			_taskName = task.Name;
			_guns = guns;
			Rapid rapid = controller.Rapid;
			_rdTarget = rapid.GetRapidData(_taskName, SpotSystem.BaseModule, "curr_target");
			_rdSpot = rapid.GetRapidData(_taskName, SpotSystem.BaseModule, "curr_spot_name");
			_rdGun = rapid.GetRapidData(_taskName, SpotSystem.BaseModule, "curr_gun_name");
			_rdState = rapid.GetRapidData(_taskName, SpotSystem.BaseModule, "curr_weld_state");
		}

		public string TaskName
		{
			get { return _taskName; }
		}

		/// <summary>
		/// The task's program; the last one known while no program is loaded.
		/// </summary>
		public string ProgramName
		{
			get
			{
				if(_task.ProgramName != string.Empty)
					_programName = _task.ProgramName;
				return _programName;
			}
		}

		/// <summary>
		/// True while the data below are known to be the controller's: after UpdateTaskData, and for
		/// as long as the task is subscribed.
		/// </summary>
		public bool Updated
		{
			get { return _updated; }
		}

		public string CurrentTarget
		{
			get { return _curTarget; }
		}

		public string[] CurrentSpotName
		{
			get { return _curSpotName; }
		}

		public string[] CurrentGunName
		{
			get { return _curGunName; }
		}

		public Gun[] AvailableGuns
		{
			get { return _guns; }
		}

		public ExecutionType ExecutionType
		{
			get { return _task.ExecutionType; }
		}

		/// <summary>
		/// The gun with this RAPID name, or null.
		/// </summary>
		public Gun FindGun(string rapidName)
		{
			foreach(Gun gun in _guns)
			{
				if(gun.RapidName == rapidName)
					return gun;
			}
			return null;
		}

		/// <summary>
		/// The gun with this number, or null.
		/// </summary>
		public Gun FindGun(int gunNum)
		{
			foreach(Gun gun in _guns)
			{
				if(gun.GunNum == gunNum)
					return gun;
			}
			return null;
		}

		/// <summary>
		/// Cancels the routine the task is running.
		/// </summary>
		public void CancelServiceRoutine()
		{
			_task.CancelRoutine();
		}

		public void UpdateTaskData()
		{
			_curTarget = Unquote(_rdTarget.Value.ToString());
			_curSpotName = SplitNames(_rdSpot.Value.ToString());
			_curGunName = SplitNames(_rdGun.Value.ToString());
			_updated = _subscriptions > 0;
		}

		public void Subscribe()
		{
			if(_subscriptions++ == 0)
			{
				_rdTarget.ValueChanged += OnTargetChanged;
				_rdSpot.ValueChanged += OnSpotChanged;
				_rdGun.ValueChanged += OnGunChanged;
				_rdState.ValueChanged += OnStateChanged;
				UpdateTaskData();
			}
		}

		public void UnSubscribe()
		{
			if(_subscriptions > 0 && --_subscriptions == 0)
			{
				_rdTarget.ValueChanged -= OnTargetChanged;
				_rdSpot.ValueChanged -= OnSpotChanged;
				_rdGun.ValueChanged -= OnGunChanged;
				_rdState.ValueChanged -= OnStateChanged;
				_updated = false;
			}
		}

		private void OnTargetChanged(object sender, DataValueChangedEventArgs e)
		{
			_curTarget = Unquote(_rdTarget.Value.ToString());
			if(CurrentTargetChanged != null)
				CurrentTargetChanged(this, EventArgs.Empty);
		}

		private void OnSpotChanged(object sender, DataValueChangedEventArgs e)
		{
			_curSpotName = SplitNames(_rdSpot.Value.ToString());
			if(CurrentSpotChanged != null)
				CurrentSpotChanged(this, EventArgs.Empty);
		}

		private void OnGunChanged(object sender, DataValueChangedEventArgs e)
		{
			_curGunName = SplitNames(_rdGun.Value.ToString());
			if(CurrentGunChanged != null)
				CurrentGunChanged(this, EventArgs.Empty);
		}

		private void OnStateChanged(object sender, DataValueChangedEventArgs e)
		{
			int state = (int)Convert.ToDouble(_rdState.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
			if(WeldingStateChanged != null && Enum.IsDefined(typeof(WeldingState), state))
				WeldingStateChanged(this, new WeldingStateEventArgs((WeldingState)state));
		}

		private static string Unquote(string text)
		{
			return text.Replace("\"", string.Empty);
		}

		/// <summary>
		/// The names of a RAPID string array such as ["spot10",""]; empty entries stay empty.
		/// </summary>
		internal static string[] SplitNames(string text)
		{
			string[] names = text.Trim().TrimStart('[').TrimEnd(']').Split(',');
			for(int i = 0; i < names.Length; i++)
				names[i] = Unquote(names[i]).Trim();
			return names;
		}

		public void Dispose()
		{
			_subscriptions = Math.Min(_subscriptions, 1);
			UnSubscribe();
			foreach(RapidData rd in new RapidData[] { _rdTarget, _rdSpot, _rdGun, _rdState })
			{
				if(rd != null)
					rd.Dispose();
			}
			_rdTarget = _rdSpot = _rdGun = _rdState = null;
		}
	}
}
