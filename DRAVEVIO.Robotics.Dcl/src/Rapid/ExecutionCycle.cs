/*
 * Cycle values: None is 0, Once is 1, and negative values mark the special cases.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public enum ExecutionCycle
    {
        None = 0,
        Once = 1,
        Forever = -1,
        Undefined = -2,
        AsIs = -3,
        /// <summary>
        /// NotAvailable shares -2 with Undefined, so the two compare equal.
        /// </summary>
        NotAvailable = Undefined
    }
  
}
