/*
 * Builds an enemy agent from a template and fills its equipped-item slots. AutoEquip is the entry
 * point and reads the inherited template and bodyParts. Templates that can wield artifacts get a
 * primary weapon, a passive item and a sidearm, each drawn from the template's accessibleArtifacts
 * with the dictionary value as its weight, and the slot stores Clone(false) of the pick. Other
 * templates put their highest-damage body part in the primary slot instead. A suit is drawn the
 * same way when the template allows it.
 */
using System;
using System.Linq;

public class EnemyAgentGameModel : AgentGameModel
{
    public ArtifactGameModel StartMarker { get; set; }
    public EnemyAgentMirror Knowledge { get; set; }

    // Instantiate a monster with a template
    public EnemyAgentGameModel (AgentTemplate template)
    {
        FromTemplate(template, null);
    }

    public void AutoEquip()
    {
        if (template.canWieldArtifacts)
        {
            AutoEquipPrimaryItem();
            AutoEquipPassiveItem();
            AutoEquipSidearm();
        }
        else
            AutoEquipBodyPartAsPrimary();

        if (template.canWearSuit)
            AutoEquipSuit();
    }

    private void AutoEquipBodyPartAsPrimary()
    {
        // Scores each body part by summing its offensive damage-effect bonuses and damage-method
        // bonuses, so bonuses of 3 and 2 score 5. Parts scoring zero or less are dropped and the
        // rest are sorted highest first. LINQ sorting is stable, so parts with equal scores keep
        // bodyParts order.
        var results = bodyParts
            .Select(bp =>
                new { bp, damage = bp.GetOffensiveDamageEffectBonuses().Values.Sum() + bp.GetOffensiveDamageMethodBonuses().Values.Sum() })
            .Where(a => a.damage > 0)
            .OrderByDescending(a => a.damage)
            .Select(a => a.bp);

        // results is a deferred query, so Any and First each enumerate it again.
        if (!results.Any())
            throw new Exception($"Could not find damage dealing body part for {template.Morphology}");

        EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY] = results.First();
    }

    private void AutoEquipPrimaryItem()
    {
        if (template == null)
            throw new Exception("dn template is null");

        if (template.accessibleArtifacts == null)
            throw new Exception("dn template accessible is null");

        if (!template.accessibleArtifacts.Any())
            throw new Exception("no accessibles");
        // A primary candidate must need a WEAPONS attach point and also be equippable as PRIMARY.
        // The dictionary value of each candidate is its weight in the random draw.
        var wpn = NumericUtilities.RandomElementByWeight(
                template.accessibleArtifacts.Where(kvp => kvp.Key.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.WEAPONS) && kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)),
                kvp => kvp.Value)
            .Key;

        // A null key means no artifact was picked, and this case throws with the morphology and
        // the names of all accessible artifacts.
        if (wpn != null)
            EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY] = wpn.Clone(false);
        else
            throw new Exception($"Could not equip primary weapon {template.Morphology} has artifacts: {template.accessibleArtifacts.Select(a => a.Key.name).JoinAsString(",", true)}");
    }

    private void AutoEquipSidearm()
    {
        if (template == null)
            throw new Exception("dn template is null");

        if (template.accessibleArtifacts == null)
            throw new Exception("dn template accessible is null");

        if (!template.accessibleArtifacts.Any())
            throw new Exception("no accessibles");
        // Any artifact equippable as SIDE_ARM qualifies here, with no attach-point test. A null
        // pick leaves the slot as it was rather than throwing.
        var wpn = NumericUtilities.RandomElementByWeight(
                template.accessibleArtifacts.Where(kvp => kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)),
                kvp => kvp.Value)
            .Key;

        if (wpn != null)
            EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM] = wpn.Clone(false);
    }

    private void AutoEquipPassiveItem()
    {
        // Unlike the primary and sidearm draws, this one has no null or empty checks on
        // accessibleArtifacts. The slot is written only when the picked key is non-null.
        var a = NumericUtilities.RandomElementByWeight(template.accessibleArtifacts.Where(kvp => kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)), kvp => kvp.Value);
        if (a.Key != null)
            EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE] = a.Key.Clone(false);
    }

    private void AutoEquipSuit()
    {
        var a = NumericUtilities.RandomElementByWeight(template.accessibleArtifacts.Where(kvp => kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)), kvp => kvp.Value);
        if (a.Key != null)
            EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] = a.Key.Clone(false);
    }

    public void Kill()
    {
        // Kill only sets the IsDead flag and does nothing else here.
        IsDead = true;
    }

    public void OutputStatus()
    {
    }
}
