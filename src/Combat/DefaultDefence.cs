using DamageEffects = ArtifactTemplateManager.DamageEffects;

namespace Combat
{
    /// <summary>
    /// A defence built from plain values. Without parameters it resists nothing and dodges
    /// nothing.
    /// </summary>
    public class DefaultDefence : Defence
    {
        public void SetDefenceParameters(float penetrationResistance, float dodge)
        {
            PenetrationResistance = penetrationResistance;
            Dodge = dodge;
        }

        /// <summary>
        /// Adds resistance to the damage type of an effect; resistances to the same effect add up.
        /// </summary>
        public void AddResistanceProfile(DamageEffects effect, float resistance)
        {
            ResistanceProfile profile;
            if (resistanceProfiles.TryGetValue(DamageType.ForEffect(effect), out profile))
            {
                profile.BaseResistance += resistance;
            }
            else
            {
                resistanceProfiles.Add(DamageType.ForEffect(effect), new ResistanceProfile(resistance));
            }
        }
    }
}
