using System;
using DDIWrapper.DataTypes;
using System.Runtime.InteropServices;

namespace DDIWrapper
{
    #region ProcessdataStructures
   /// <summary>
   /// Fixed offsets for the driver: three 2-byte fields, then a 4-byte field at offset 6, 10 bytes
   /// in all with no padding.
   /// </summary>
   [StructLayout(LayoutKind.Explicit)]
   public class T_DDI_MXI_ACCESS
    {
        [FieldOffset(0)]
        public Int16 msgType;                  // Art der DDI-Message.
        [FieldOffset(2)]
        public Int16 msgLength;                // Gesamt Länge der Message.
        [FieldOffset(4)]
		public Int16 DDIUserID;                // UserID des DDI- Interbus- Moduls.
        [FieldOffset(6)]
		public IntPtr msgBlk;                   // Message Dienst Nr.
       
    }
    #endregion
}
