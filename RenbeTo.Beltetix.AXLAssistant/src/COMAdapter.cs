/*
 * Exposes a COM class that the host creates by the GUID and ProgId below, implementing the host's
 * IAssist2 and ICBusCheckAllHandler hooks. Each method passes its arguments unchanged to the
 * AXLAssistant object that AXLAssistant.Instance returns when the adapter is built, and that call
 * fills any out parameters. The adapter holds no state of its own beyond that reference and a
 * logger, so it enforces no order between Init, the checks and Term.
 */
using System.Runtime.InteropServices;
using LAYERLib2;
using TopologyLib;
using RenbeTo.Beltetix.Logging;

namespace RenbeTo.Beltetix.AXL.Assistant
{
    /// <summary>
    /// The class the host creates by this GUID and ProgId; it forwards every hook to the one
    /// shared AXLAssistant.
    /// </summary>
    [Guid("0100FFE0-2409-43F1-8BAC-7D0643B6159E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("DALBEREX.AXLAssistant.AXLAssistantImpl.7")]
    public class COMAdapter : IAssist2, ICBusCheckAllHandler
    {
        /// <summary>
        /// Used only for the creation message in the constructor.
        /// </summary>
        private IAXLogger logger;
        /// <summary>
        /// Captured once per adapter, and every call goes to it, so adapters that get the same
        /// Instance share its state.
        /// </summary>
        private AXLAssistant singletonInstance;

        public COMAdapter()
        {
            logger = LoggerFactory.GetLogger("AXLAssistant");
            logger.Debug("AXLAssistant adapter created");

            // Read after logging, so the creation message is written even if getting the instance
            // throws.
            singletonInstance = AXLAssistant.Instance;
        }

        /// <summary>
        /// Both arguments arrive as untyped COM objects; any conversion to topology and layer types
        /// is left to the singleton's two-argument Init.
        /// </summary>
        public void Init(object pdispTopology, object pdispLayer)
        {
            singletonInstance.Init(pdispTopology, pdispLayer);
        }

        /// <summary>
        /// Forwarded without a check, so what Term does without an earlier Init depends on the
        /// singleton.
        /// </summary>
        public void Term()
        {
            singletonInstance.Term();
        }

        public void NewProjectCreated()
        {
            singletonInstance.NewProjectCreated();
        }

        /// <summary>
        /// The forwarded call assigns the out parameters, which is why this method never sets them
        /// itself.
        /// </summary>
        public void CheckAll(out string pbstrErrMsg, IComponent3 piCompRoot, out ICharacteristic3 piCharErr1, out ICharacteristic3 piCharErr2, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckAll(out pbstrErrMsg, piCompRoot, out piCharErr1, out piCharErr2, out UUIDOfErrorDB);
        }

        /// <summary>
        /// The Drag and Drop checks for insert, move and replace come as separate pairs, and each
        /// is forwarded to its own counterpart.
        /// </summary>
        public void CheckInsertDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckInsertDrag(out pbstrErrMsg, piCompRoot, piCompIns, piCompDest, bAsChild, out UUIDOfErrorDB);
        }

        public void CheckInsertDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckInsertDrop(out pbstrErrMsg, piCompRoot, piCompIns, piCompDest, bAsChild, out UUIDOfErrorDB);
        }

        public void CheckMoveDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckMoveDrag(out pbstrErrMsg, piCompRoot, piCompMove, piCompDest, bAsChild, out UUIDOfErrorDB);
        }

        public void CheckMoveDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckMoveDrop(out pbstrErrMsg, piCompRoot, piCompMove, piCompDest, bAsChild, out UUIDOfErrorDB);
        }

        /// <summary>
        /// Unlike insert and move, replace passes no bAsChild flag.
        /// </summary>
        public void CheckReplaceDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett, IComponent3 piCompReplace, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckReplaceDrag(out pbstrErrMsg, piCompRoot, piCompPalett, piCompReplace, out UUIDOfErrorDB);
        }

        public void CheckReplaceDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett, IComponent3 piCompReplace, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckReplaceDrop(out pbstrErrMsg, piCompRoot, piCompPalett, piCompReplace, out UUIDOfErrorDB);
        }

        public void CheckDelete(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piComp, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDelete(out pbstrErrMsg, piCompRoot, piComp, out UUIDOfErrorDB);
        }

        public void CheckPropertyChange(out string pbstrErrMsg, IComponent3 piCompRoot, ISimpleData3 pData, object vValue, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckPropertyChange(out pbstrErrMsg, piCompRoot, pData, vValue, out UUIDOfErrorDB);
        }

        public void CheckConnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckConnect(out pbstrErrMsg, piCompRoot, piCharConn1, piCharConn2, out UUIDOfErrorDB);
        }

        public void CheckDisconnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDisconnect(out pbstrErrMsg, piCompRoot, piCharConn1, piCharConn2, out UUIDOfErrorDB);
        }

        public void CheckNewDevice(out string pbstrErrMsg, IComponent3 piComponent3, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckNewDevice(out pbstrErrMsg, piComponent3, out UUIDOfErrorDB);
        }

        /// <summary>
        /// This second CheckAll overload returns nothing and takes window names as strings instead
        /// of reporting through out parameters.
        /// </summary>
        public void CheckAll(IComponent3 piComp, string StatusWindow, string ErrorWindow, string WarningWindow)
        {
            singletonInstance.CheckAll(piComp, StatusWindow, ErrorWindow, WarningWindow);
        }
    }
}
