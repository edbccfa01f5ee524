/*
 * Describes an investigable entity: clue state, position, model and investigated flag.
 */
using UnityEngine;

public interface IGameEntityInvestigateable
{
	bool HasClue { get; }
	void CluesFound();
	Vector3 Position { get; }
	ArtifactGameModel Model { get; }

	bool IsInvestigated { get; }


}
