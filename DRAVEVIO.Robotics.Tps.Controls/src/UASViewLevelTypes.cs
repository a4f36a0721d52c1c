namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The user-interface view levels. The views compare ToString() of a member, case-sensitively,
    /// with the "level" property of the UASViewLevel settings section, so every name keeps its own
    /// value.
    /// </summary>
    public enum UASViewLevelTypes
    {
        Basic,
        Advanced,
        PowerUser,
        Operator,
        Tps,
        UASCommandViewLevel,
        expert
    }
}
