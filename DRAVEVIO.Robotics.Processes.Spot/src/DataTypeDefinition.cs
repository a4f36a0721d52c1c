/*
 * Static lookups map a data element name to the unit label shown with its value, with separate
 * tables for spot, simulation, force and gun data. Names are matched exactly and case-sensitively,
 * and an unknown or null name falls through to an empty string, which callers get instead of an
 * exception.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
    public class DataTypeDefinition
    {

        public static string GetSpotDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "tip_force":
                    return "N";
                case "plate_thickness":
                    return "mm";
                case "plate_tolerance":
                    return "mm";
                default:
                    break;
            }
            // Reached for any name not listed above, including null, so the method never returns
            // null.
            return "";
        }

        /// <summary>
        /// Only "sim_time" carries a unit here; every other simulation element is treated as
        /// unitless.
        /// </summary>
        public static string GetSimDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "sim_time":
                    return "s";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Repeats the three spot cases and adds "force_time" in seconds, so a unit changed in
        /// GetSpotDataUnit is not changed here.
        /// </summary>
        public static string GetForceDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "tip_force":
                    return "N";
                case "force_time":
                    return "s";
                case "plate_thickness":
                    return "mm";
                case "plate_tolerance":
                    return "mm";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Times and timeouts are in seconds, wear and distances in millimetres, "deflection_force"
        /// in newtons, and "tip_wear_ratio" returns the percent sign rather than a physical unit.
        /// </summary>
        public static string GetGunDataUnit(string elementName)
        {
            switch (elementName)
            {
                case "curr_tip_wear":
                    return "mm";

                case "max_tip_wear":
                    return "mm";

                case "pre_close_time":
                    return "s";

                case "pre_equ_time":
                    return "s";

                case "post_equ_time":
                    return "s";
                    
                case "open_time":
                    return "s";

                case "weld_timeout":
                    return "s";

                case "open_timeout":
                    return "s";

                case "close_timeout":
                    return "s";

                case "curr_wear_fix":
                    return "mm";

                case "release_dist":
                    return "mm";

                case "deflection_dist":
                    return "mm";

                case "deflection_force":
                    return "N";

                case "deflection_time":
                    return "s";

                case "tip_wear_ratio":
                    return "%";
                    
                default:
                    break;
            }
            return "";
        }





    }
}
