/*
 * Plain holder pairing a name with two BusStates values and two 16-bit register values.
 */
using System;


namespace DDIWrapper.DataTypes
{
    public class BkValues
    {
        public BusStates diagStateReg;
        public UInt16 diagParamReg;
        public UInt16 diagParamContent;
        public string Name;
        public BusStates BusState;
    }
}
