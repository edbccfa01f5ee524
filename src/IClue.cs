using System.Reflection;

/// <summary>
/// Some in-game object that links to an ArtifactModel though the AttachedTo property.
/// Doing so makes it count towards investigations they are ininked to.
/// </summary>
public interface IClue
{
        /// <summary>
        /// Linking the clue to an artifact makes it count toward that artifact's investigation.
        /// </summary>
        ArtifactGameModel AttachedTo { get; set; }

	int Difficulty { get; set; }
	/// <summary>
	/// Returns true when the clue is found. One overload takes a numeric bonus, the other a
	/// property read by reflection.
	/// </summary>
	bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus);
	bool Discover( DeadnautAgentGameEntity discoveredBy, PropertyInfo prop );
}
