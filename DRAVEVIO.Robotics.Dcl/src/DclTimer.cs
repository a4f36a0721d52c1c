using System;
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace DRAVEVIO.Robotics.Dcl
{
	/**
	* @ingroup TAFDclBase
	*/
	public class DclTimer
	{
		/**
		* @brief Time between the last Start and Stop in milliseconds.
		* @return int
		*/
		//-----------------------------------------------------------------------------
		public static int TimerResult
		{
			// Milliseconds between the last Start and Stop. Under default unchecked arithmetic,
			// the int difference survives one TickCount wrap: start = int.MaxValue - 10 and stop =
			// int.MinValue + 5 give 16.
			get
			{
				return _stop - _start;
			}
		}

		private DclTimer()
		{
		}

		/// <summary>
		/// Shared by every caller, so the process holds only one measurement at a time.
		/// </summary>
		static int _start = 0;
		static int _stop = 0;
		private static FileStream _fStream;
		private static StreamWriter _sWriter;

		/*
		 * @brief Opens the timer and initiates streams.
		* @return void
		 */
		//-----------------------------------------------------------------------------
		public static void Open()
		{
			try 
			{
				// FileMode.Create empties an existing DclTimer.txt in the working directory.
				_fStream = new FileStream("./DclTimer.txt", System.IO.FileMode.Create, FileAccess.ReadWrite, FileShare.Write);
				_sWriter = new StreamWriter(_fStream, Encoding.ASCII);
			}
			catch (System.Exception e)
			{
				// GenerateException always throws, so a failure leaves each of these methods as an
				// exception.
				ExceptionHelp.GenerateException("Timer.cs", "Open", e);
			}
		}

		/*
		* @brief Starts the timer.
		* @return void
		 */
		//-----------------------------------------------------------------------------
		public static void Start()
		{
			try 
			{
				_start = Environment.TickCount;
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException("Timer.cs", "Start", e);
			}
		}

		/**
		* @brief Stops the timer.
		* @return void
		 */
		//-----------------------------------------------------------------------------
		public static void Stop()
		{
			try 
			{
				_stop = Environment.TickCount;
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException("Timer.cs", "Stop", e);
			}

		}

		/**
		* @brief Closes the timer and streams.
		 * @return void
		 */
		//-----------------------------------------------------------------------------
		public static void Close()
		{
			try 
			{
				// Before Open these fields are null. The resulting NullReferenceException comes
				// out wrapped as InternalException.
				_sWriter.Close();
				_fStream.Close();
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException("Timer.cs", "Close", e);
			}
		}

		/**
		* @brief Writes the text in the timer
		* @param text Text is inserted in the timer.
		 */
		//-----------------------------------------------------------------------------
		public static void Write(string text)
		{
			try 
			{
				_sWriter.WriteLine("{0} - start: {1} stop: {2} delta: {3} ms",text,_start,_stop,_stop-_start);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException("Timer.cs", "Write", e);
			}
		}

		/**
		* @brief Show the timer trace content in the trace output
		*/
		//-----------------------------------------------------------------------------
		public static void Show()
		{
			try
			{
				StreamReader sr = null;
				try
				{
					// A missing file is ignored and nothing is traced.
					sr = new StreamReader("./DclTimer.txt",Encoding.ASCII);
					string sLine = null;
					while((sLine = sr.ReadLine()) != null)
					{
						NetTrace.Write(sLine.ToString()+"\n");
					}
				}
				catch (System.IO.FileNotFoundException)
				{
				}
				finally
				{
					if ( sr != null )
						sr.Close();
				}
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException("Timer.cs", "Show", e);
			}
		}
	}
}
