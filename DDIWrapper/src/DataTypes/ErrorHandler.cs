/*
 * Turns a 16-bit error number into descriptive text. GetErrorCode first formats the number as a
 * hex key and looks it up in a string table embedded in the assembly, for the current thread's UI
 * culture. Only if that yields nothing does it fall back to the English ErrorCodes dictionary,
 * which the constructor fills through Initiate. That dictionary is the only state; it is built
 * once per instance and afterwards only read. Every lookup matches a code exactly, so a number
 * with no entry of its own returns null rather than the text of a neighbouring or enclosing code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace DDIWrapper.DataTypes
{
    /// <summary>
    /// Internal and not sealed; GetErrorCode starts its resource search at the runtime type, so a
    /// derived class would have its own assembly searched first, then the assembly of each base
    /// type.
    /// </summary>
    internal class ErrorHandler
    {
        /// <summary>
        /// Maps each known error number to its fallback English text; filled once by Initiate and
        /// afterwards only read, through TryGetValue in GetErrorCode.
        /// </summary>
        private Dictionary<UInt16, string> ErrorCodes;
        public ErrorHandler()
        {
            // The dictionary must exist before Initiate runs, because Initiate adds to it
            // directly.
            ErrorCodes = new Dictionary<UInt16, string>();
            // Runs once here; a second call on the same instance would throw, because
            // Dictionary.Add rejects a key that is already present.
            Initiate();
        }
        /// <summary>
        /// Returns the text for errorNr, or null when neither the embedded string table nor the
        /// dictionary has an entry. Resource text takes precedence over dictionary text, so a
        /// localized table can override the English defaults.
        /// </summary>
        public string GetErrorCode(UInt16 errorNr)
        {
            Type t = this.GetType();
            // Builds the resource key from "0x" plus four upper-case, zero-padded hex digits:
            // 0x2110 gives "0x2110", 0xa001 gives "0xA001" and 5 gives "0x0005". Entries in the
            // string table must use exactly that spelling.
            string s = string.Format("0x{0:X4}", errorNr);
            string returnString = null;
            do
            {
                // Searches the assembly that defines t with the calling thread's UI culture, so
                // the same number can yield different text on threads with different cultures.
                returnString = InternalGetString(t.Assembly, System.Threading.Thread.CurrentThread.CurrentUICulture, s);
                // Moves one step up the type hierarchy. The loop ends once a text is found or
                // Object is reached, and Object's assembly is never searched. For a plain
                // ErrorHandler, whose base type is Object, the body runs exactly once.
                t = t.BaseType;
            } while ((returnString == null) && (t != typeof(Object)));
            // Fallback to the built-in table. TryGetValue sets returnString to null when the key
            // is missing. An unknown number such as 0x1900, which lies between the separate
            // entries 0x1800 and 0x1fff, therefore comes back as null.
            if (returnString == null) ErrorCodes.TryGetValue(errorNr, out returnString);
            // The text is returned as stored, including the trailing space or tab that many
            // entries carry.
            return returnString;
        }
        /// <summary>
        /// Looks up key in the first embedded resource set whose base name ends in .StringTable,
        /// and returns null when the assembly has no such resource.
        /// </summary>
        private static string InternalGetString(Assembly assembly, CultureInfo culture, string key)
        {
            string value=null;
            // Manifest resource names include the .resources suffix, e.g.
            // "X.StringTable.resources", while ResourceManager expects the base name
            // "X.StringTable".
            string[] names = assembly.GetManifestResourceNames();
            foreach (string name in names)
            {
                // Strips the suffix to get the base name that the ResourceManager constructor
                // expects.
                string resourceName = name.Replace(".resources", "");
                if (resourceName.EndsWith(".StringTable"))
                {
                    // A new ResourceManager is built on every call, so nothing is cached between
                    // lookups.
                    ResourceManager resources = new ResourceManager(resourceName, assembly);
                    // GetString falls back from the given culture to its parent cultures and then
                    // the neutral resources, and yields null when the key is in none of them.
                    value = resources.GetString(key, culture);
                    // Stops at the first matching resource set even when it lacked the key, so a
                    // second StringTable in the same assembly is never consulted.
                    break;
                }
            }
            // A null here makes GetErrorCode try the next base type and then the dictionary.
            return value;
        }
        /// <summary>
        /// Fills ErrorCodes with the fallback texts, in ascending key order. A round value such as
        /// 0x3000 heads each group, followed by more specific codes such as 0x3100 and 0x3110. Each
        /// key may be added only once: Dictionary.Add throws ArgumentException on a repeated key,
        /// so a duplicate number here, or calling Initiate again after the constructor, makes the
        /// call fail.
        /// </summary>
        public void Initiate()
        {
            // Zero maps to "No error", so GetErrorCode(0) returns text rather than null even when
            // the resource table has no "0x0000".
            ErrorCodes.Add(0, "No error");
            // Several texts end in a tab or a space, and lookups return them unchanged.
            ErrorCodes.Add(0x1000, "General error\t");
            ErrorCodes.Add(0x1800, "General error (manufacturer-specific) ");
            // 0x1800 and 0x1fff are two separate keys with the same text; the numbers between them
            // have no entry.
            ErrorCodes.Add(0x1fff, "General error (manufacturer-specific) ");
            ErrorCodes.Add(0x2000, "Current");
            ErrorCodes.Add(0x2100, "Current on the device input side");
            ErrorCodes.Add(0x2110, "Short circuit/ground fault ");
            ErrorCodes.Add(0x2120, "Ground fault");
            ErrorCodes.Add(0x2121, "Ground fault, phase L1 ");
            ErrorCodes.Add(0x2122, "Ground fault, phase L2 ");
            ErrorCodes.Add(0x2123, "Ground fault, phase L3 ");
            ErrorCodes.Add(0x2130, "Short circuit");
            ErrorCodes.Add(0x2131, "Short circuit, phases L1 - L2 ");
            ErrorCodes.Add(0x2132, "Short circuit, phases L2 - L3 ");
            ErrorCodes.Add(0x2133, "Short circuit, phases L3 - L1");
            ErrorCodes.Add(0x2136, "Short circuit, to Vcc\t");
            ErrorCodes.Add(0x2137, "Short circuit, to GND\t");
            ErrorCodes.Add(0x2200, "Current inside the device");
            ErrorCodes.Add(0x2211, "Current inside the device, no. 1 ");
            ErrorCodes.Add(0x2212, "Current inside the device, no. 2 ");
            ErrorCodes.Add(0x2213, "Overcurrent on startup");
            ErrorCodes.Add(0x2214, "Overcurrent during operation ");
            ErrorCodes.Add(0x2220, "Continuous overcurrent ");
            ErrorCodes.Add(0x2221, "Continuous overcurrent, no. 1 ");
            ErrorCodes.Add(0x2222, "Continuous overcurrent, no. 2 ");
            // The same text under different numbers, as here and at 0x2110, is allowed; only the
            // keys must be unique.
            ErrorCodes.Add(0x2230, "Short circuit/ground fault ");
            ErrorCodes.Add(0x2240, "Ground fault ");
            ErrorCodes.Add(0x2250, "Short circuit ");
            ErrorCodes.Add(0x2300, "Current on the device output side\t");
            ErrorCodes.Add(0x2310, "Continuous overcurrent ");
            ErrorCodes.Add(0x2311, "Continuous overcurrent, no. 1 ");
            ErrorCodes.Add(0x2312, "Continuous overcurrent, no. 2 ");
            ErrorCodes.Add(0x2320, "Short circuit/ground fault ");
            ErrorCodes.Add(0x2330, "Ground fault ");
            ErrorCodes.Add(0x2331, "Ground fault, phase U ");
            ErrorCodes.Add(0x2332, "Ground fault, phase V ");
            ErrorCodes.Add(0x2333, "Ground fault, phase W ");
            ErrorCodes.Add(0x2340, "Short circuit ");
            ErrorCodes.Add(0x2341, "Short circuit, phases U - V ");
            ErrorCodes.Add(0x2342, "Short circuit, phases V - W ");
            ErrorCodes.Add(0x2343, "Short circuit, phases W - U ");
            ErrorCodes.Add(0x2344, "Output overload");
            ErrorCodes.Add(0x2345, "Sensor supply overload\t");
            ErrorCodes.Add(0x2346, "Short circuit, to Vcc\t");
            ErrorCodes.Add(0x2347, "Short circuit, to GND\t");
            ErrorCodes.Add(0x2350, "Open line");
            ErrorCodes.Add(0x2360, "Line interrupted");
            ErrorCodes.Add(0x3000, "Voltage");
            ErrorCodes.Add(0x3100, "Mains voltage");
            ErrorCodes.Add(0x3110, "Mains surge voltage ");
            ErrorCodes.Add(0x3111, "Mains surge voltage, phase L1 ");
            ErrorCodes.Add(0x3112, "Mains surge voltage, phase L2 ");
            ErrorCodes.Add(0x3113, "Mains surge voltage, phase L3 ");
            ErrorCodes.Add(0x3120, "Mains undervoltage ");
            ErrorCodes.Add(0x3121, "Mains undervoltage, phase L1 ");
            ErrorCodes.Add(0x3122, "Mains undervoltage, phase L2 ");
            ErrorCodes.Add(0x3123, "Mains undervoltage, phase L3 ");
            ErrorCodes.Add(0x3130, "Phase failure ");
            ErrorCodes.Add(0x3131, "Phase failure L1 ");
            ErrorCodes.Add(0x3132, "Phase failure L2 ");
            ErrorCodes.Add(0x3133, "Phase failure L3 ");
            ErrorCodes.Add(0x3134, "Phase sequence ");
            ErrorCodes.Add(0x3140, "Mains frequency ");
            ErrorCodes.Add(0x3141, "Mains frequency too high ");
            ErrorCodes.Add(0x3142, "Mains frequency too low ");
            ErrorCodes.Add(0x3200, "Voltage inside the device\t");
            ErrorCodes.Add(0x3210, "Surge voltage inside the device ");
            ErrorCodes.Add(0x3211, "Surge voltage, no. 1 ");
            ErrorCodes.Add(0x3212, "Surge voltage, no. 2 ");
            ErrorCodes.Add(0x3220, "Undervoltage inside the device ");
            ErrorCodes.Add(0x3221, "Undervoltage, no. 1 ");
            ErrorCodes.Add(0x3222, "Undervoltage, no. 2 ");
            ErrorCodes.Add(0x3230, "Charging error ");
            ErrorCodes.Add(0x3300, "Output voltage\t");
            ErrorCodes.Add(0x3310, "Output surge voltage ");
            ErrorCodes.Add(0x3311, "Output surge voltage, phase U ");
            ErrorCodes.Add(0x3312, "Output surge voltage, phase V ");
            ErrorCodes.Add(0x3313, "Output surge voltage, phase W ");
            ErrorCodes.Add(0x3320, "Output undervoltage ");
            ErrorCodes.Add(0x3321, "Armature circuit interrupted ");
            ErrorCodes.Add(0x3330, "Field circuit ");
            ErrorCodes.Add(0x3331, "Field circuit interrupted ");
            ErrorCodes.Add(0x3400, "Supply voltage\t");
            ErrorCodes.Add(0x3410, "Sensor supply\t");
            ErrorCodes.Add(0x3411, "Sensor supply - undervoltage ");
            ErrorCodes.Add(0x3412, "Sensor supply not present\t");
            ErrorCodes.Add(0x3413, "Sensor supply - surge voltage\t");
            ErrorCodes.Add(0x3420, "Actuator supply\t");
            ErrorCodes.Add(0x3421, "Actuator supply - surge voltage ");
            ErrorCodes.Add(0x3422, "Actuator supply not present\t");
            ErrorCodes.Add(0x3423, "Actuator supply - surge voltage\t");
            ErrorCodes.Add(0x4000, "Temperature\t");
            ErrorCodes.Add(0x4100, "Ambient temperature\t");
            ErrorCodes.Add(0x4110, "Ambient overtemperature ");
            ErrorCodes.Add(0x4120, "Ambient undertemperature ");
            ErrorCodes.Add(0x4130, "Intake air temperature ");
            ErrorCodes.Add(0x4140, "Exhaust air temperature ");
            ErrorCodes.Add(0x4200, "Device temperature\t");
            ErrorCodes.Add(0x4210, "Device overtemperature ");
            ErrorCodes.Add(0x4220, "Device undertemperature ");
            ErrorCodes.Add(0x4300, "External temperature (e.g., drive)");
            ErrorCodes.Add(0x4310, "Drive overtemperature ");
            ErrorCodes.Add(0x4320, "Drive undertemperature ");
            ErrorCodes.Add(0x4400, "Supply temperature\t");
            ErrorCodes.Add(0x4410, "Supply overtemperature ");
            ErrorCodes.Add(0x4420, "Supply undertemperature");
            ErrorCodes.Add(0x5000, "Device hardware (only inside the device housing)");
            ErrorCodes.Add(0x5010, "Component error");
            ErrorCodes.Add(0x5100, "Supply\t");
            ErrorCodes.Add(0x5110, "Supply low voltage");
            ErrorCodes.Add(0x5111, "Supply +/-15 V");
            ErrorCodes.Add(0x5112, "Supply +24 V");
            ErrorCodes.Add(0x5113, "Supply +5 V");
            ErrorCodes.Add(0x5114, "Supply +3.3 V");
            ErrorCodes.Add(0x5115, "Supply +2.5 V");
            ErrorCodes.Add(0x5116, "Supply +1.2 V");
            ErrorCodes.Add(0x5118, "U8 = manufacturer-specific\t");
            // Although this text names a span, only 0x5118, 0x511f and 0x5120 are keys; 0x5119
            // through 0x511e return null unless the resource table has them.
            ErrorCodes.Add(0x511f, "…. U8 til U15 = manufacturer-specific");
            ErrorCodes.Add(0x5120, "U15 = manufacturer-specific");
            ErrorCodes.Add(0x5130, "Supply for air");
            ErrorCodes.Add(0x5140, "Supply for paint");
            ErrorCodes.Add(0x5150, "Supply for intermediate circuit");
            ErrorCodes.Add(0x5151, "Supply for initiator");
            ErrorCodes.Add(0x5160, "Short circuit");
            ErrorCodes.Add(0x5200, "Supply for I/O devices\t");
            ErrorCodes.Add(0x5210, "Control system\t");
            ErrorCodes.Add(0x5220, "Measuring circuits");
            ErrorCodes.Add(0x5230, "Computer circuits");
            ErrorCodes.Add(0x5300, "Communication (inside the device)\t");
            ErrorCodes.Add(0x5400, "Operating and display unit\t");
            ErrorCodes.Add(0x5410, "Power section");
            ErrorCodes.Add(0x5420, "Output stages");
            ErrorCodes.Add(0x5430, "Choppers");
            ErrorCodes.Add(0x5440, "Input stages");
            ErrorCodes.Add(0x5441, "Contactors");
            ErrorCodes.Add(0x5442, "Channel 1");
            ErrorCodes.Add(0x5443, "Channel 2");
            ErrorCodes.Add(0x5444, "Channel 3");
            ErrorCodes.Add(0x5445, "Channel 4");
            ErrorCodes.Add(0x5446, "Channel 5");
            ErrorCodes.Add(0x5447, "Channel 6");
            ErrorCodes.Add(0x5448, "Channel 8");
            ErrorCodes.Add(0x5450, "Fuses");
            ErrorCodes.Add(0x5451, "S1 = L1");
            ErrorCodes.Add(0x5452, "S2 = L2");
            ErrorCodes.Add(0x5453, "S3 = L3");
            ErrorCodes.Add(0x5454, "S4 = manufacturer-specific");
            ErrorCodes.Add(0x5455, "S5 = manufacturer-specific");
            ErrorCodes.Add(0x5456, "S6 = manufacturer-specific");
            ErrorCodes.Add(0x5457, "S7 = manufacturer-specific");
            ErrorCodes.Add(0x5458, "S8 = manufacturer-specific");
            ErrorCodes.Add(0x5459, "S9 = manufacturer-specific");
            ErrorCodes.Add(0x5500, "Communication with add-on module");
            ErrorCodes.Add(0x5510, "Interface no. 1");
            ErrorCodes.Add(0x5520, "Interface no. 2");
            ErrorCodes.Add(0x6000, "Device software");
            ErrorCodes.Add(0x6010, "Software reset (watchdog)");
            ErrorCodes.Add(0x6100, "Internal software (firmware)");
            ErrorCodes.Add(0x6200, "Application software");
            ErrorCodes.Add(0x6210, "PD index not available");
            ErrorCodes.Add(0x6211, "Variable no. not available");
            ErrorCodes.Add(0x6300, "Data record not OK\t");
            ErrorCodes.Add(0x6301, "Data record no. 1");
            ErrorCodes.Add(0x6302, "Data record no. 2");
            ErrorCodes.Add(0x6303, "Data record no. 3");
            ErrorCodes.Add(0x6304, "Data record no. 4");
            ErrorCodes.Add(0x6305, "Data record no. 5");
            ErrorCodes.Add(0x6306, "Data record no. 6");
            ErrorCodes.Add(0x6307, "Data record no. 7");
            ErrorCodes.Add(0x6308, "Data record no. 8");
            ErrorCodes.Add(0x6309, "Data record no. 9");
            ErrorCodes.Add(0x630a, "Data record no. 10");
            ErrorCodes.Add(0x630b, "Data record no. 11");
            ErrorCodes.Add(0x630c, "Data record no. 12");
            ErrorCodes.Add(0x630d, "Data record no. 13");
            ErrorCodes.Add(0x630e, "Data record no. 14");
            ErrorCodes.Add(0x630f, "Data record no. 15");
            ErrorCodes.Add(0x6310, "Parameter missing");
            ErrorCodes.Add(0x6320, "Parameter error");
            ErrorCodes.Add(0x6330, "Parameter not yet initialized");
            ErrorCodes.Add(0x6800, "Configuration");
            ErrorCodes.Add(0x6810, "Configuration double mapped");
            ErrorCodes.Add(0x7000, "Add-on module(s) faulty (fixed connected to the device)");
            ErrorCodes.Add(0x7100, "Power");
            ErrorCodes.Add(0x7110, "Brake chopper");
            ErrorCodes.Add(0x7111, "Brake chopper failure");
            ErrorCodes.Add(0x7112, "Brake chopper overcurrent");
            ErrorCodes.Add(0x7113, "Brake chopper wiring");
            ErrorCodes.Add(0x7120, "Motor");
            ErrorCodes.Add(0x7121, "Motor blocked");
            ErrorCodes.Add(0x7122, "Motor missing or commutation error");
            ErrorCodes.Add(0x7123, "Motor tilted");
            ErrorCodes.Add(0x7300, "Measuring circuit");
            ErrorCodes.Add(0x7400, "Sensor");
            ErrorCodes.Add(0x7401, "Sensor 1 faulty");
            ErrorCodes.Add(0x7402, "Sensor 2 faulty");
            ErrorCodes.Add(0x7403, "Sensor 3 faulty");
            ErrorCodes.Add(0x7404, "Sensor 4 faulty");
            ErrorCodes.Add(0x7405, "Sensor 5 faulty");
            ErrorCodes.Add(0x7406, "Sensor 6 faulty");
            ErrorCodes.Add(0x7407, "Sensor 7 faulty");
            ErrorCodes.Add(0x7408, "Sensor 8 faulty");
            ErrorCodes.Add(0x7409, "Sensor 9 faulty");
            ErrorCodes.Add(0x740a, "Sensor 10 faulty");
            ErrorCodes.Add(0x740b, "Sensor 11 faulty");
            ErrorCodes.Add(0x740c, "Sensor 12 faulty");
            ErrorCodes.Add(0x740d, "Sensor 13 faulty");
            ErrorCodes.Add(0x740e, "Sensor 14 faulty");
            ErrorCodes.Add(0x740f, "Sensor 15 faulty");
            ErrorCodes.Add(0x7410, "Transmission rate");
            ErrorCodes.Add(0x7420, "Position");
            ErrorCodes.Add(0x7500, "Computer circuit\t");
            ErrorCodes.Add(0x7600, "Communication\t");
            ErrorCodes.Add(0x7610, "Serial interface no. 1 ");
            ErrorCodes.Add(0x7620, "Serial interface no. 2 ");
            ErrorCodes.Add(0x7700, "Data memory");
            ErrorCodes.Add(0x7710, "RAM ");
            ErrorCodes.Add(0x7720, "EPROM ");
            ErrorCodes.Add(0x7730, "EEPROM ");
            ErrorCodes.Add(0x7800, "Open circuit/cable error ");
            ErrorCodes.Add(0x7801, "Cable 1 faulty ");
            // Only cables 1 and 15 have entries; 0x7802 through 0x780e have no dictionary text.
            ErrorCodes.Add(0x780f, "Cable 15 faulty ");
            ErrorCodes.Add(0x7810, "Sensor open circuit\t");
            ErrorCodes.Add(0x8000, "Monitoring\t");
            ErrorCodes.Add(0x8100, "Communication\t");
            ErrorCodes.Add(0x8110, "Process data monitoring\t");
            ErrorCodes.Add(0x8120, "Host monitoring\t");
            ErrorCodes.Add(0x8121, "iPD channel handshake timeout ");
            ErrorCodes.Add(0x8200, "Closed-loop control\t");
            ErrorCodes.Add(0x8210, "System deviation, desired > actual. Deviation present longer than a specified period of time (manufacturer-specific)");
            ErrorCodes.Add(0x8211, "Maximum manipulated variable reached ");
            ErrorCodes.Add(0x8220, "System deviation, desired < actual. Deviation present longer than a specified period of time (manufacturer-specific)");
            ErrorCodes.Add(0x8221, "Maximum manipulated variable reached ");
            // 0x827f, 0x8280 and 0x82ff are single keys; nothing between them is matched.
            ErrorCodes.Add(0x827f, "Reserved for profile-specific system error ");
            ErrorCodes.Add(0x8280, "Manufacturer-specific system error ");
            ErrorCodes.Add(0x82ff, "Manufacturer-specific system error ");
            ErrorCodes.Add(0x8300, "Torque controller ");
            ErrorCodes.Add(0x8311, "Excess torque ");
            ErrorCodes.Add(0x8312, "High-inertia starting ");
            ErrorCodes.Add(0x8313, "Static torque ");
            ErrorCodes.Add(0x8321, "Insufficient torque ");
            ErrorCodes.Add(0x8331, "Torque break ");
            ErrorCodes.Add(0x8400, "Speed controller ");
            ErrorCodes.Add(0x8500, "Position controller ");
            ErrorCodes.Add(0x8600, "Positioning controller ");
            ErrorCodes.Add(0x8611, "Following error ");
            ErrorCodes.Add(0x8612, "Reference limit ");
            ErrorCodes.Add(0x8700, "Synchro controller ");
            ErrorCodes.Add(0x8800, "Winding controller ");
            ErrorCodes.Add(0x8900, "Sensors");
            ErrorCodes.Add(0x8910, "Measured value overrange ");
            ErrorCodes.Add(0x8920, "Measured value underrange\t");
            ErrorCodes.Add(0x8a00, "Actuators\t");
            ErrorCodes.Add(0x8b00, "Preventive maintenance required (condition monitoring)\t");
            ErrorCodes.Add(0x9000, "External error\t");
            // Values from 0xa000 up fit in UInt16 as ordinary positive keys; their resource keys
            // use upper-case digits, e.g. "0xA001".
            ErrorCodes.Add(0xa000, "Modular devices\t");
            ErrorCodes.Add(0xa001, "No module present\t");
            ErrorCodes.Add(0xa002, "Incorrect module present\t");
            ErrorCodes.Add(0xa003, "Replaced (the expected module was replaced by a compatible module)\t");
            ErrorCodes.Add(0xa004, "More devices than expected\t");
            ErrorCodes.Add(0xa010, "Device faults\t");
            ErrorCodes.Add(0xa012, "Application on the module not ready\t");
            ErrorCodes.Add(0xa013, "Subbus Device Reset\t");
            ErrorCodes.Add(0xa020, "Subbus Communication fault\t");
            ErrorCodes.Add(0xa021, "Subbus Timeout fault\t");
            ErrorCodes.Add(0xa022, "Multible transmission fault on Subbus\t");
            ErrorCodes.Add(0xa023, "I/O communication fault\t");
            ErrorCodes.Add(0xa024, "Management communication fault\t");
            ErrorCodes.Add(0xa030, "subbus configuration fault\t");
            ErrorCodes.Add(0xa031, "I/O data double mapped\t");
            ErrorCodes.Add(0xa040, "Common Errors\t");
            ErrorCodes.Add(0xa041, "Hardware Faults\t");
            ErrorCodes.Add(0xa042, "Firmware Faults\t");
            ErrorCodes.Add(0xa043, "Subbus asynchronous to master system\t");
            ErrorCodes.Add(0xf000, "Additional functions\t");
            ErrorCodes.Add(0xf001, "Delay ");
            ErrorCodes.Add(0xf002, "Subsynchronous operation ");
            ErrorCodes.Add(0xf003, "Lifting system ");
            // Last entry: any number above 0xf004, up to 0xFFFF, has no dictionary text.
            ErrorCodes.Add(0xf004, "Control system ");
        }
    }
}
