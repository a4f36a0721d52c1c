namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    using System;
    using System.Threading;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics;

    /// <summary>
    /// A method to a request call
    /// </summary>
    public class Method : FPBase
    {
        #region Fields
        //Name of the method (function/servant/skill) .. etc
        private string _name;

        //A short name for the method - used only with multi-function calls ...
        private string _shortName;

        //Required grant to run the method:
        private string _requiredGrant;

        //Parameters of the method and its results
        private MethodParameterCollection _parameters;
        /// <summary>
        /// _result and _success are set only in OnMethodReady, and Commit reads them from there.
        /// </summary>
        private object _result;

        //True if successfulley run the method
        private bool _success;

        //Delegate method to run 
        public RunMethodDelegate RunMethodCallback;

        //Delegate method to commit the result values to the controller
        public CommitMethodDelegate CommitMethodCallback;
        #endregion

        #region Events
        private MethodReadyEventHandler _evtMethodReady;

        /// <summary>
        /// Event to notify when the callback method has function run
        /// </summary>
        public event MethodReadyEventHandler MethodReady
        {
            add
            {
                try
                {
                    // Combine and Remove accept a null current list, so the first add and the last
                    // remove work without checks.
                    _evtMethodReady = (MethodReadyEventHandler) System.Delegate.Combine(_evtMethodReady, value);
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "add_MethodReady", ex);
                }
            }

            remove
            {
                try
                {
                    _evtMethodReady = (MethodReadyEventHandler)System.Delegate.Remove(_evtMethodReady, value);
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "remove_MethodReady", ex);
                }
            }
        }
        #endregion

        #region Poperties
        /// <summary>
        /// Get the method name ..
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Get the method short name (used when needing individual references ..)
        /// </summary>
        public string ShortName
        {
            get { return _shortName; }
        }

        /// <summary>
        /// Get the required grant to run the method successfulley
        /// </summary>
        public string RequiredGrant
        {
            get { return _requiredGrant; }
        }

        /// <summary>
        /// Get the collection of parameters for running the method
        /// </summary>
        public MethodParameterCollection Parameters
        {
            get
            {
                if (_parameters == null)
                    _parameters = new MethodParameterCollection();

                return _parameters;
            }
        }
        #endregion

        public Method(string name, string shortName, string requiredGrant)
        {
            _name = name;
            _shortName = shortName;
            _requiredGrant = requiredGrant;
            _success = false;
        }

        #region Private methods
        /// <summary>
        ///  Actually runs the method. Calls OnMethodReady when finished
        /// </summary>
        private void RunMethodEx()
        {
            MethodReadyEventArgs e;

            // Locking on the instance serialises runs of the same Method. The event is raised
            // after the lock is released.
            lock (this)
            {
                try
                {
                    if (RunMethodCallback != null)
                    {
                        DclConsole.WriteLine("[Dcl.Motion] Before calling method {0}...", Name);
                        // This passes the _parameters field, which stays null until the Parameters
                        // property has been read.
                        e = RunMethodCallback(this, _parameters);
                        // A callback that returns null counts as a failure.
                        if (e == null)
                            e = new MethodReadyEventArgs(false);

                        DclConsole.WriteLine("[Dcl.Motion] After calling method {0} returns: {1}...", Name, e.Success.ToString());
                    }
                    else
                        e = new MethodReadyEventArgs(false);
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.TraceHandledSystemExceptions(this, "RunMethodEx", ex, string.Format(
                    "[Dcl.Motion] Error calling {0}!", Name));

                    // Exceptions from the callback never leave the worker thread; they are traced
                    // and turned into a failed result.
                    e = new MethodReadyEventArgs(false);
                }
            }

            //This method is called in a different thread, so when we receive the answer,
            //we notify it through OnMethodReady.
            OnMethodReady(e);
        }

        /// <summary>
        /// Calls MethodReady event
        /// </summary>
        /// <param name="me"></param>
        protected virtual void OnMethodReady(MethodReadyEventArgs me)
        {
            try
            {
                //Keep a copy of the method results and success:
                _result = me.Result;
                _success = me.Success;

                // Subscribe to MethodReady before RunMethod. With no handler nothing is raised;
                // the result has been stored either way.
                _evtMethodReady?.Invoke(this, me);
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "OnMethodReady", ex);
            }
            catch(System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "OnMethodReady", e);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Starts the thread to runs the method (asynchronous).
        /// </summary>
        public void RunMethod()
        {
            try
            {
                DclConsole.WriteLine("Launching Thread ...");

                ThreadStart t = new ThreadStart(this.RunMethodEx);
                Thread buf = new Thread(t);
                // Returns as soon as the thread starts. The outcome arrives only through
                // MethodReady, raised on the worker thread.
                buf.Start();
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "RunMethod", e);
            }
        }

        /// <summary>
        /// Makes actual changes to the controller.
        /// </summary>
        public void Commit()
        {
            // Commit is only allowed after a run that reported success, and it passes the cached
            // result to the commit delegate.
            if (!_success)
                throw new InvalidOperationException("Method has not be run succesfully");

            if (CommitMethodCallback == null)
                throw new InvalidOperationException("Method has not a Commit delegate defined.");

            try
            {
                CommitMethodCallback(this, new MethodReadyEventArgs(_result, _success));
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Commit", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Commit", e);
            }
        }

        /// <summary>
        /// Creates a deep copy of the Method
        /// </summary>
        public Method CloneDeep()
        {
            try
            {
                // Copies the names, the grant and cloned parameters only. The callbacks, event
                // handlers, result and success flag are not copied.
                Method m = new Method(_name, _shortName, _requiredGrant);

                foreach (MethodParameter p in Parameters)
                {
                    m.Parameters.Add(p.Clone());
                }

                return m;
            }
            catch(System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "CloneDeep", e);
            }

            return null;
        }
        #endregion
    }
}
