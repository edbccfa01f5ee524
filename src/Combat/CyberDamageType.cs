namespace Combat
{
    /// <summary>
    /// Marks damage and resistance of the CYBER damage effect.
    /// </summary>
    public sealed class CyberDamageType : DamageType
    {
    }
}
