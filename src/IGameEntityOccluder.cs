using UnityEngine;

/// <summary>
/// Interface for game objects that can partially or fully occlude another object in the world view.
/// </summary>
public interface IGameEntityOccluder 
{
	/// <summary>
	/// Occluders sit on a grid point; IsOccluding allows them to be switched off.
	/// </summary>
	bool IsOccluding{ get; }
	Point Position { get; }
}
