/*
 * Exposes the C-Bus assistant to COM clients and forwards every call to CBusAssistant.Instance.
 * Each adapter object takes that same instance in its constructor, so Init, Term and all checks
 * reach one shared object rather than one object per adapter. The insert, move and replace drag
 * and drop entry points all map onto CheckDrag and CheckDrop, and only the ActionType argument
 * tells them apart. Out parameters are filled by the assistant and returned to the caller
 * unchanged.
 */
using System.Runtime.InteropServices;
using LAYERLib2;
using TopologyLib;
using RenbeTo.Beltetix.Logging;

namespace RenbeTo.Beltetix.CBus.Assistant
{
    /// <summary>
    /// The GUID and ProgId fix this class's COM registration identity. With
    /// ClassInterfaceType.None, clients reach the class only through IAssist2 and
    /// ICBusCheckAllHandler.
    /// </summary>
    [Guid("0100FFDF-2409-43F1-8BAC-7D0643B6159E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("DALBEREX.CBusAssistant.CBusAssistantImpl.7")]
    public class COMAdapter : IAssist2, ICBusCheckAllHandler
    {
        /// <summary>
        /// Obtained under the name "CBusAssistant". Within this class it is written to only once,
        /// when the adapter is constructed.
        /// </summary>
        private IAXLogger logger;
        /// <summary>
        /// A reference to CBusAssistant.Instance, taken once per adapter in the constructor.
        /// </summary>
        private CBusAssistant singletonInstance;

        public COMAdapter()
        {
            logger = LoggerFactory.GetLogger("CBusAssistant");
            logger.Debug("CBusAssistant created");

            singletonInstance = CBusAssistant.Instance;
        }

        /// <summary>
        /// Both COM objects are passed through untouched, as plain object references.
        /// </summary>
        public void Init(object pdispTopology, object pdispLayer)
        {
            singletonInstance.Init(pdispTopology, pdispLayer);
        }

        public void Term()
        {
            singletonInstance.Term();
        }

        public void NewProjectCreated()
        {
            singletonInstance.NewProjectCreated();
        }

        public void CheckAll(out string pbstrErrMsg, IComponent3 piCompRoot, out ICharacteristic3 piCharErr1, out ICharacteristic3 piCharErr2, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckAll(out pbstrErrMsg, piCompRoot, out piCharErr1, out piCharErr2, out UUIDOfErrorDB);
        }

        /// <summary>
        /// Insert and Move call the same CheckDrag and CheckDrop methods. The ActionType argument
        /// is the only thing that tells the two operations apart on the assistant side.
        /// </summary>
        public void CheckInsertDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDrag(out pbstrErrMsg, piCompRoot, piCompIns, piCompDest, bAsChild, out UUIDOfErrorDB, CBusAssistant.ActionType.Insert);
        }

        public void CheckInsertDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDrop(out pbstrErrMsg, piCompRoot, piCompIns, piCompDest, bAsChild, out UUIDOfErrorDB, CBusAssistant.ActionType.Insert);
        }

        public void CheckMoveDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDrag(out pbstrErrMsg, piCompRoot, piCompMove, piCompDest, bAsChild, out UUIDOfErrorDB, CBusAssistant.ActionType.Move);
        }

        public void CheckMoveDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDrop(out pbstrErrMsg, piCompRoot, piCompMove, piCompDest, bAsChild, out UUIDOfErrorDB, CBusAssistant.ActionType.Move);
        }

        /// <summary>
        /// Replace has no as-child choice, so 0 is passed for bAsChild. The palette component goes
        /// in the inserted-component slot, and the component being replaced goes in the destination
        /// slot.
        /// </summary>
        public void CheckReplaceDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett, IComponent3 piCompReplace, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDrag(out pbstrErrMsg, piCompRoot, piCompPalett, piCompReplace, 0, out UUIDOfErrorDB, CBusAssistant.ActionType.Replace);
        }

        public void CheckReplaceDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett, IComponent3 piCompReplace, out string UUIDOfErrorDB)
        {
            singletonInstance.CheckDrop(out pbstrErrMsg, piCompRoot, piCompPalett, piCompReplace, 0, out UUIDOfErrorDB, CBusAssistant.ActionType.Replace);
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
        /// This second CheckAll takes window names instead of returning an error message and the
        /// two failing characteristics. Both overloads forward to the matching CheckAll on the
        /// assistant.
        /// </summary>
        public void CheckAll(IComponent3 piComp, string StatusWindow, string ErrorWindow, string WarningWindow)
        {
            singletonInstance.CheckAll(piComp, StatusWindow, ErrorWindow, WarningWindow);
        }
    }
}
