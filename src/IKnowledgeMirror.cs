/// <summary>
/// Marks a knowledge mirror: the player's partial view of a game object, revealed as it is
/// discovered. Mirror holds the behaviour.
/// </summary>
public interface IKnowledgeMirror
{
}
