/*
 * Typed list and event payload for Method objects. MethodCollection holds Method instances on top
 * of ArrayList. MethodReadyEventArgs carries the success flag and result object that a run
 * callback returns, and that MethodReady handlers and commit callbacks receive.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    using System;
    using System.Collections;
    using DRAVEVIO.Robotics.Diagnostics;

    public class MethodCollection : ArrayList
    {
        #region Constructor
        public MethodCollection()
        {
            // Registers each new collection with ObjectTracker from the diagnostics namespace.
            ObjectTracker.Add(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Hides the ArrayList indexer so reads come back as Method. An out-of-range index or a
        /// non-Method item goes to ExceptionHelp.GenerateException, and null is returned only if
        /// that call returns.
        /// </summary>
        public new Method this[int index]
        {
            get
            {
                try
                {
                    return (Method)base[index];
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_this", ex);
                }

                return null;
            }

            set
            {
                try
                {
                    base[index] = value;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set_this", ex);
                }
            }
        }
        #endregion
    }

    //Result of the command .., the actual value would be a Collection of MethodParameters:
    public class MethodReadyEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// Defaults to false, so constructors without a success argument produce a failed result.
        /// </summary>
        private bool _success;
        private object _result;
        #endregion

        #region Constructors
        public MethodReadyEventArgs()
        {
            ObjectTracker.Add(this);
        }

        public MethodReadyEventArgs(object result)
        {
            _result = result;
        }

        public MethodReadyEventArgs(bool success)
        {
            _success = success;
        }

        public MethodReadyEventArgs(object result, bool success)
        {
            _result = result;
            _success = success;
        }
        #endregion

        //Indicates if result was ok.
        public bool Success
        {
            get { return _success; }
        }

        //Value is valid only of Success is true..
        //Can be null when calling a method that returns void.
        public object Result
        {
            get { return _result; }
        }
    }
}
