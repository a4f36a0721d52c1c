namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This class allows to build a test mode configuration. This configuration can be
    /// supplied to a controller connection. The controller connection accesses process data
    /// values relying on the given configuration. This allows access to simulated process data.
    /// instead of controller values. This is helpful if doing test, demo and simulation work.
    /// </summary>
    public class TestModeConfig
    {
        /// <summary>
        /// Defaults describe a controller where connect, read and write all succeed, each taking
        /// 200 ms.
        /// </summary>
        private bool connectSuccess = true;
        private bool readSuccess = true;
        private bool writeSuccess = true;
        private int readDurationMilliSeconds = 200;
        private int writeDurationMilliSeconds = 200;

        public TestModeConfig()
        {
        }


        /// <summary>
        /// Values are stored as given, with no range check on the durations; the object is
        /// read-only afterwards.
        /// </summary>
        public TestModeConfig(bool connectSuccess, bool readSuccess, bool writeSuccess, int readDurationMilliSeconds, int writeDurationMilliSeconds)
        {
            this.connectSuccess = connectSuccess;
            this.readSuccess = readSuccess;
            this.writeSuccess = writeSuccess;
            this.readDurationMilliSeconds = readDurationMilliSeconds;
            this.writeDurationMilliSeconds = writeDurationMilliSeconds;
        }

        public bool ConnectSuccess
        {
            get { return connectSuccess; }
        }

        public bool ReadSuccess
        {
            get { return readSuccess; }
        }

        public bool WriteSuccess
        {
            get { return writeSuccess; }
        }

        public int WriteDurationMilliSeconds
        {
            get { return writeDurationMilliSeconds; }
        }

        public int ReadDurationMilliSeconds
        {
            get { return readDurationMilliSeconds; }
        }
    }
}
