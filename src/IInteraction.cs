/*
 * Supplies a texture and applies the interaction for an agent at a point.
 */
using UnityEngine;

public interface IInteraction
{
	Texture2D InteractionTexture { get; }
	void Apply(AgentGameEntity agent, Point validPosition);
}
