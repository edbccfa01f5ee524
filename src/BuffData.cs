using UnityEngine;

public class BuffData
{
    protected AgentGameModel Agent;
    protected int Magnitude;
    protected float Milliseconds;
    protected float MillisecondsSinceStart;
    protected string Description;
    protected bool FlushActionCache = true;

    public int GetMagnitude()
    {
        return Magnitude;
    }

    /// <summary>
    /// A negative duration marks a buff that never expires.
    /// </summary>
    public bool DurationPassed()
    {
        if (Milliseconds < 0)
        {
            return false;
        }
        // Strictly greater, so a buff with zero duration expires on the first later tick and not
        // within the same millisecond.
        return TimeManager.TimeInMilliseconds - MillisecondsSinceStart > Milliseconds;
    }

    public AgentGameModel GetAgent()
    {
        return Agent;
    }

    public virtual string GetDescription()
    {
        return Description;
    }

    /// <summary>
    /// Applies the current buff.
    /// </summary>
    /// <returns>Returns true if successfully applied.</returns>
    public bool Apply()
    {
        if (OnApply())
        {
            MillisecondsSinceStart = TimeManager.TimeInMilliseconds;

            // The entity's bonus cache is flushed so stats are recomputed with the buff;
            // subclasses can switch this off through FlushActionCache.
            if (FlushActionCache && Agent != null)
            {
                AgentGameEntity entity = EntityManager.ModelToEntity<AgentGameEntity>(Agent);
                if (entity != null)
                {
                    entity.FlushBonusCache();
                }
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes the current buff
    /// </summary>
    /// <param name="force">Forces the buff to be deleted. It may have longer term effects.</param>
    public bool Remove(bool force = false)
    {
        if (OnRemove(force))
        {
            // The timer restarts on removal too, so DurationPassed measures from the last removal.
            MillisecondsSinceStart = TimeManager.TimeInMilliseconds;

            if (FlushActionCache && Agent != null)
            {
                AgentGameEntity entity = EntityManager.ModelToEntity<AgentGameEntity>(Agent);
                if (entity != null)
                {
                    entity.FlushBonusCache();
                }
            }

            return true;
        }
        return false;
    }

    public virtual bool OnApply()
    {
        return true;
    }

    /// <param name="force">Forces the buff to be deleted. It may have longer term effects.</param>
    public virtual bool OnRemove(bool force = false)
    {
        return true;
    }
}
