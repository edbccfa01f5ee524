namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the HEAT damage effect.
    /// </summary>
    public sealed class HeatDamageType : DamageType
    {
    }
}
