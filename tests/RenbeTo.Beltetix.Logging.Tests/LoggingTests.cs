/*
 * Checks that LoggerFactory loggers and SimpleLogger write formatted lines to Fieldbus.log, next
 * to the logging assembly. NewLines captures only the text that an action appends to that file.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RenbeTo.Beltetix.Logging.Tests
{
    [TestClass]
    public class LoggingTests
    {
        static string NewLines(Action log)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(LoggerFactory).Assembly.Location), "Fieldbus.log");
            // Remembers the current length so that only the new lines are read; a file that does
            // not exist yet counts as empty.
            long start = File.Exists(file) ? new FileInfo(file).Length : 0;
            log();
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [TestMethod]
        public void GetLoggerWritesToTheConfiguredFile()
        {
            IAXLogger logger = LoggerFactory.GetLogger("Tests.Job");
            Assert.IsTrue(logger.IsDebugEnabled());
            string lines = NewLines(() => { logger.Warning("bus stopped"); logger.Error(new InvalidOperationException("no master")); });
            // The level is padded to five characters and followed by the logger name, a dash and
            // the message; an exception is logged as its type and message.
            StringAssert.Contains(lines, "WARN  Tests.Job - bus stopped");
            StringAssert.Contains(lines, "ERROR Tests.Job - System.InvalidOperationException: no master");
        }

        [TestMethod]
        public void SimpleLoggerLogsUnderCOMLoggerUntilInitNamesIt()
        {
            SimpleLogger script = new SimpleLogger();
            Assert.AreEqual(1, script.IsInfoEnabled);
            string lines = NewLines(() => { script.Info("first"); script.Init("Script"); script.Fatal("second"); });
            // Until Init gives it a name, SimpleLogger writes under COMLogger.
            StringAssert.Contains(lines, "INFO  COMLogger - first");
            StringAssert.Contains(lines, "FATAL Script - second");
        }
    }
}
