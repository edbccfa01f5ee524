using System;
using System.Collections.Generic;
using DamageEffects = ArtifactTemplateManager.DamageEffects;

namespace Combat
{
    /// <summary>
    /// Base of the marker types, one per damage effect, that key the damage profiles of an attack
    /// and the resistance profiles of a defence, so the two can be matched by type.
    /// </summary>
    public abstract class DamageType
    {
        private static readonly Dictionary<DamageEffects, Type> typesByEffect = new Dictionary<DamageEffects, Type>()
        {
            { DamageEffects.BASE, typeof(BaseDamageType) },
            { DamageEffects.COLD, typeof(ColdDamageType) },
            { DamageEffects.HEAT, typeof(HeatDamageType) },
            { DamageEffects.CYBER, typeof(CyberDamageType) },
            { DamageEffects.NEURAL, typeof(NeuralDamageType) },
            { DamageEffects.SHOCK, typeof(ShockDamageType) },
            { DamageEffects.CHEMICAL, typeof(ChemicalDamageType) },
            { DamageEffects.SONIC, typeof(SonicDamageType) },
            { DamageEffects.SPECTRAL, typeof(SpectralDamageType) }
        };

        /// <summary>
        /// The marker type of a damage effect.
        /// </summary>
        public static Type ForEffect(DamageEffects effect)
        {
            return typesByEffect[effect];
        }
    }
}
