/*
 * Makes partition display names distinct. Partitions sharing a name get letter suffixes on their
 * FullName in list order, while a partition with a unique name gets "the " prefixed to its
 * FullName.
 */
using System.Linq;

public static partial class LocationBuilder
{
    public static class NameGenerator
    {
        public static void GeneratePartitionNames(LocationGameModel model)
        {
            foreach (var groupedByTemplatePosition in model.Partitions
                .GroupBy(p => p.name)
                .Select(g => g)
                .ToDictionary(g => g.Key, g => g.ToList()))
            {
                if (groupedByTemplatePosition.Value.Count > 1)
                {
                    for (int i = 0; i < groupedByTemplatePosition.Value.Count; i++)
                    {
                        // Letters cycle every 26, and a number suffix appears only when ceil(i /
                        // 26) exceeds 1, which happens from i = 27. Example: i = 1 gives "B", and
                        // i = 27 gives "B-2".
                        var primaryName = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[i % 26].ToString();
                        var numById = UnityEngine.Mathf.Ceil(i / 26f);

                        if (numById > 1)
                        {
                            primaryName += "-" + numById;
                        }

                        var partition = groupedByTemplatePosition.Value[i];

                        partition.FullName = partition.FullName + " " + primaryName;
                    }
                }
                else
                {
                    groupedByTemplatePosition.Value.First().FullName = "the " + groupedByTemplatePosition.Value.First().FullName;
                }
            }
        }
    }
}
