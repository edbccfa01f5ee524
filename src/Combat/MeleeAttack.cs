namespace Combat
{
    /// <summary>
    /// A close-combat strike. It lands on its target at once and cannot be thrown off by
    /// accuracy; the strike visual plays out after the hit.
    /// </summary>
    public class MeleeAttack : Attack
    {
        public override void OnProjectileSpawn(Projectile projectile)
        {
            base.OnProjectileSpawn(projectile);

            projectile.DestroySpecialEffectOnHit = false;
        }

        public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
        {
            return new MeleeSpecialEffect(projectile.Attacker, projectile.IntendedTarget);
        }

        /// <summary>
        /// The first update puts the strike on the target's position; the next one ends it.
        /// </summary>
        public override bool UpdateProjectile(Projectile projectile, float deltaTime)
        {
            if (projectile.HasHit || HasReachedDestination(projectile))
            {
                return false;
            }

            projectile.Position = projectile.Destination;
            return true;
        }
    }
}
