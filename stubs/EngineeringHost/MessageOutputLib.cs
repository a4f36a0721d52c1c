// Stand-in for the engineering tool's MWTMESSAGEOUTPUTLib: the message window. A submitted
// message is printed to standard output as "[window] severity: text".
using System;

namespace MWTMESSAGEOUTPUTLib
{
    public enum MWTSeverity { MWT_SEVERITY_INFORMATION = 0, MWT_SEVERITY_WARNING = 1, MWT_SEVERITY_ERROR = 2, MWT_SEVERITY_CRITICAL = 3 }

    public enum MwtSeverity { mwtSevError = 2, mwtSevErrorInstant = 4 }

    public enum messageSeverityType { messageSeverityTypeInformation = 0, messageSeverityTypeWarning = 1, messageSeverityTypeError = 2 }

    public interface IMessage
    {
        string MessageText { get; set; }
        /// <summary>A number or one of the severity enums.</summary>
        object Severity { get; set; }
        string HelpFile { get; set; }
        int HelpId { get; set; }
        string OutputWindow { get; set; }
        bool ActivateWindow { get; set; }
        void Submit();
    }

    public interface IWriteMessage
    {
        IMessage NewEntry();
    }

    public class MWTMessageWriterClass : IWriteMessage
    {
        public IMessage NewEntry()
        {
            return new Message();
        }

        private class Message : IMessage
        {
            public string MessageText { get; set; }
            public object Severity { get; set; }
            public string HelpFile { get; set; }
            public int HelpId { get; set; }
            public string OutputWindow { get; set; }
            public bool ActivateWindow { get; set; }

            public void Submit()
            {
                string[] names = { "information", "warning", "error", "critical", "error" };
                int level = Severity == null ? 0 : Convert.ToInt32(Severity);
                string name = level >= 0 && level < names.Length ? names[level] : "severity " + level;
                Console.WriteLine("[" + OutputWindow + "] " + name + ": " + MessageText);
            }
        }
    }
}
