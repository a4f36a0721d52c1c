/*
 * Configures log4net once from a "log4net.config" file in the directory of this assembly, then
 * hands out named log4net loggers. The first read of Instance runs the constructor, so any
 * GetLogger call made through Instance comes after configuration.
 */
using System;
using System.IO;
using log4net;
using System.Reflection;

namespace RenbeTo.Beltetix.Logging.Log4NetAdapter
{
    internal class Log4NetSingleton
    {
        #region Private Memebers

        private static volatile Log4NetSingleton instance;
        private static Object monitorObject = new Object();

        private Log4NetSingleton()
        {
            //Get log4net config file
            string assemblyLocation = Assembly.GetAssembly(typeof(Log4NetSingleton)).Location;
            assemblyLocation = Path.Combine(Path.GetDirectoryName(assemblyLocation), "log4net.config");

            //Initialize and Configure the Logger
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(assemblyLocation));
        }

        #endregion

        #region Public Members

        public static Log4NetSingleton Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (monitorObject)
                    {
                        // Checked again under the lock because two threads can both pass the outer
                        // check; without it the configuration would run twice.
                        if (instance == null)
                        {
                            instance = new Log4NetSingleton();
                        }
                    }
                }
                return instance;
            }
        }

        public ILog GetLogger(string sName)
        {
            return LogManager.GetLogger(sName);
        }

        #endregion
    }
}
