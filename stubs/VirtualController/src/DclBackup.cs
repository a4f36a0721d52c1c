// Stand-in for the robot controller's backup, restore, restart, clock, system path and SafeMove (PSC)
// services. A backup is a folder of the controller's file system holding BACKINFO/backinfo.txt (system
// name and id), system.xml and RAPID/<task>/<module>.mod with the module's data; a restore reads the data back.
namespace DRAVEVIO.Robotics.Dcl
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using DRAVEVIO.Robotics.VirtualController;

	public enum ConnectionStatus
	{
		Disconnected = 0,
		Connected = 1
	}

	/// <summary>A SafeMove (PSC) unit: PscUnit items of the seed with id and configCode.</summary>
	public partial class PSCUnit
	{
		private VcItem _item;

		internal PSCUnit(VcItem item)
		{
			_item = item;
		}

		public int Id
		{
			get { return (int)_item.Num("id"); }
		}
	}

	public partial class Controller
	{
		public partial class BackupEventArgs
		{
			private bool _succeeded;

			internal BackupEventArgs(bool succeeded)
			{
				_succeeded = succeeded;
			}

			public bool Succeeded
			{
				get { return _succeeded; }
			}
		}

		public partial class ConnectionArgs
		{
			private ConnectionStatus _status;

			internal ConnectionArgs(ConnectionStatus status)
			{
				_status = status;
			}

			public ConnectionStatus Status
			{
				get { return _status; }
			}
		}

		public event BackupEventHandler BackupFinished;
		public event ConnectionHandler NetConnection;

		public bool BackupInProgress
		{
			get { return VcModel.Controller.Flag("backupInProgress"); }
		}

		/// <summary>Writes the backup folder on a worker thread, then raises BackupFinished.</summary>
		public void Backup(string directory)
		{
			VcModel.Set(VcModel.Controller, "backupInProgress", "true");
			string dir;
			using (FileSystem fs = new FileSystem())
				dir = fs.ConvertFilePath(directory);
			ThreadPool.QueueUserWorkItem(delegate (object o)
			{
				bool ok = true;
				try
				{
					Directory.CreateDirectory(Path.Combine(dir, "BACKINFO"));
					File.WriteAllText(Path.Combine(dir, "BACKINFO/backinfo.txt"), "SYSTEM_NAME " + SystemName + "\nSYSTEM_ID " + Id + "\n");
					File.WriteAllText(Path.Combine(dir, "system.xml"), "<System name=\"" + SystemName + "\" id=\"" + Id + "\"/>\n");
					foreach (VcItem task in VcModel.Root.Items("Task"))
						foreach (VcItem module in task.Items("Module"))
						{
							StringBuilder sb = new StringBuilder("MODULE " + module.Name + "\n");
							foreach (VcItem d in module.Items("Data"))
								sb.AppendFormat("  {0} {1} {2}:={3};\n", d["storage"], d["type"], d.Name, d["value"]);
							string mdir = Path.Combine(dir, "RAPID/" + task.Name);
							Directory.CreateDirectory(mdir);
							File.WriteAllText(Path.Combine(mdir, module.Name + ".mod"), sb.Append("ENDMODULE\n").ToString());
						}
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("Virtual controller: backup failed: " + ex.Message);
					ok = false;
				}
				VcModel.Set(VcModel.Controller, "backupInProgress", "false");
				if (BackupFinished != null)
					BackupFinished(this, new BackupEventArgs(ok));
			});
		}

		/// <summary>Checks that the folder is a backup (BACKINFO) of this system unless the system id is ignored.</summary>
		public void CheckRestore(string directory, RestoreInclude include, RestoreIgnore ignore)
		{
			string dir;
			using (FileSystem fs = new FileSystem())
				dir = fs.ConvertFilePath(directory);
			string info = Path.Combine(dir, "BACKINFO/backinfo.txt");
			if (!File.Exists(info))
				throw new GeneralException((int)ReturnCodeRobAPI.DirRestoreNotComplete, "CheckRestore", "Controller", directory);
			if ((ignore & RestoreIgnore.SystemId) == 0 && !File.ReadAllText(info).Contains("SYSTEM_NAME " + SystemName + "\n"))
				throw new GeneralException((int)ReturnCodeRobAPI.DirRestoreSystemIdMisMatch, "CheckRestore", "Controller", "other system");
		}

		/// <summary>Reads the RAPID data of the backup back into the model (when RapidModules is included),
		/// then restarts: the connection is lost and comes back.</summary>
		public void Restore(string directory, RestoreInclude include, RestoreIgnore ignore, bool removeAfter)
		{
			CheckRestore(directory, include, ignore);
			string dir;
			using (FileSystem fs = new FileSystem())
				dir = fs.ConvertFilePath(directory);
			if ((include & RestoreInclude.RapidModules) != 0)
				foreach (VcItem task in VcModel.Root.Items("Task"))
					foreach (VcItem module in task.Items("Module"))
					{
						string file = Path.Combine(dir, "RAPID/" + task.Name + "/" + module.Name + ".mod");
						if (!File.Exists(file))
							continue;
						foreach (Match m in Regex.Matches(File.ReadAllText(file), @"^\s*\w+\s+\w+\s+(\w+):=(.*);\s*$", RegexOptions.Multiline))
						{
							VcItem d = module.Child("Data", m.Groups[1].Value);
							if (d != null)
								VcModel.Set(d, "value", m.Groups[2].Value);
						}
					}
			if (removeAfter)
				Directory.Delete(dir, true);
			Restart(RestartModeType.WarmStart);
		}

		/// <summary>A restart: the state returns to motors off; the connection goes down and comes back
		/// RestartMilliseconds later, both from a worker thread.</summary>
		public void Restart(RestartModeType mode)
		{
			VcModel.Set(VcModel.Controller, "state", StateType.MotorsOff.ToString());
			VcModel.Set(VcModel.Controller, "restarts", (VcModel.Controller.Num("restarts") + 1).ToString());
			ThreadPool.QueueUserWorkItem(delegate (object o)
			{
				if (NetConnection != null)
					NetConnection(this, new ConnectionArgs(ConnectionStatus.Disconnected));
				Thread.Sleep(RestartMilliseconds);
				if (NetConnection != null)
					NetConnection(this, new ConnectionArgs(ConnectionStatus.Connected));
			});
		}

		/// <summary>The controller clock: the PC clock plus the offset the last SetTime made.</summary>
		public DateTime Time
		{
			get { return DateTime.Now.AddSeconds(VcModel.Controller.Num("clockOffset")); }
		}

		public void SetTime(DateTime time, bool local)
		{
			VcModel.Set(VcModel.Controller, "clockOffset", VcModel.Fmt((time - DateTime.Now).TotalSeconds));
		}

		/// <summary>The system folder as a path on this machine, where the virtual controller keeps it;
		/// the PSC files of the seed are written into it.</summary>
		public void GetSystemPath(ref string path, ref string name)
		{
			VcItem v = VcModel.Find("EnvVariable", "SYSTEM");
			using (FileSystem fs = new FileSystem())
				path = v == null ? string.Empty : fs.ConvertFilePath(v["value"]).TrimEnd('/');
			name = SystemName;
			WritePscFiles(path);
		}

		public bool IsOptionPresent(string option)
		{
			foreach (VcItem o in VcModel.Root.All("Option"))
				if (o.Name == option)
					return true;
			return false;
		}

		public void GetPSCUnits(out PSCUnit[] units)
		{
			List<PSCUnit> list = new List<PSCUnit>();
			foreach (VcItem u in VcModel.Root.Items("PscUnit"))
				list.Add(new PSCUnit(u));
			units = list.ToArray();
		}

		/// <summary>Stores the configuration code of a unit; 0 when done, a negative code for an unknown unit
		/// or a code that is not the unit's pin.</summary>
		public int SetPSCConfigCode(int id, string code)
		{
			foreach (VcItem u in VcModel.Root.Items("PscUnit"))
				if ((int)u.Num("id") == id)
				{
					if (code != u["pin"])
						return unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_INVALIDARG);
					VcModel.Set(u, "configCode", code);
					return 0;
				}
			return unchecked((int)ReturnCodeRobAPI.SYS_CTRL_E_UNEXPECTED);
		}
	}
}
