// Stand-in for the engineering tool's LAYERLib2: the hooks an assistant plug-in offers the bus
// configurator. The host calls them; a refusal comes back as an exception.
using TopologyLib;

namespace LAYERLib2
{
    public interface IAssist2
    {
        void Init(object pdispTopology, object pdispLayer);
        void Term();
        void NewProjectCreated();
        void CheckAll(out string pbstrErrMsg, IComponent3 piCompRoot, out ICharacteristic3 piCharErr1, out ICharacteristic3 piCharErr2, out string UUIDOfErrorDB);
        void CheckInsertDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB);
        void CheckInsertDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompIns, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB);
        void CheckMoveDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB);
        void CheckMoveDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompMove, IComponent3 piCompDest, int bAsChild, out string UUIDOfErrorDB);
        void CheckReplaceDrag(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett, IComponent3 piCompReplace, out string UUIDOfErrorDB);
        void CheckReplaceDrop(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piCompPalett, IComponent3 piCompReplace, out string UUIDOfErrorDB);
        void CheckDelete(out string pbstrErrMsg, IComponent3 piCompRoot, IComponent3 piComp, out string UUIDOfErrorDB);
        void CheckPropertyChange(out string pbstrErrMsg, IComponent3 piCompRoot, ISimpleData3 pData, object vValue, out string UUIDOfErrorDB);
        void CheckConnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB);
        void CheckDisconnect(out string pbstrErrMsg, IComponent3 piCompRoot, ICharacteristic3 piCharConn1, ICharacteristic3 piCharConn2, out string UUIDOfErrorDB);
        void CheckNewDevice(out string pbstrErrMsg, IComponent3 piComponent3, out string UUIDOfErrorDB);
    }

    public interface ICBusCheckAllHandler
    {
        void CheckAll(IComponent3 piComp, string StatusWindow, string ErrorWindow, string WarningWindow);
    }
}
