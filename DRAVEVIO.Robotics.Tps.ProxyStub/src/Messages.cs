namespace DRAVEVIO.Robotics.Tps.ProxyStub;

/// <summary>A Windows messages</summary>
public sealed class Messages
{
    /// <summary>
    /// Ids lie above WM_USER (0x400), so WM_CLOSE, WM_MOVE and the like differ from system messages
    /// of those names.
    /// </summary>
    public const int WM_SHOW = 1026; // 0x402
    public const int WM_CLOSE = 1027; // 0x403
    public const int WM_EXIT = 1028; // 0x404
    public const int WM_OPEN = 1029; // 0x405
    public const int WM_INITIALIZE = 1030; // 0x406
    public const int WM_MSG_ACK = 1031; // 0x407
    public const int WM_MOVE = 1032; // 0x408
    public const int WM_SIZE = 1033; // 0x409
    public const int WM_PARENT = 1040; // 0x410
    public const int WM_ENABLE = 1041; // 0x411
    public const int WM_SETTOPWINDOWPOS = 1042; // 0x412
    public const int WM_SHOWMSGBOX = 1043; // 0x413
}
