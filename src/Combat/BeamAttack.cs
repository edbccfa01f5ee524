using UnityEngine;

namespace Combat
{
    /// <summary>
    /// Fires a beam that reaches its end point at once. The beam stays visible for BeamLifetime
    /// seconds after it is fired.
    /// </summary>
    public class BeamAttack : Attack
    {
        public float BeamLifetime { get; set; }

        /// <summary>
        /// Draw the beam from where the projectile started (the attacker's position) rather than
        /// from an origin set on the projectile afterwards, such as a turret's gun.
        /// </summary>
        public bool UseStartingOrigin { get; set; }

        public BeamAttack()
        {
            BeamLifetime = 0.075f;
        }

        public override void OnProjectileSpawn(Projectile projectile)
        {
            base.OnProjectileSpawn(projectile);

            // The beam is left to fade over its own lifetime after the projectile ends.
            projectile.DestroySpecialEffectOnHit = false;
        }

        public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
        {
            return new ProjectileSpecialEffect(ProjectileSpecialEffect.Styles.Beam, LocationGameEntity.GetWorldGridIncrement() * 0.12f, new Color(0.45f, 0.9f, 1f, 1f), BeamLifetime);
        }

        /// <summary>
        /// The first update puts the beam's head on its end point; the next one ends it.
        /// </summary>
        public override bool UpdateProjectile(Projectile projectile, float deltaTime)
        {
            if (projectile.HasHit || HasReachedDestination(projectile))
            {
                return false;
            }

            if (UseStartingOrigin)
            {
                projectile.Origin = projectile.Position;
                projectile.UpdateDirection();
            }

            projectile.Position = projectile.Destination;
            return true;
        }
    }
}
