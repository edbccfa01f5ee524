/*
 * Describes something attackers can hit: it tracks its attackers, supplies its defence, takes
 * damage and attack effects, and checks projectile hits.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Combat
{
	public interface ICombatTarget
	{
		IEnumerable<ICombatAttacker> Attackers { get; }
		void AddAttacker(ICombatAttacker attacker);
		void RemoveAttacker(ICombatAttacker attacker);

		Defence GetDefence();

		void TakeDamage(float damage);

		/// <summary>
		/// Takes the attack, its critical effects and the projectile involved.
		/// </summary>
		void ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile);
		bool IsValidTarget { get; }

		bool IsHostileToAttacker(ICombatAttacker attacker);

		Vector3 Position { get; }

		/// <summary>
		/// True if no valid.
		/// </summary>
		bool DoHitCheck(Projectile projectile);

		float Health { get; }
	}
}
