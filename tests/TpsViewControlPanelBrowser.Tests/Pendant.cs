/*
 * Starts the whole pendant program on a fresh copy of the virtual controller seed and gives tests
 * access to what it shows. The constructor resets a temp folder named for each test, loads the
 * seed copy, runs the optional setup, writes a configuration that names the system items, the
 * sys-fail view and the offered assemblies, then loads it and creates the system items. Engine and
 * Run reach the runtime engine's non-public parts by reflection, and Get and Call do the same for
 * the fields and handlers of views. Dispose closes all items, clears the system-failure flag and
 * puts the settings file back as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.VirtualController;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Tps.Views.Tests
{
	/// <summary>The pendant program on a fresh copy of the virtual controller's seed, with the views of these tests offered.</summary>
	public class Pendant : IDisposable
	{
		public MainFrame Frame;

		/// <summary>
		/// This is the settings file next to the test binaries. Its content is kept in _settings
		/// and written back on Dispose, or the file is deleted if it did not exist at the start.
		/// </summary>
		private static readonly string Settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FPSystemSettings.xml");
		private string _settings;

		/// <summary>Starts the program; setup runs on the loaded controller before the system items start.</summary>
		public Pendant(string name, Action setup = null)
		{
			_settings = File.Exists(Settings) ? File.ReadAllText(Settings) : null;
			string dir = Path.Combine(Path.GetTempPath(), name);
			// Deleting the folder first means a run never sees files left by an earlier run with
			// the same name.
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
			Directory.CreateDirectory(dir);
			string seed = Path.Combine(dir, "VirtualController.xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualController.xml"), seed);
			VcModel.Load(seed);
			// The setup runs after the seed is loaded but before the configuration is loaded and
			// the system items are created, so the start-up logic sees its changes.
			if (setup != null)
				setup();
			string config = Path.Combine(dir, "TpsConfiguration.xml");
			File.WriteAllText(config, "<TpsConfiguration><SystemItems>"
				+ "<Item Assembly='DRAVEVIO.Robotics.Tps.dll' Type='DRAVEVIO.Robotics.Tps.TpsAppRootCtrl' InitData='/127.0.0.1'/>"
				+ "<Item Assembly='DRAVEVIO.Robotics.Tps.Windows.Forms.dll' Type='DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBoxServer'/>"
				+ "</SystemItems><SysFailItems><Item Assembly='TpsViewBackupAndRestore.dll' Type='DRAVEVIO.Robotics.Tps.Views.TpsViewBackupAndRestore'/></SysFailItems><Assemblies><Assembly Name='TpsViewControlPanelBrowser.dll'/><Assembly Name='TpsViewBackupAndRestore.dll'/>"
				+ "<Assembly Name='TpsControlPanelPosSafeCtrl.dll'/><Assembly Name='TpsControlPanelRegionalSettings.dll'/></Assemblies></TpsConfiguration>");
			// The frame is created first because Engine reaches the runtime engine through it. The
			// frame is shown before the system items are created.
			Frame = (MainFrame)new TafVC(config).MainVCform;
			Run(Engine("TafComponentManager"), "LoadConfiguration", config);
			Frame.Show();
			Assert.IsTrue((bool)Run(Engine("TafMaster"), "CreateSystemItems"));
		}

		public ITafSite Site
		{
			get { return (ITafSite)Engine("Site"); }
		}

		/// <summary>A part of the program's runtime engine (internal to the program).</summary>
		private object Engine(string part)
		{
			// The path runs from the frame through the non-public RuntimeEnvironment and
			// RuntimeEngine to the named property, such as TafMaster or Site.
			object env = Frame.GetType().GetProperty("RuntimeEnvironment", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Frame, null);
			object engine = env.GetType().GetProperty("RuntimeEngine").GetValue(env, null);
			return engine.GetType().GetProperty(part).GetValue(engine, null);
		}

		private static object Run(object o, string method, params object[] args)
		{
			// The overload is chosen by the runtime types of the arguments, so no argument may be
			// null.
			return o.GetType().GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(o, args);
		}

		/// <summary>Opens a view as its start-panel item does and returns it.</summary>
		public T Launch<T>(string dll) where T : Control
		{
			TacLaunchInfo info = new TacLaunchInfo(dll, typeof(T).FullName, null, true, null);
			TacContainerContext context;
			// The launch must report success. The result is the first visible T found under the
			// frame.
			Assert.IsTrue(Site.LaunchTPAppControl(ref info, out context));
			return Find<T>(Frame);
		}

		public static T Find<T>(Control root) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				// The search is depth-first, and a control that is a T is tested before its
				// children. An invisible match is skipped together with its subtree, because Find
				// is not called on it.
				T found = c as T ?? Find<T>(c);
				if (found != null && found.Visible)
					return found;
			}
			return null;
		}

		/// <summary>The message box shown, or null.</summary>
		public DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox Box
		{
			get { return Find<DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox>(Frame); }
		}

		public string BoxText
		{
			// _text holds the message of the box; null means no box is visible.
			get { return Box == null ? null : (string)Get(Box, "_text"); }
		}

		/// <summary>Presses the button of the box shown.</summary>
		public void Answer(string button)
		{
			// The first button with that caption is clicked. This throws if no box is shown or no
			// button matches.
			Box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
		}

		public static object Get(object o, string field)
		{
			// The walk goes up the base types because a base class's private fields are not
			// returned when searching the derived type.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		/// <summary>Runs an event handler of the view, as a tap on its control does.</summary>
		public static void Call(object o, string handler, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				// DeclaredOnly makes each level look only at its own methods, so the most derived
				// declaration of the handler is the one invoked.
				MethodInfo m = t.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (m != null)
				{
					m.Invoke(o, args);
					return;
				}
			}
			throw new MissingMethodException(o.GetType().Name, handler);
		}

		public static bool WaitFor(Func<bool> condition)
		{
			// The condition is polled up to 200 times, with window messages pumped and a 50 ms
			// sleep each time, about ten seconds in all; the last check decides the result.
			for (int i = 0; i < 200 && !condition(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
			return condition();
		}

		public void Dispose()
		{
			Run(Engine("TafMaster"), "CloseAllItems");
			Frame.Dispose();
			// The system-failure flag is static, so it is cleared here rather than left set for
			// the next Pendant.
			DclBase.SysFailState = false;
			if (_settings == null)
				File.Delete(Settings);
			else
				File.WriteAllText(Settings, _settings);
		}
	}
}
