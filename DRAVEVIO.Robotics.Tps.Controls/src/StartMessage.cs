namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Sent as the Data of a "WARN_AT_START"/"EDITOR_READY_TO_EXECUTE" reflector message before a
    /// start. A subscriber that is not ready clears ReadyToExecute and the start is not made.
    /// </summary>
    public class StartMessage
    {
        private bool _readyToExecute;
        private bool _buttonCursorVisible;

        public StartMessage(bool readyToExecute, bool buttonCursorVisible)
        {
            _readyToExecute = readyToExecute;
            _buttonCursorVisible = buttonCursorVisible;
        }

        public bool ReadyToExecute
        {
            get { return _readyToExecute; }
            set { _readyToExecute = value; }
        }

        public bool ButtonCursorVisible
        {
            get { return _buttonCursorVisible; }
        }
    }

    /// <summary>
    /// Whether the clients are asked before a start (WarnAtStart), and whether they show the
    /// button cursor while asked. Both are off until a client turns them on.
    /// </summary>
    public class WarnAtStartProperties
    {
        private static bool _warnAtStart;
        private static bool _buttonCursorVisible;

        public static bool WarnAtStart
        {
            get { return _warnAtStart; }
            set { _warnAtStart = value; }
        }

        public static bool ButtonCursorVisible
        {
            get { return _buttonCursorVisible; }
            set { _buttonCursorVisible = value; }
        }
    }

    /// <summary>
    /// The "level" of the TaskPanelSettings section: Task starts the tasks selected in the task
    /// panel, Color the tasks with the same colour as the program.
    /// </summary>
    public enum TaskPanelSetting
    {
        Color,
        Task
    }
}
