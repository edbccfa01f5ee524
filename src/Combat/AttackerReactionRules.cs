/*
 * Defines how an attacker reacts: ignore, return fire, or shoot first.
 */
namespace Combat
{
	public enum AttackerReactionRules
	{
		Ignore,
		ReturnFire,
		ShootFirst
	}
}
