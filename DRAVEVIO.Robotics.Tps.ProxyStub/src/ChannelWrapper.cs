using System;

namespace DRAVEVIO.Robotics.Tps.ProxyStub;

/// <summary>Channel wrapper.</summary>
public abstract class ChannelWrapper : MessageWindowX
{
    /// <summary>the window handle</summary>
    public new nint Hwnd => base.Hwnd;

    /// <summary>The post message.</summary>
    protected static nint PostMessage(nint hWnd, int msg, nint wParam, nint lParam)
    {
        // Posts nothing and always returns zero.
        return IntPtr.Zero;
    }

    /// <summary>Window procedure.</summary>
    protected virtual nint WndProc(int msg, nint wParam, nint lParam)
    {
        return IntPtr.Zero;
    }

    /// <summary>Releases the resources used by the ChannelWrapper object.</summary>
    public new void Dispose()
    {
        // Hides rather than overrides, so a call through a MessageWindowX reference runs only the
        // base Dispose.
        base.Dispose();
    }
}
