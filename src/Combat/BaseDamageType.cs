namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the BASE damage effect.
    /// </summary>
    public sealed class BaseDamageType : DamageType
    {
    }
}
