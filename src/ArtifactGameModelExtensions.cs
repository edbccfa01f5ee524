using System;
using System.Collections.Generic;
using System.Linq;

public static class ArtifactGameModelExtensions
{
    /// <summary>
    /// The artifacts that have parts with every one of the given property types, in their order.
    /// For example FurnitureProperty and OffensiveProperty together pick out sentinels.
    /// </summary>
    public static IEnumerable<ArtifactGameModel> GetArtifactsWithProperty(this IEnumerable<ArtifactGameModel> artifacts, params Type[] propertyTypes)
    {
        return artifacts.Where(a => a != null && propertyTypes.All(t => a.ComponentsWithProperty.ContainsKey(t)));
    }

    /// <summary>
    /// The artifacts grouped by the slots they can be equipped in. An artifact with several equip
    /// types is in the set of each. Equip types with no artifact get no key.
    /// </summary>
    public static Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>> SplitIntoEquipTypes(this IEnumerable<ArtifactGameModel> artifacts)
    {
        var result = new Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>>(EnumComparer<ArtifactTemplateManager.EquipTypes>.Comparer);
        foreach (ArtifactGameModel artifact in artifacts)
        {
            if (artifact == null || artifact.EquippableTypes == null)
            {
                continue;
            }

            foreach (ArtifactTemplateManager.EquipTypes equipType in artifact.EquippableTypes)
            {
                HashSet<ArtifactGameModel> set;
                if (!result.TryGetValue(equipType, out set))
                {
                    set = new HashSet<ArtifactGameModel>();
                    result.Add(equipType, set);
                }

                set.Add(artifact);
            }
        }

        return result;
    }

    /// <summary>
    /// The artifacts that provide attachment points of the given type, most points first.
    /// Artifacts providing none are dropped; equal counts keep their order.
    /// </summary>
    public static List<ArtifactGameModel> ArtifactsOrderedBySlotProvision(this List<ArtifactGameModel> artifacts, ArtifactTemplateManager.AttachmentTypes slot)
    {
        return artifacts
            .Where(a => a != null)
            .Select(a => new { artifact = a, count = ProvidedPoints(a, slot) })
            .Where(a => a.count > 0)
            .OrderByDescending(a => a.count)
            .Select(a => a.artifact)
            .ToList();
    }

    /// <summary>
    /// The artifacts whose attachment point needs fit in the points remaining, in their order.
    /// With no remaining points (null, as for an agent without a suit) only artifacts that need
    /// none fit.
    /// </summary>
    public static IEnumerable<ArtifactGameModel> FilterToSatisfyAttachRequirements(this IEnumerable<ArtifactGameModel> artifacts, Dictionary<ArtifactTemplateManager.AttachmentTypes, int> pointsRemaining)
    {
        return artifacts.Where(a => a != null && a.GetAttachPointsRequired().All(req =>
        {
            int available;
            return pointsRemaining != null && pointsRemaining.TryGetValue(req.Key, out available) && available >= req.Value;
        }));
    }

    private static int ProvidedPoints(ArtifactGameModel artifact, ArtifactTemplateManager.AttachmentTypes slot)
    {
        int count;
        artifact.GetAttachPointsProvided().TryGetValue(slot, out count);
        return count;
    }
}
