using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An IGameEntityInteractable is an in-game object that can be interacted with by an Agent. It should also be attached to a GameEntity.
/// When the controller finds a colldider component in the GameEntity, it is passed on.
/// </summary>
public interface IGameEntityInteractable
{

	/// <summary>
	/// The option text to display on the InteractionCursor.
	/// Can be left empty.
	/// </summary>
	string UpdateInteractionText();

	/// <summary>
	/// This is called from the main ProcessInteractionOption in the controller, passing the parameters in for handling by components.
	/// </summary>
	string[] ProcessInteractionOption(string option);
	/// <summary>
	/// Gates whether any interaction is offered at all.
	/// </summary>
	bool IsInteractable { get; }
	/// <summary>
	/// Called when the interaction starts.
	/// </summary>
	void OnInteractionMouseOver();
	/// <summary>
	/// Paired with OnInteractionMouseOver so that hover state is always cleared.
	/// </summary>
	void OnInteractionMouseExit();

	/// <summary>
	/// Returns true if the object can be seen in the current game state.
	/// </summary>
	bool CheckInteractionVisibility();

	/// <summary>
	/// When true, only the cursor can interact, not agents.
	/// </summary>
	bool IsCursorInteractorOnly { get; }

	/// <summary>
	/// Any game state where this communicator is valid.
	/// </summary>
	Type[] GetValidGameStates();

	/// <summary>
	/// Interaction used when the player does not pick an option.
	/// </summary>
	IInteraction DefaultInteraction { get; }

	IEnumerable<IInteraction> GetPossibleInteractions();

	/// <summary>
	/// Grid points from which an agent can reach this object, limited to the given partition.
	/// </summary>
	IEnumerable<Point> GetAccessiblePoints( PartitionGameEntity activePartition );

	/// <summary>
	/// World point that interaction effects or cursors are anchored to.
	/// </summary>
	Vector3 InteractorWorldOrigin { get; }
}
