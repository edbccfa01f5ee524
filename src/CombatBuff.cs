/// <summary>
/// A timed agent buff that carries a damage critical. Its apply and remove hooks change nothing and
/// always succeed, so it only records the critical that GetCriticalEffect returns.
/// </summary>
public class CombatBuff : BuffData
{
    private ArtifactTemplateManager.DamageCriticals affectedByCrit;
    
    public CombatBuff(AgentGameModel agent, string description, int magnitude, float duration, ArtifactTemplateManager.DamageCriticals crit)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;
        affectedByCrit = crit;
    }

    public ArtifactTemplateManager.DamageCriticals GetCriticalEffect()
    {
        return affectedByCrit;
    }

    public override bool OnApply()
    {
        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        return true;
    }
}
