using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.VirtualController;

namespace DRAVEVIO.Robotics.Processes.Tests
{
	/// <summary>
	/// What the Spot, Dispense and Integrated PLC tests do to the controller and the views: set its
	/// values, run the message loop, reach a view's fields, run its handlers and find its message boxes.
	/// </summary>
	internal static class ViewDriver
	{
		public static void Root(string attr, string value)
		{
			VcModel.Set(VcModel.Controller, attr, value);
		}

		public static void Data(string name, string value)
		{
			VcModel.Set(VcModel.Find("Data", name), "value", value);
		}

		public static string Value(string name)
		{
			return VcModel.Find("Data", name)["value"];
		}

		public static void Pump(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public static bool Until(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(3);
			while (!done() && DateTime.Now < end)
				Pump(20);
			return done();
		}

		public static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		/// <summary>The open message box whose text matches, or null.</summary>
		public static Control Box(Func<string, bool> matches)
		{
			foreach (Form f in Application.OpenForms)
			{
				Control box = Find(f, matches);
				if (box != null)
					return box;
			}
			return null;
		}

		private static Control Find(Control c, Func<string, bool> matches)
		{
			if (c is DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox && matches((string)Field(c, "_text")))
				return c;
			foreach (Control child in c.Controls)
			{
				Control box = Find(child, matches);
				if (box != null)
					return box;
			}
			return null;
		}

		public static void Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
				if (m != null)
				{
					m.Invoke(o, args);
					Pump(50);
					return;
				}
			}
			throw new MissingMethodException(method);
		}
	}
}
