namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the CHEMICAL damage effect.
    /// </summary>
    public sealed class ChemicalDamageType : DamageType
    {
    }
}
