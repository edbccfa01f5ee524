namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the COLD damage effect.
    /// </summary>
    public sealed class ColdDamageType : DamageType
    {
    }
}
