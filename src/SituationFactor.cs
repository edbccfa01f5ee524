using UnityEngine;

/// <summary>
/// Plain data holder: a situation that affects an agent's stability, read from the situation
/// factors view.
/// </summary>
public class SituationFactor
{
    public int id;
    public AgentManager.SituationFactors type { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
}
