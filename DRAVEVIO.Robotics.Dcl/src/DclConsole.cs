/*
 * Gives console-style Write and WriteLine overloads, but every overload has an empty body, so each
 * call returns at once and its arguments are neither formatted nor written anywhere.
 */
using System.Windows.Forms;


namespace DRAVEVIO.Robotics.Dcl
{
	// Helper classes which doesn't belong to DCL
	public abstract class DclConsole
	{
		/// <summary>
		/// No static state is set up here.
		/// </summary>
		static DclConsole ()
		{
		}

		/// <summary>
		/// Nothing is formatted, so a format string that doesn't match its arguments, or a null
		/// argument, raises no exception here.
		/// </summary>
		public static void WriteLine (string format, object[] arg)
		{
		}

		public static void WriteLine (string format, object arg)
		{
		}

		public static void WriteLine (string format, object arg0, object arg1)
		{
		}

		public static void WriteLine (string format, object arg0, object arg1, object arg2)
		{
		}

		public static void WriteLine (string value)
		{
		}

		public static void WriteLine (object arg)
		{
		}

		public static void WriteLine (int value)
		{
		}

		public static void WriteLine ()
		{
		}

		public static void Write(string format, object[] arg) 
		{
		}

		public static void Write(string format, object arg)
		{
		}

		public static void Write(string format, object arg0, object arg1)
		{
		}

		public static void Write(string format, object arg0, object arg1, object arg2)
		{
		}

		public static void Write(string value)
		{
		}

		public static void Write(object arg)
		{
		}

		public static void Write(int value)
		{
		}
	}
}
