namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the SHOCK damage effect.
    /// </summary>
    public sealed class ShockDamageType : DamageType
    {
    }
}
