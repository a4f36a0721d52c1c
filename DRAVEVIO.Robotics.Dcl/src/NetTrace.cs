using System ;
using Microsoft.Win32 ;

using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// All members are static. Every Write overload turns its arguments into one string and passes
    /// it to WriteTrace, the single output path.
    /// </summary>
    public abstract class NetTrace
    {

        static NetTrace()
        {

        }
        

        #region Logging
        /// <summary>
        /// Write to trace.  Array of parameters.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg">Array of Objects</param>
        public static void Write(string format, object[] arg)
        {
            // The try covers both formatting and output. A bad format string or a failure inside
            // Adapt.Trace is handed to ExceptionHelp.GenerateException along with this file and
            // method name.
            try
            {
                // A null array throws here, as does a format naming a higher index than the array
                // holds. For example, "{0} {1}" with a one-element array throws FormatException,
                // which the catch below reports.
                string Msg = string.Format(format, arg);
                WriteTrace(Msg);
            }
            catch (Exception e)
            {
                // Every overload reports under the same method name "Write", so the report does
                // not tell which overload failed.
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

        /// <summary>
        /// Write to trace.  One parameter.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg">One Object</param>
        public static void Write(string format, object arg)
        {
            try
            {
                // A caller passing an object[] binds to the array overload above, not to this one.
                string Msg = string.Format(format, arg);
                WriteTrace(Msg);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

        /// <summary>
        /// Write to trace.  Two parameters.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg0">Two Objects</param>
        /// <param name="arg1">Two Objects</param>
        public static void Write(string format, object arg0, object arg1)
        {
            try
            {
                string Msg = string.Format(format, arg0, arg1);
                WriteTrace(Msg);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

        /// <summary>
        /// Write to trace.  Three parameters.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg0">Three Objects</param>
        /// <param name="arg1">Three Objects</param>
        /// <param name="arg2">Three Objects</param>
        public static void Write(string format, object arg0, object arg1, object arg2)
        {
            try
            {
                string Msg = string.Format(format, arg0, arg1, arg2);
                WriteTrace(Msg);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

        /// <summary>
        /// Write to trace.  String.
        /// </summary>
        /// <param name="value">String</param>
        public static void Write(string value)
        {
            try
            {
                // No formatting is done on this path, so braces in value are written literally.
                WriteTrace(value);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

        /// <summary>
        /// Write to trace.  One parameter.
        /// </summary>
        /// <param name="arg">Object</param>
        public static void Write(object arg)
        {
            try
            {
                // A null arg throws NullReferenceException at ToString, and the catch reports it
                // like any other failure.
                WriteTrace(arg.ToString());
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

        /// <summary>
        /// Write to trace.  One parameter.
        /// </summary>
        /// <param name="value">Integer</param>
        public static void Write(int value)
        {
            try
            {
                // An int argument binds to this overload rather than Write(object).
                WriteTrace(value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Trace.cs", "Write", e) ;
            }
        }

#endregion
#region Debug

        /// <summary>
        /// Debug trace.  Array of parameters.  Writes nothing.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg">Array of Objects</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugWrite(string format, object[] arg)
        {
        }

        /// <summary>
        /// Debug trace.  One parameter.  Writes nothing.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg">One Object</param>
        [System.Diagnostics.Conditional("DEBUG")] public static void DebugWrite(string format, object arg)
        {
        }

        /// <summary>
        /// Debug trace.  Two parameters.  Writes nothing.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg0">Two Objects</param>
        /// <param name="arg1">Two Objects</param>
        [System.Diagnostics.Conditional("DEBUG")] public static void DebugWrite(string format, object arg0, object arg1)
        {
        }

        /// <summary>
        /// Debug trace.  Three parameters.  Writes nothing.
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="arg0">Three Objects</param>
        /// <param name="arg1">Three Objects</param>
        /// <param name="arg2">Three Objects</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugWrite(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Debug trace.  String.  Writes nothing.
        /// </summary>
        /// <param name="value">String</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugWrite(string value)
        {
        }

        /// <summary>
        /// Debug trace.  One parameter.  Writes nothing.
        /// </summary>
        /// <param name="arg">Object</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugWrite(object arg)
        {
        }

        /// <summary>
        /// Debug trace.  One parameter.  Writes nothing.
        /// </summary>
        /// <param name="value">Integer</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugWrite(int value)
        {
        }

        #endregion

        /// <summary>
        /// Changing where trace text goes only requires changing this call. An exception thrown by
        /// Adapt.Trace surfaces in the calling Write's catch.
        /// </summary>
        private static void WriteTrace(string str)
        {
            Adapt.Trace(str) ;
        }

    }
}
