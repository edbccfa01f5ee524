using UnityEngine;

namespace Combat
{
    /// <summary>
    /// Fires bullets that fly straight at their speed until they strike a target or the ship,
    /// drawn as tracers.
    /// </summary>
    public class BallisticAttack : Attack
    {
        /// <summary>
        /// Fired from a side arm rather than a primary weapon; its tracers are thinner.
        /// </summary>
        public bool IsSidearm { get; set; }

        public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
        {
            float width = LocationGameEntity.GetWorldGridIncrement() * (IsSidearm ? 0.1f : 0.15f);
            return new ProjectileSpecialEffect(ProjectileSpecialEffect.Styles.Tracer, width, new Color(1f, 0.85f, 0.45f, 1f));
        }
    }
}
