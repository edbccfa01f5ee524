using UnityEngine;

/// <summary>
/// Plain data holder: a way of moving, read from the motilities view.
/// </summary>
public class Motility
{
    public int id;
    public CharacteristicsManager.AgentMotilities type { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
}
