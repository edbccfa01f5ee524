using UnityEngine;

/// <summary>
/// Something in a partition that can affect movement.
/// </summary>
public interface IGameEntityPathCollider
{
	/// <summary>
	/// True if the collider should affect mvoement at all.
	/// </summary>
	bool IsCollidable { get; }

	/// <summary>
	/// Static colliders never move, so their blocked points can be cached.
	/// </summary>
	bool IsStatic { get; }

	Point Position { get; }
}
