using UnityEngine;

/// <summary>
/// An object that can be hacked - always a PartitionElement.
/// </summary>
public interface IGameEntityHackable 
{
	/// <summary>
	/// Called from model/controller chain.
	/// </summary>
	void OnSuccessfulHack( float hackSkill );

	/// <summary>
	/// Reverses the effect of a successful hack.
	/// </summary>
	void OnUndoneHack();

	PartitionGameEntity OccupiedPartition { get; } 

	/// <summary>
	/// When true, agents hack from HackPositionOverride rather than from the default position.
	/// </summary>
	bool UseHackPositionOverride { get; } 
	Vector3 HackPositionOverride { get; }

	bool IsHacked{ get; }
	bool CanBeHacked { get; }
	float HackChallengeScore {get; }

	/// <summary>
	/// Settable, so effects can change resistance at run time.
	/// </summary>
	float HackResistance { get;  set; }
	void ResetHack();
}
