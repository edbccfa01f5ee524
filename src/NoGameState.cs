/// <summary>
/// A game state that keeps every base class hook at its empty default.
/// </summary>
public class NoGameState : GameState
{
}
