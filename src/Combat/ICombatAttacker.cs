using UnityEngine;

namespace Combat
{
	/// <summary>
	/// An entity that can attack. It exposes attacks, targeting checks and the reaction rule used
	/// against hostile targets.
	/// </summary>
	public interface ICombatAttacker
	{
		Attack GetAttack();
		Attack GetCloseCombatAttack();

		Vector3 Position { get; }

		/// <summary>
		/// Change flag; AcceptAttackChange acknowledges a change so it is not processed twice.
		/// </summary>
		bool HasAttackChanged { get; }
		void AcceptAttackChange();

		/// <summary>
		/// Checks collsions or LOS.
		/// </summary>
		bool HasLineOfSight(ICombatTarget target);

		/// <summary>
		/// Distance is returned through the out parameter so callers avoid recalculating it.
		/// </summary>
		bool IsInRange(ICombatTarget target, out float distance);

		float GetThreatAssessment(ICombatTarget target);

		bool IsSafeToAttack(ICombatTarget target);

		/// <summary>
		/// This checks whether attacker has sufficient space to attack, ignoring targets.
		/// </summary>
		bool CanAttack(Attack attack);

		/// <summary>
		/// Checks whether the object is in a valid world state to attack.
		/// </summary>
		bool IsValidAttacker { get; }

		/// <summary>
		/// Hook called after an attack has been resolved.
		/// </summary>
		void OnPostAttack(Attack attack);

		AttackerReactionRules CurrentAttackReactionRule { get; set; }

		/// <summary>
		/// Returns false when there is no current target; the out value is then not meaningful.
		/// </summary>
		bool GetCurrentTarget(out ICombatTarget target);
	}
}
