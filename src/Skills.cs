/// <summary>
/// Lists eight skills, from INVESTIGATION at zero to COHESION at seven.
/// </summary>
public enum Skills
{
    INVESTIGATION,
    COMBAT,
    PROTECTION,
    DETECTION,
    INTUITION,
    STEALTH,
    HACKING,
    COHESION
}
