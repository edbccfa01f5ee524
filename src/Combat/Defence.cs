using System;
using System.Collections.Generic;

namespace Combat
{
    /// <summary>
    /// What a combat target sets against incoming attacks: resistance to penetration, dodge, and a
    /// resistance profile per damage type, keyed like the damage profiles of an attack.
    /// </summary>
    public abstract class Defence
    {
        /// <summary>
        /// Resistance to one damage type; it is taken off the damage of that type.
        /// </summary>
        public class ResistanceProfile
        {
            public float BaseResistance;

            public ResistanceProfile(float baseResistance)
            {
                BaseResistance = baseResistance;
            }
        }

        protected readonly Dictionary<Type, ResistanceProfile> resistanceProfiles = new Dictionary<Type, ResistanceProfile>();

        /// <summary>
        /// An invincible target takes no damage and no critical effects.
        /// </summary>
        public bool IsInvincible { get; protected set; }

        /// <summary>
        /// Set against the penetration of an attack.
        /// </summary>
        public float PenetrationResistance { get; protected set; }

        /// <summary>
        /// Shrinks the area in which a projectile counts as a hit.
        /// </summary>
        public float Dodge { get; protected set; }

        public IDictionary<Type, ResistanceProfile> GetResistanceProfiles()
        {
            return resistanceProfiles;
        }
    }
}
