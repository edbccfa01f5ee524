/// <summary>
/// Links an artifact marker and an enemy to each other when constructed.
/// </summary>
public class EnemyStartMarker : ArtifactGameModel
{
    public EnemyAgentGameModel AssociatedAgent { get; set; }

    public EnemyStartMarker(EnemyAgentGameModel enemy)
    {
        AssociatedAgent = enemy;
        enemy.StartMarker = this;
    }
}
