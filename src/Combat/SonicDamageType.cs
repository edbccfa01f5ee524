namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the SONIC damage effect.
    /// </summary>
    public sealed class SonicDamageType : DamageType
    {
    }
}
