/*
 * Holds a device's identification strings and the diagnostic record attached to it, as public
 * fields with no logic. DeviceValues creates and owns one DiagModuleProperties in its constructor,
 * so a freshly built DeviceValues never has a null DiagValues.
 */
using System;

namespace DDIWrapper.DataTypes
{
    public class DiagModuleProperties
    {
        public UInt16 ErrorNumber;                       // Fehlernummer
        public byte Priority;                            // Fehlerpriorität
        public byte Channel;                             // fehlerhafter Eingang..
        public UInt16 ErrorCode;                         // fehlerhafte Betriebsbedingung
        public byte MoreFollows;                          // Weitere Fehler (siehe Mehrfachstörung)
        public string ModuleInfoToError;
        public string ErrorText;
        /// <summary>
        /// Zeroes every numeric field and sets ErrorText to the empty string; ModuleInfoToError is
        /// not assigned here and stays null until a caller sets it.
        /// </summary>
        public DiagModuleProperties()
        {
            ErrorNumber = 0;                        
            Priority = 0;                            
            Channel = 0;                             
            ErrorCode = 0;                         
            MoreFollows = 0;                   
            ErrorText = "";
        }
    }
    public class DeviceValues
    {
        public DiagModuleProperties DiagValues;
        public string SlotNumber;                       //Steckplatznummer des Interbus-Moduls
        public string ManSpecExt;                       //Hersteller spezifische Fehlerdaten-Nummer
        public string Manufacture;                      //Herstellername
        public string SoftwareRevision;                 //Revision des Moduls, die im Attribute 2 des Objektverzeichnisses des DDI hinterlegt sind..
        public string DeviceName;                       //Gerätename
        public string ModuleTypeCode;                   // OrderID
        public string IdHwRevision;                   // Modul ID code
        public string OrderId;                   // Modul Id
        public string VendorId;                         //Hersteller-ID
        public string DeviceFamily;                     //Familien Id
        public string EquipmentId;
        public string ComProfile;                     // Communication Profile

        /// <summary>
        /// Sets every string field to the empty string except ModuleTypeCode, which is not assigned
        /// here and stays null until set.
        /// </summary>
        public DeviceValues()
        {
            SlotNumber = "";
            ManSpecExt = "";
            Manufacture = "";
            SoftwareRevision = "";
            DeviceName = "";
            IdHwRevision = "";
            OrderId = ""; 
            VendorId = "";
            DeviceFamily = "";
            ComProfile = "";
            EquipmentId = ""; 
            // Created here so the diagnostic block starts with zeroed numbers and an empty
            // ErrorText.
            DiagValues = new DiagModuleProperties();
        }
    }
}
