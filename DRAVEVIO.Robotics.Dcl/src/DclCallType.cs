/*
 * Enumerates four call kinds, Sync and Async, each with a Callback variant, valued 0 to 3.
 */
using System;
using Microsoft.Win32;

namespace DRAVEVIO.Robotics.Dcl
{
    public enum DclCallType
  {
   Sync,
   SyncCallback,
   Async,
   AsyncCallback
  }

}
