/*
 * Provides a window handle that is always zero and a Dispose that does nothing.
 */
using System;

namespace DRAVEVIO.Robotics.Tps.ProxyStub;

/// <summary>A message window.</summary>
public class MessageWindowX
{
    public nint Hwnd => IntPtr.Zero;

    public void Dispose()
    {
    }
}
