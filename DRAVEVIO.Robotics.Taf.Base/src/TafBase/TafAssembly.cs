using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace DRAVEVIO.Robotics.Taf.Base
{
	/// <summary>
	/// Loads a part by its DLL file name from the program's folder or from the option folders.
	/// </summary>
	public sealed class TafAssembly
	{
		private static ArrayList _optionPaths = new ArrayList();

		private TafAssembly()
		{
		}

		/// <summary>
		/// Folders searched after the program's folder. Set by the framework from the installed options.
		/// </summary>
		public static ArrayList OptionPaths
		{
			get { return _optionPaths; }
			set { _optionPaths = (value != null) ? value : new ArrayList(); }
		}

		/// <summary>
		/// Returns the assembly of the given file, or null when no searched folder holds it.
		/// </summary>
		public static Assembly Load(string assemblyFile)
		{
			if (assemblyFile == null || assemblyFile.Length == 0)
				return null;
			if (Path.IsPathRooted(assemblyFile))
				return File.Exists(assemblyFile) ? Assembly.LoadFrom(assemblyFile) : null;

			ArrayList folders = new ArrayList();
			folders.Add(Path.GetDirectoryName(typeof(TafAssembly).Assembly.Location));
			folders.Add(AppDomain.CurrentDomain.BaseDirectory);
			folders.AddRange(_optionPaths);
			foreach (string folder in folders)
			{
				string path = Path.Combine(folder, assemblyFile);
				if (File.Exists(path))
					return Assembly.LoadFrom(path);
			}
			return null;
		}
	}

	/// <summary>
	/// Trace output of the framework and its TACs.
	/// </summary>
	public sealed class TafConsole
	{
		private TafConsole()
		{
		}

		public static void WriteLine(string text)
		{
			Console.Error.WriteLine(text);
		}

		public static void WriteLine(string format, params object[] args)
		{
			Console.Error.WriteLine(format, args);
		}
	}

	/// <summary>
	/// Milliseconds since the system started, for timing traces.
	/// </summary>
	public sealed class TafTimer
	{
		private TafTimer()
		{
		}

		public static int GetTickCount
		{
			get { return Environment.TickCount; }
		}
	}
}
