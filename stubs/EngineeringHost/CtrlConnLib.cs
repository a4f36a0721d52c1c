// Stand-in for the engineering tool's CTRLCONNLib: the connection to an INTERBUS controller, a
// device. The controller is simulated in memory: an input and an output process image read and
// written over DTI, a mailbox that answers the read services from the images, a diagnostic
// register with the bus in RUN, outputs wired back to the inputs, a process data object being
// the two input bytes at twice its index, and a flash folder (the "flash" folder in the current directory,
// or the CTRLCONN_FLASH environment variable) that files are read from. Events are
// raised on a pool thread after the call returns, as the COM server raises them.
using System;
using System.IO;

namespace CTRLCONNLib
{
    public enum IBS_BUILD_DEV_ARRAY { IBS_BUILD_DEV_ARRAY_D32_PLC }

    public enum IBS_REFRESH_STATE { IBS_REFRESH_STATE_ALL }

    public enum IBS_CONTROLLER_STATE { IBS_CONTROLLER_STATE_READY, IBS_CONTROLLER_STATE_ACTIVE, IBS_CONTROLLER_STATE_RUN, IBS_CONTROLLER_STATE_ERROR }

    public delegate void ControllerEventHandler();

    public interface Controller
    {
        int DiagBitReg { get; }
        void EstablishConnection(string commWay, string password);
        void DestroyConnection();
        void SendMbxRequest(ref short[] request, out short[] response);
        int DTI_WriteData(short length, short offset, short consistency, ref byte[] data);
        int DTI_ReadData(short length, short offset, short consistency, short bufferLength, out byte[] data);
        void RefreshDeviceArray(IBS_BUILD_DEV_ARRAY kind);
        void RefreshStateEx(IBS_REFRESH_STATE kind);
        void GetState(out IBS_CONTROLLER_STATE state);
        int SetD32File(string file);
        int ReadFileFromFlash(string localFile, string flashFile);
        string GetConnectionErrorMessage(string language);

        event ControllerEventHandler BusReady;
        event ControllerEventHandler BusError;
        event ControllerEventHandler BusActive;
        event ControllerEventHandler BusRun;
        event ControllerEventHandler SysfailSet;
        event ControllerEventHandler SysfailReset;
        event ControllerEventHandler Online;
        event ControllerEventHandler Offline;
        event ControllerEventHandler NoConnection;
        event ControllerEventHandler ConnectionReleased;
    }

    public class ControllerClass : Controller
    {
        private const int Run = 0x20, Active = 0x40, Ready = 0x80;
        private const short ReadPdo = 0x0335, ReadMpm = 0x0331;

        private readonly byte[] inputs = new byte[4096];
        private readonly byte[] outputs = new byte[4096];
        private bool connected;
        private string flashFolder = "";
        private string lastError = "";

        public event ControllerEventHandler BusReady;
        public event ControllerEventHandler BusError;
        public event ControllerEventHandler BusActive;
        public event ControllerEventHandler BusRun;
        public event ControllerEventHandler SysfailSet;
        public event ControllerEventHandler SysfailReset;
        public event ControllerEventHandler Online;
        public event ControllerEventHandler Offline;
        public event ControllerEventHandler NoConnection;
        public event ControllerEventHandler ConnectionReleased;

        public int DiagBitReg { get; private set; }

        /// <summary>
        /// Connects when the communication path names this machine ("...:localhost" or
        /// "...:127.0.0.1"); anything else raises NoConnection.
        /// </summary>
        public void EstablishConnection(string commWay, string password)
        {
            string host = commWay.Substring(commWay.LastIndexOf(':') + 1).Trim();
            if (host != "localhost" && host != "127.0.0.1")
            {
                lastError = "No connection to " + commWay;
                Raise(NoConnection);
                return;
            }
            connected = true;
            DiagBitReg = Run | Active | Ready;
            flashFolder = Environment.GetEnvironmentVariable("CTRLCONN_FLASH") ?? Path.Combine(Directory.GetCurrentDirectory(), "flash");
            lastError = "";
            Raise(Online, BusRun);
        }

        public void DestroyConnection()
        {
            if (connected)
            {
                connected = false;
                DiagBitReg = 0;
                Raise(ConnectionReleased);
            }
        }

        /// <summary>
        /// Answers READ_PDO (word 6 = byte count, data from word 7, from the input image at the
        /// PD index) and READ_MPM (offset echoed in word 3, data from word 5, from the input image);
        /// any other service is confirmed with result 0.
        /// </summary>
        public void SendMbxRequest(ref short[] request, out short[] response)
        {
            response = null;
            if (!connected)
            {
                return;
            }
            short code = request[0];
            if (code == ReadPdo)
            {
                int length = 2;
                response = new short[7 + (length + 1) / 2];
                response[1] = (short)(response.Length - 2);
                response[6] = (short)length;
                CopyWords(inputs, request[4] * length, length, response, 7);
            }
            else if (code == ReadMpm)
            {
                int length = request[3] * 2;
                response = new short[5 + request[3]];
                response[1] = (short)(response.Length - 2);
                response[3] = request[2];
                response[4] = request[3];
                CopyWords(inputs, request[2], length, response, 5);
            }
            else
            {
                response = new short[] { (short)(code | 0x8000), 1, 0 };
            }
            if (response.Length > 3)
            {
                response[0] = (short)(code | 0x8000);
            }
        }

        private static void CopyWords(byte[] image, int offset, int length, short[] target, int start)
        {
            for (int i = 0; i < length && offset + i < image.Length; i++)
            {
                int word = start + i / 2;
                target[word] = (short)(i % 2 == 0 ? image[offset + i] << 8 : (target[word] | image[offset + i]));
            }
        }

        /// <summary>Writes the output image; returns 1 on success, 0 when offline or out of range.</summary>
        public int DTI_WriteData(short length, short offset, short consistency, ref byte[] data)
        {
            if (!connected || offset < 0 || offset + length > outputs.Length)
            {
                return 0;
            }
            Array.Copy(data, 0, outputs, offset, length);
            Array.Copy(data, 0, inputs, offset, length);
            return 1;
        }

        /// <summary>
        /// Reads the output image when the consistency word carries 4096 (the outputs area),
        /// else the input image; returns 1 on success.
        /// </summary>
        public int DTI_ReadData(short length, short offset, short consistency, short bufferLength, out byte[] data)
        {
            data = new byte[bufferLength];
            byte[] image = (consistency & 4096) != 0 ? outputs : inputs;
            if (!connected || offset < 0 || offset + length > image.Length)
            {
                return 0;
            }
            Array.Copy(image, offset, data, 0, Math.Min(length, bufferLength));
            return 1;
        }

        public void RefreshDeviceArray(IBS_BUILD_DEV_ARRAY kind)
        {
        }

        public void RefreshStateEx(IBS_REFRESH_STATE kind)
        {
        }

        public void GetState(out IBS_CONTROLLER_STATE state)
        {
            state = (DiagBitReg & Run) != 0 ? IBS_CONTROLLER_STATE.IBS_CONTROLLER_STATE_RUN :
                (DiagBitReg & Active) != 0 ? IBS_CONTROLLER_STATE.IBS_CONTROLLER_STATE_ACTIVE : IBS_CONTROLLER_STATE.IBS_CONTROLLER_STATE_READY;
        }

        /// <summary>Returns 1 when the bus configuration file exists.</summary>
        public int SetD32File(string file)
        {
            return File.Exists(file.Replace('\\', Path.DirectorySeparatorChar)) ? 1 : 0;
        }

        /// <summary>Copies a file from the controller's flash folder; returns 1 on success.</summary>
        public int ReadFileFromFlash(string localFile, string flashFile)
        {
            string source = Path.Combine(flashFolder, flashFile);
            if (!connected || !File.Exists(source))
            {
                return 0;
            }
            File.Copy(source, localFile, true);
            return 1;
        }

        public string GetConnectionErrorMessage(string language)
        {
            return lastError;
        }

        private static void Raise(params ControllerEventHandler[] handlers)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                foreach (ControllerEventHandler handler in handlers)
                {
                    if (handler != null)
                    {
                        handler();
                    }
                }
            });
        }
    }
}
