/*
 * Exposes a source of combat targets that callers can enumerate.
 */
using System.Collections.Generic;

namespace Combat
{
	public interface ICombatTargetsProvider
	{
		IEnumerable<ICombatTarget> GetAvailableCombatTargets();
	}
}
