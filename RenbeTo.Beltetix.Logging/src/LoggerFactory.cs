using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using RenbeTo.Beltetix.Logging.Log4NetAdapterInterfaces;

namespace RenbeTo.Beltetix.Logging
{

    /// <summary>
    /// Configures and creates loggers.
    /// </summary>
    public abstract class LoggerFactory
    {
        /// <summary>
        /// Check if a blackbox process is running on the same machine
        /// </summary>
        static bool blackBoxRunnging = false;

        /// <summary>
        /// The adapter with its wrapped logger implementation.
        /// loggerFactory is used to check if the adapter assembly could be loaded.
        /// </summary>
        private static ILoggerFactory loggerFactory = null;

        /// <summary>
        /// Runs once per process before the first GetLogger, so a recorder process started later is
        /// never seen. The match is exact after lowercasing the process name.
        /// </summary>
        static LoggerFactory ()
        {
            Process[] processes = Process.GetProcesses();
            foreach ( Process p in processes )
            {
                string processName;
                // A process that ended after the listing has no name any more.
                try { processName = p.ProcessName; }
                catch ( InvalidOperationException ) { continue; }
                if ( processName.ToLower().CompareTo("blackbox") == 0)
                {
                    blackBoxRunnging = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Creates/Gets a logger for the specified name
        /// </summary>
        /// <param name="name">The name of the logger</param>
        /// <returns>An IAXLogger implementation</returns>
        public static IAXLogger GetLogger ( string name )
        {
            // Returned even when no adapter loads; it then drops every message and reports every
            // level as disabled.
            LoggerImpl customLogger = new LoggerImpl();

            // Once a factory loads, it stays in the static field. While none has loaded, every
            // call retries both adapters, including the file checks.
            if ( LoggerFactory.loggerFactory == null )
            {
                // Try to load AppSightLoggerAdapter.dll
                try
                {
                    // Any failure here, such as a missing type or a load error, is swallowed, so
                    // the caller falls through to the log4net attempt instead of failing.
                    if ( blackBoxRunnging == true )
                    {
                        string assemblyPath = typeof(RenbeTo.Beltetix.Logging.LoggerFactory).Assembly.Location;
                        // Keeps the directory of this assembly, so "C:\Tools\AXLogger.dll" becomes
                        // "C:\Tools\AppSightLoggerAdapter.dll".
                        assemblyPath = assemblyPath.Remove(assemblyPath.LastIndexOf('\\'))+"\\AppSightLoggerAdapter.dll";

                        if ( File.Exists(assemblyPath) == true ) 
                        {
                            // Loading is by assembly name, so the file check only gates the
                            // attempt; the runtime resolves the assembly through its normal
                            // probing.
                            Assembly adapterAssembly = Assembly.Load("AppSightLoggerAdapter");
                            Type adapterFactoryType = adapterAssembly.GetType("RenbeTo.Beltetix.Logging.AppSightLoggerAdapter.LoggerFactory");							
                            // "as" yields null if the type does not implement ILoggerFactory, and
                            // then the log4net attempt runs.
                            LoggerFactory.loggerFactory = Activator.CreateInstance(adapterFactoryType) as ILoggerFactory;							
                        } 
                    }
                }
                catch (Exception) {}
            }

            if ( LoggerFactory.loggerFactory == null )
            {
                // Try to load log4net Adapter for Log4Net Implementation
                try
                {
                    string assemblyPath = typeof(RenbeTo.Beltetix.Logging.LoggerFactory).Assembly.Location;
                    assemblyPath = Path.Combine(Path.GetDirectoryName(assemblyPath), "Log4NetAdapter.dll");

                    string log4NetPath = typeof(RenbeTo.Beltetix.Logging.LoggerFactory).Assembly.Location;
                    // Both paths share the same directory, so the separator index taken from the
                    // adapter path also cuts this one at the directory.
                    log4NetPath = Path.Combine(Path.GetDirectoryName(log4NetPath), "log4net.dll");

                    // Both the adapter and log4net must sit next to this assembly; otherwise
                    // logging stays disabled.
                    if ( File.Exists(assemblyPath) == true && File.Exists(log4NetPath) == true ) 
                    {
                        Assembly adapterAssembly = Assembly.Load("Log4NetAdapter");
                        Type adapterFactoryType = adapterAssembly.GetType("RenbeTo.Beltetix.Logging.Log4NetAdapter.LoggerFactory");
                        LoggerFactory.loggerFactory = Activator.CreateInstance(adapterFactoryType) as ILoggerFactory;						
                    } 
                }
                catch (Exception) {}
            }

            // If factory created by correct class, get logger from it
            if ( LoggerFactory.loggerFactory != null )
            {
                // Get actual Log4Net Logger
                ILog4NetAdapter log4NetLogger = loggerFactory.GetLogger ( name );
                // Set it in CustomLogger
                customLogger.SetLog4NetAdapter ( log4NetLogger );
            }

            // Each call returns a new wrapper, even for a name that was requested before.
            return customLogger;
        }
    }
}
