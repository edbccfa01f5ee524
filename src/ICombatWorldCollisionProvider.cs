/*
 * Answers whether a given projectile collides with the world.
 */
using Combat;

public interface ICombatWorldCollisionProvider
{
	bool CollidesWithWorld(Projectile projectile);
}
