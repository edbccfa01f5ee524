namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the NEURAL damage effect.
    /// </summary>
    public sealed class NeuralDamageType : DamageType
    {
    }
}
