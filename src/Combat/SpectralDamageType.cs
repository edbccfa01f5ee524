namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the SPECTRAL damage effect.
    /// </summary>
    public sealed class SpectralDamageType : DamageType
    {
    }
}
