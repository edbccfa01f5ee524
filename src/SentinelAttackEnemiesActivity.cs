/*
 * Aims a sentinel's turret at the target chosen by the SentinelScanActivity in the same list and
 * fires projectiles at it, alternating between the left and right gun. It does nothing while there
 * is no scan activity or no target, and it never ends itself since it always returns false.
 */
using UnityEngine;

public class SentinelAttackEnemiesActivity : Activity<SentinelGameEntity>
{
	private float nextAttackTime;

	private bool alternateFirePoint;

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0f;
		startDelay = 0.1f;
	}

	public override bool OnUpdate(ActivityList<SentinelGameEntity> list, SentinelGameEntity activityTarget, float time, float deltaTime)
	{
		SentinelScanActivity performingActivity = list.GetPerformingActivity<SentinelScanActivity>();
		if (performingActivity == null)
		{
			return false;
		}
		GameEntity currentTarget = performingActivity.CurrentTarget;
		if (currentTarget == null)
		{
			return false;
		}
		SentinelUserInterfaceObject userInterfaceObject = activityTarget.GetUserInterfaceObject<SentinelUserInterfaceObject>();
		Transform transform = userInterfaceObject.Turret.transform;
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		Vector3 point = currentTarget.transform.position - position;
		// Zeroing the height keeps the turret turning only about the vertical axis.
		point.y = 0f;
		Quaternion b = Quaternion.LookRotation(point);
		// The turn factor is never below 2.5: strength 0 gives Lerp 0.75, which is raised to 2.5,
		// while strength 1 gives 5.
		rotation = (transform.rotation = Quaternion.Slerp(rotation, b, Mathf.Max(2.5f, Mathf.Lerp(0.75f, 5f, activityTarget.SentinelStrengthScaled)) * deltaTime));
		// A nextAttackTime of 0 means no shot has been fired yet. A shot also waits until the
		// turret is within 7.5 degrees of the target.
		if (nextAttackTime == 0f || time >= nextAttackTime)
		{
			if (Quaternion.Angle(rotation, b) <= 7.5f)
			{
				Combat.ICombatAttacker attacker = activityTarget;
				// The scan keeps only entities that implement ICombatTarget, so this cast finds
				// the target.
				Combat.ICombatTarget combatTarget = currentTarget as Combat.ICombatTarget;
				Combat.Attack attack = attacker.GetAttack();
				if (alternateFirePoint)
				{
					Combat.Projectile projectile3 = new Combat.Projectile(attack, attacker, combatTarget, attacker.Position, combatTarget.Position);
					Combat.Projectile.RegisterProjectile(projectile3);
					// Origin is moved to the gun after construction, and UpdateDirection
					// recomputes the heading from it.
					projectile3.Origin = userInterfaceObject.LeftGun.position;
					projectile3.UpdateDirection();
				}
				else
				{
					Combat.Projectile projectile2 = new Combat.Projectile(attack, attacker, combatTarget, attacker.Position, combatTarget.Position);
					Combat.Projectile.RegisterProjectile(projectile2);
					projectile2.Origin = userInterfaceObject.RightGun.position;
					projectile2.UpdateDirection();
				}
				alternateFirePoint = !alternateFirePoint;
				AgentGameEntity.PlaySoundEffectForAttack(activityTarget, attack);
				// The cooldown falls from 2.5 at strength 0 to 0.5 at strength 1; strength 0.5
				// gives 1.5.
				float value = Mathf.Lerp(2.5f, 0.5f, activityTarget.SentinelStrengthScaled);
				nextAttackTime = time + value;
			}
		}
		return false;
	}
}
