/*
 * Builds a location's floor plan as rectangles on a grid. Mandatory rooms are first strung into a
 * horizontal chain joined by corridors. Branch rooms are then hung above and below the chain's
 * inner rooms, and sides still missing a branch get inaccessible mirrored copies. Next, straight
 * corridors join rooms that share a y alignment, everything moves to non-negative coordinates, and
 * rooms unreachable from the mission origin are marked inaccessible. ConfigurePartitionPoints then
 * indexes every grid point to its partition and builds each zone map. Placement changes only x1,
 * y1 and the w/h swap, and every shift adds one extra unit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class LocationBuilder
{
    public static class LayoutGenerator
    {
        /// <summary>
        /// Refuses a model that already has partitions, since placement appends to model.Partitions
        /// and chains off its last entry.
        /// </summary>
        public static void GenerateNewLayout(LocationGameModel model, float scale)
        {
            // This is just a safeguard for now as we only ever call this on new models
            if (model.Partitions.Count > 0) { throw new System.Exception("Cannot generate new layout for model - partitions already exist."); }

            PlacePartitions(model, scale);
        }

        /// <summary>
        /// Runs after layout and before any zone use. For each partition in list order, it
        /// registers every integer point of the inclusive rectangle x1..x2, y1..y2 in
        /// PointsToPartitions and PartitionPoints, then builds the partition's zone map. A point
        /// already owned by an earlier partition throws, so overlapping rectangles are rejected
        /// here.
        /// </summary>
        public static void ConfigurePartitionPoints(LocationGameModel model)
        {
            // Populate locPoint -> partition dict and the reverse (partition -> locPoint hashset)
            foreach (var partition in model.Partitions)
            {
                // Calculate ZoneToLocationCoord
                var partitionPointSet = new HashSet<Point>();
                model.PartitionPoints.Add(partition, partitionPointSet);
                var partitionPoint = new Point();

                // Float loop over x1..x2 inclusive, with each coordinate truncated to int.
                // Example: x1 2 and x2 4 register columns 2, 3 and 4.
                for (float x = partition.x1; x < partition.x2 + 1; x++)
                {
                    partitionPoint.X = (int)x;
                    for (float y = partition.y1; y < partition.y2 + 1; y++)
                    {
                        partitionPoint.Y = (int)y;
                        var p = new Point(partitionPoint.X, partitionPoint.Y);
                        partitionPointSet.Add(p);
                        if (model.PointsToPartitions.ContainsKey(p))
                        {
                            throw new System.Exception("Point already assigned. " + partition.templateName + " " + partition.partitionForm.name);
                        }
                        else
                        {
                            model.PointsToPartitions.Add(p, partition);
                        }
                    }
                }

                // Must follow the point registration above, since the conversion requires every
                // layout point to map back to this partition.
                partition.ZoneToLocationCoord = FurnitureGenerator.ConvertZoneLayoutToLocationPoints(partition, model, true);
            }
        }

        private static void PlacePartitions(LocationGameModel model, float scale)
        {
            var template = model.template;

            // Each rule's array is read as weight, min, max. Mandatory rules have a min above
            // zero. Their min and max are scaled and rounded with a floor of 1, except rules with
            // min and max both 1, which stay at 1. Example: min 2 and max 4 at scale 1.5 give 3
            // and 6.
            var mandatoryPartitions = template.PartitionFormsWeightsMinMax
                .SelectMany(pTemplateRule => pTemplateRule.Value, (pTemplateRule, formWeightMinMax) => new { pTemplateRule, formWeightMinMax })
                .Where(a => a.formWeightMinMax.Value[1] > 0)
                .Select(a => new { a, oneOnly = a.formWeightMinMax.Value[1] == 1 && a.formWeightMinMax.Value[2] == 1 })
                .Select(a => new { a, minMaxScale = a.oneOnly ? 1f : scale })
                .Select(a => new { template = a.a.a.pTemplateRule.Key, form = a.a.a.formWeightMinMax.Key, weight = a.a.a.formWeightMinMax.Value[0], min = (int)Mathf.Max(1, Mathf.Round(a.a.a.formWeightMinMax.Value[1] * a.minMaxScale)), max = (int)Mathf.Max(1, Mathf.Round(a.a.a.formWeightMinMax.Value[2] * a.minMaxScale)) })
                .ToHashSet();
            // Optional rules are those with max above min. Scaling here has no floor, so a small
            // scale can round min or max to 0. A rule can be both mandatory and optional.
            var optionalPartitions = template.PartitionFormsWeightsMinMax
                .SelectMany(pTemplateRule => pTemplateRule.Value, (pTemplateRule, formWeightMinMax) => new { pTemplateRule, formWeightMinMax })
                .Where(a => a.formWeightMinMax.Value[2] - a.formWeightMinMax.Value[1] > 0)
                .Select(a => new { template = a.pTemplateRule.Key, form = a.formWeightMinMax.Key, weight = a.formWeightMinMax.Value[0], min = (int)Mathf.Round(a.formWeightMinMax.Value[1] * scale), max = (int)Mathf.Round(a.formWeightMinMax.Value[2] * scale) })
                .ToHashSet();
            // Corridors are every joining form, left unscaled; their weight drives the random
            // corridor choices below.
            var corridors = template.PartitionFormsWeightsMinMax
                .SelectMany(pTemplateRule => pTemplateRule.Value, (pTemplateRule, formWeightMinMax) => new { pTemplateRule, formWeightMinMax })
                .Where(a => a.formWeightMinMax.Key.IsJoiningPartition)
                .Select(a => new { template = a.pTemplateRule.Key, form = a.formWeightMinMax.Key, weight = a.formWeightMinMax.Value[0], min = a.formWeightMinMax.Value[1], max = a.formWeightMinMax.Value[2] })
                .ToHashSet();

            // Only builds and logs a table of the parsed rules.
            var debugReporter = new StringUtilities.Reporter("== Location template: " + template.name + " ==");
            debugReporter.AddRow("Mandatory");
            foreach (var mp in mandatoryPartitions)
            {
                debugReporter.AddRow(" " + mp.template.name, mp.form.name, mp.min.ToString());
            }
            debugReporter.AddRow("Optional");
            foreach (var mp in optionalPartitions)
            {
                debugReporter.AddRow(" " + mp.template.name, mp.form.name, new int[] { mp.weight, mp.min, mp.max }.JoinAsString("|").ToString());
            }
            debugReporter.AddRow("Corridors");
            foreach (var mp in corridors)
            {
                debugReporter.AddRow(" " + mp.template.name, mp.form.name, mp.weight.ToString());
            }

            Watcher.Log(debugReporter.GetOutput());

            // Calculate the target number of rooms by adding all mandatory rooms and then a scaling factor
            int maxLoop = 100;
            // Example: mandatory mins 1, 3 and 2 at scale 2 give round(2 × 7) = 14 chain rooms.
            int targetRoomCount = mandatoryPartitions.Sum(mp => mp.min) + 1;
            targetRoomCount = Mathf.RoundToInt(scale * targetRoomCount);

            int rCount = 0;
            // Chain loop, capped at 100 iterations, including those spent dropping satisfied
            // rules. Each pass takes the mandatory rule with the lowest layoutProgression on its
            // template's first crew branch, or the highest for the final slot. A rule is dropped
            // once the model holds min of that template and form. rCount counts rooms only, not
            // corridors.
            while (mandatoryPartitions.Count() > 0 && rCount < targetRoomCount && maxLoop > 0)
            {
                maxLoop--;

                // Select mandatory partition with lowest layout progression
                var newPartition = mandatoryPartitions.OrderBy(mp => mp.template.crewBranchWeight.First().Key.layoutProgression).First();
                if (rCount == targetRoomCount - 1)
                {
                    // Select last one based on highest layout progression
                    newPartition = mandatoryPartitions.OrderBy(mp => mp.template.crewBranchWeight.First().Key.layoutProgression).Last();
                }

                // If location already has the maximum acceptable amount of such rooms, 
                // remove it from the list of mandatory rooms
                if (model.Partitions.Count(p => p.partitionTemplate == newPartition.template && p.partitionForm == newPartition.form) >= newPartition.min)
                {
                    mandatoryPartitions.Remove(newPartition);
                    continue;
                }

                // Every room after the first is preceded by a corridor. Half the time the corridor
                // is chosen by weight × area; otherwise it is the first corridor form of height 1.
                // It is flipped, its y1 moves by one minus its centre y, its x1 moves by the
                // previous partition's x2 plus one, and it is linked both ways to that partition.
                if (model.Partitions.Any())
                {
                    // Add a corridor between the last room and the room we are generating
                    PartitionGameModel corridor = new PartitionGameModel();
                    if (Random.Range(0, 2) == 0)
                    {
                        var pCorridor = corridors.RandomElementByWeight(mp => mp.weight * (mp.form.height * mp.form.width));
                        corridor.FromTemplate(pCorridor.template);
                        corridor.AssignForm(pCorridor.form);
                    }
                    else
                    {
                        var pCorridor = corridors.Where(mp => mp.form.height == 1).First();
                        corridor.FromTemplate(pCorridor.template);
                        corridor.AssignForm(pCorridor.form);
                    }


                    Flip(corridor);
                    ShiftAlongY(corridor, 0 - corridor.centrePoint.y);
                    ShiftAlongX(corridor, model.Partitions.Last().x2);
                    RegisterConnection(corridor, model.Partitions.Last(), true);

                    model.Partitions.Add(corridor);
                }

                // Connect new room to previous room

                PartitionGameModel newRoomModel = new PartitionGameModel();
                newRoomModel.FromTemplate(newPartition.template);
                newRoomModel.AssignForm(newPartition.form);

                // The room is flipped half the time, then given the same y and x moves and linked
                // to the corridor just added.
                if (Random.Range(0, 2) == 0)
                {
                    Flip(newRoomModel);
                }

                ShiftAlongY(newRoomModel, 0 - newRoomModel.centrePoint.y);

                if (model.Partitions.Any())
                {
                    ShiftAlongX(newRoomModel, model.Partitions.Last().x2);
                    RegisterConnection(newRoomModel, model.Partitions.Last(), true);
                }

                model.Partitions.Add(newRoomModel);                

                // Only the first chain room, the one placed without an x shift, is flagged for the
                // hatch.
                if (rCount == 0)
                {
                    model.FlagRoomForHatch(newRoomModel);
                }

                rCount++;
            }

            // The spine rooms should be all rooms placed between the first and last
            //  they are aligned on the Y axis around the middle point

            List<PartitionGameModel> spinePartitions = new List<PartitionGameModel>(model.Partitions.Where(p => p.partitionForm.height > 1));

            // The spine is every partition, corridors included, whose form height exceeds 1; the
            // height is read from the form, so flips do not affect it. With more than two, the
            // first and last are left out, so the chain's end rooms get no branches.
            if (spinePartitions.Count > 2)
            {
                spinePartitions.Remove(spinePartitions.First());
                spinePartitions.Remove(spinePartitions.Last());
            }

            Queue<PartitionGameModel> spineQueue = new Queue<PartitionGameModel>(spinePartitions);

            maxLoop = 30;

            // In order to order the spine rooms, we need each room to determine the lowest index crew branch
            int currentCluster = 1;

            // Branch loop, up to 30 iterations. Mandatory rules are used while any remain, then
            // optional ones.
            while (mandatoryPartitions.Count() + optionalPartitions.Count() > 0 && maxLoop > 0 && spineQueue.Count > 0)
            {
                maxLoop--;

                // We always check mandatory rooms first, so if not empty - use the mandatory hashset
                var nextPoolHashSet = mandatoryPartitions;
                if (nextPoolHashSet.Count == 0)
                {
                    nextPoolHashSet = optionalPartitions;
                }

                var spinePartition = spineQueue.Dequeue();

                if (!spinePartition.partitionForm.IsJoiningPartition)
                {
                    // currentCluster keeps its last value when the dequeued spine partition is a
                    // joining form.
                    currentCluster = spinePartition.partitionTemplate.crewBranchWeight.First().Key.layoutProgression;
                }

                // The random branch is drawn once per rule while sorting, so the closeness test
                // can differ between calls for templates with several branches.
                var nextPartition = nextPoolHashSet.OrderBy(p => Mathf.Abs(p.template.crewBranchWeight.Random().Key.layoutProgression - currentCluster)).First();

                // Mandatory rules stop at min and optional ones at max. A full rule is dropped and
                // the spine room requeued without any branch attempt.
                if (model.Partitions.Count(p => p.partitionTemplate == nextPartition.template && p.partitionForm == nextPartition.form) >= (nextPoolHashSet == mandatoryPartitions ? nextPartition.min : nextPartition.max))
                {
                    nextPoolHashSet.Remove(nextPartition);
                    spineQueue.Enqueue(spinePartition);
                    continue;
                }

                PartitionTemplate newPartitionTemplate = nextPartition.template;
                PartitionForm newPartitionForm = nextPartition.form;
                
                // Calculate max area we can have for our corridor
                var maxCorridor = corridors.Max(p => p.form.height * p.form.width) + 1;

                // Select a random corridor
                var corridor = corridors.RandomElementByWeight(p => p.weight * (maxCorridor - (p.form.height) * p.form.width));
                // The corridor above is drawn with weight × (largest area + 1 − area), favouring
                // small corridors. Example: areas 3 and 5 give maxCorridor 6 and factors 3 and 1.
                // np then picks the first side to try at even odds.
                bool np = true;
                if (Random.Range(0, 2) == 0)
                {
                    np = false;
                }

                // One or the other direction will work, so if the first fails try the opposite side
                if (!TryAndAddBranch(model, spinePartition, corridor.template, corridor.form, newPartitionTemplate, newPartitionForm, np))
                {
                    // If both sides fail, nothing is added for this rule on this pass.
                    TryAndAddBranch(model, spinePartition, corridor.template, corridor.form, newPartitionTemplate, newPartitionForm, !np);
                }

                // Only connections lying wholly past the room in y count here. Until the room has
                // one at lower y and one at higher y, it goes back in the queue.
                PartitionGameModel otherRoom = spinePartition.connections.FirstOrDefault(c => c.y2 < spinePartition.y1);
                PartitionGameModel otherRoom2 = spinePartition.connections.FirstOrDefault(c => c.y1 > spinePartition.y2);

                if (otherRoom == null || otherRoom2 == null)
                {
                    spineQueue.Enqueue(spinePartition);
                    continue;
                }
                
            }

            // Rooms along the spine still missing a branch on one side get a mirrored, inaccessible branch
            maxLoop = 30;
            // np is true when the existing branch corridor lies at lower y (its y2 below the
            // room's y1), and the copy then goes to the higher-y side. A room with no branch
            // corridor is dropped, and a copy that would overlap anything is not added.
            while (spineQueue.Count > 0 && maxLoop > 0)
            {
                maxLoop--;

                var spineP = spineQueue.Dequeue();

                bool np = true;
                PartitionGameModel corridor = spineP.connections.Where(c => c.y2 < spineP.y1).FirstOrDefault();
                if (corridor == null)
                {
                    corridor = spineP.connections.Where(c => c.y1 > spineP.y2).FirstOrDefault();
                    np = false;
                }

                if (corridor != null)
                {
                    PartitionTemplate branchPartTemplate = null;
                    PartitionForm branchOgForm = null;

                    if (np)
                    {
                        var branchOg = corridor.connections.Where(c => c.y2 < corridor.y1).FirstOrDefault();
                        // The far room is the corridor's connection lying further out on the same
                        // side. Its template and form are reused without any flip.
                        branchPartTemplate = branchOg.partitionTemplate;
                        branchOgForm = branchOg.partitionForm;
                    }
                    else
                    {
                        var branchOg = corridor.connections.Where(c => c.y1 > corridor.y2).FirstOrDefault();
                        branchPartTemplate = branchOg.partitionTemplate;
                        branchOgForm = branchOg.partitionForm;
                    }

                    PartitionGameModel mCorridor = new PartitionGameModel();
                    mCorridor.FromTemplate(corridor.partitionTemplate);
                    mCorridor.AssignForm(corridor.partitionForm);

                    //shift to X center point of corridor
                    ShiftAlongX(mCorridor, (spineP.centrePoint.x - mCorridor.centrePoint.x - 1));

                    //shift to y center point
                    float corridorFacingCentre = mCorridor.centrePoint.y;
                    float cc1 = 0 - corridorFacingCentre;
                    ShiftAlongY(mCorridor, cc1);

                    //use north or south
                    float distanceCorridorY = spineP.y2 - mCorridor.y1;
                    // With np true the distance is kept, so y1 becomes spineP.y2 + 1, the first
                    // row past the room. Otherwise the distance is negated and 2 is subtracted, to
                    // move to the lower-y side.
                    if (!np)
                    {
                        distanceCorridorY = (-distanceCorridorY) - 2;
                    }

                    //shift to alignment point
                    ShiftAlongY(mCorridor, distanceCorridorY);

                    // The spine room is left out of the check because the corridor touches it on
                    // purpose, and padding 1 would count that as overlap.
                    if (!model.Partitions.Where(p => p != spineP).Where(otherPartition => IsOverlap(mCorridor, otherPartition, 1)).Any())
                    {
                        PartitionGameModel newPartitionModel = new PartitionGameModel();

                        newPartitionModel.FromTemplate(branchPartTemplate);
                        newPartitionModel.AssignForm(branchOgForm);

                        ShiftAlongY(newPartitionModel, 0 - newPartitionModel.centrePoint.y);

                        ShiftAlongX(newPartitionModel, (mCorridor.centrePoint.x - newPartitionModel.centrePoint.x - 1));

                        if (distanceCorridorY >= 0)
                        {
                            ShiftAlongY(newPartitionModel, Mathf.Abs(mCorridor.y2 - newPartitionModel.y1));
                        }
                        else
                        {
                            ShiftAlongY(newPartitionModel, -Mathf.Abs(mCorridor.y1 - newPartitionModel.y2) - 2);
                        }

                        // The new room is checked before its corridor is in the model, so touching
                        // its own corridor does not block it.
                        if (!model.Partitions.Where(otherPartition => IsOverlap(newPartitionModel, otherPartition, 1)).Any())
                        {
                            mCorridor.InAccessible = true;
                            newPartitionModel.InAccessible = true;

                            model.Partitions.Add(mCorridor);
                            model.Partitions.Add(newPartitionModel);

                            RegisterConnection(mCorridor, newPartitionModel, true);
                            RegisterConnection(spineP, mCorridor, true);
                        }
                    }
                }
            }

            // Cross-link candidates are non-spine partitions with w + h above 2, ordered by x1.
            var nonSpineRooms = model.Partitions.Where(p => !spinePartitions.Contains(p) && p.w + p.h > 2).OrderBy(p => p.x1).ToList();
            var nonSpineRoomsQueue = new Queue<PartitionGameModel>(nonSpineRooms);

            maxLoop = 100;
            // Each room is taken once, up to 100 rooms in all, and tries its yAlignments in random
            // order. For each alignment it finds the nearest room further along x that shares it,
            // and spans the gap with a flipped corridor whose form height equals the gap. Example:
            // x2 10 and a target x1 14 give a gap of 3. The first corridor that overlaps nothing
            // else is added and linked to both rooms.
            while (nonSpineRoomsQueue.Count > 0 && maxLoop > 0)
            {
                maxLoop--;

                var alignedRoom = nonSpineRoomsQueue.Dequeue();
                var farX = alignedRoom.x2;

                foreach (var y in alignedRoom.yAlignments.OrderBy(y => Random.Range(0.0f, 1.0f)))
                {
                    // Match a nearby room to the available alignment
                    var targetRoom = nonSpineRooms.Where(r => r != alignedRoom && r.yAlignments.Contains(y) && r.x1 > alignedRoom.x2).OrderBy(r => r.x1 - farX).FirstOrDefault();
                    if (targetRoom != null && corridors.Count != 0)
                    {
                        var dist = targetRoom.x1 - farX - 1;
                        var corridor = corridors.FirstOrDefault(c => c.form.height == dist);
                        if (corridor != null)
                        {
                            PartitionGameModel mCorridor = new PartitionGameModel();
                            mCorridor.FromTemplate(corridor.template);
                            mCorridor.AssignForm(corridor.form);

                            Flip(mCorridor);

                            // Because each shift adds one, y1 moves by exactly y and x1 by farX +
                            // 1.
                            ShiftAlongY(mCorridor, y - 1);
                            ShiftAlongX(mCorridor, farX);

                            // Both end rooms are left out of the check because the corridor
                            // touches them.
                            if (!model.Partitions.Where(p => (p != targetRoom && p != alignedRoom)).Where(otherPartition => LocationBuilder.LayoutGenerator.IsOverlap(mCorridor, otherPartition, 1)).Any())
                            {
                                model.Partitions.Add(mCorridor);

                                RegisterConnection(mCorridor, alignedRoom, true);
                                RegisterConnection(mCorridor, targetRoom, true);
                                break;
                            }
                        }
                    }
                }
            }

            // Shift all the rooms to a positive coordinate space
            ShiftCoordinatesToPositiveSpace(model.Partitions);

            // Final reachability sweep. Partitions already inaccessible, such as mirrored
            // branches, are skipped, and any other partition with no path from MissionOrigin is
            // marked inaccessible.
            foreach (var p in model.Partitions)
            {
                if (p.InAccessible) { continue; }

                if (!model.GetPathsBetweenPartitions(model.MissionOrigin, p, false).Any())
                {
                    p.InAccessible = true;
                }
            }
        }

        // Helper Methods

        // Partition generation

        static bool TryAndAddBranch(LocationGameModel model, PartitionGameModel spinePartition, PartitionTemplate corridorTemplate, PartitionForm corridorForm, PartitionTemplate pTemplate, PartitionForm pForm, bool north)
        {
            // Tries to hang a pTemplate/pForm room off spinePartition through a new corridor on
            // one side. Nothing is added unless both the corridor and the room fit, so a failure
            // leaves the model unchanged and the caller can try the other side.
            PartitionGameModel mCorridor = new PartitionGameModel();
            mCorridor.FromTemplate(corridorTemplate);
            mCorridor.AssignForm(corridorForm);

            //shift to X center point of corridor
            ShiftAlongX(mCorridor, (spinePartition.centrePoint.x - mCorridor.centrePoint.x - 1));

            //shift to y center point
            float corridorFacingCentre = mCorridor.centrePoint.y;
            // The - 1 passed with the x shift cancels ShiftAlongX's extra unit, so x1 moves by
            // exactly the centre difference. This y shift instead moves y1 by one minus the centre
            // y.
            float cc1 = 0 - corridorFacingCentre;
            ShiftAlongY(mCorridor, cc1);

            //use north or south
            float distanceCorridorY = spinePartition.y2 - mCorridor.y1;
            // With north false, y1 ends at spinePartition.y2 + 1. Example: spine y2 4 and corridor
            // y1 -1 give a distance of 5; ShiftAlongY adds 6, so y1 becomes 5. North negates the
            // offset and subtracts 2 to go to the other side.
            if (north)
            {
                distanceCorridorY = (-distanceCorridorY) - 2;
            }

            //shift to alignment point
            ShiftAlongY(mCorridor, distanceCorridorY);

            // The spine is excluded because the corridor touches it on purpose, and padding 1
            // treats touching as overlap.
            if(model.Partitions.Where( p => p != spinePartition).Where(otherPartition => IsOverlap(mCorridor, otherPartition, 1)).Any()) 
            {
                return false;
            }

            PartitionGameModel newPartitionModel = new PartitionGameModel();

            newPartitionModel.FromTemplate(pTemplate);
            newPartitionModel.AssignForm(pForm);

            // Random.Range(0, 5) returns 0 to 4, so the room is flipped four times in five.
            if (Random.Range(0, 5) > 0)
            {
                Flip(newPartitionModel);
            }

            ShiftAlongY(newPartitionModel, 0 - newPartitionModel.centrePoint.y);

            ShiftAlongX(newPartitionModel, (mCorridor.centrePoint.x - newPartitionModel.centrePoint.x - 1));

            // A positive distance means the corridor went past the spine's y2, so the room
            // continues past the corridor's y2. Otherwise the room goes past the corridor's y1 in
            // the other direction.
            if (distanceCorridorY > 0)
            {
                ShiftAlongY(newPartitionModel, Mathf.Abs(mCorridor.y2 - newPartitionModel.y1));
            }
            else
            {
                ShiftAlongY(newPartitionModel, -Mathf.Abs(mCorridor.y1 - newPartitionModel.y2) - 2);
            }

            // Checked before the corridor is in the model, so the room may touch its own corridor,
            // while touching any other partition counts as overlap.
            if (!model.Partitions.Where(otherPartition => IsOverlap(newPartitionModel, otherPartition, 1)).Any())
            {
                // The corridor and room are added and linked only together: corridor–room and
                // spine–corridor, each both ways.
                model.Partitions.Add(mCorridor);
                model.Partitions.Add(newPartitionModel);

                RegisterConnection(mCorridor, newPartitionModel, true);
                RegisterConnection(spinePartition, mCorridor, true);

                return true;
            }

            return false;

        }

        /// <summary>
        /// Inclusive rectangle test with p2 grown by padding on every side. Example: with p2.x2 5,
        /// p1.x1 6 and matching y ranges, they overlap at padding 1 (6 &lt;= 6) but not at padding
        /// 0.
        /// </summary>
        static bool IsOverlap(PartitionGameModel p1, PartitionGameModel p2, int padding = 0)
        {
            return (p1.x1 <= (p2.x2 + padding) && p1.x2 >= (p2.x1 - padding) && p1.y1 <= (p2.y2 + padding) && p1.y2 >= (p2.y1 - padding));
        }

        static void ShiftCoordinatesToPositiveSpace(IEnumerable<PartitionGameModel> partitions)
        {
            // Smallest x and y over both corners of all partitions. The shift passes -min - 1
            // because ShiftAlongX/Y add one, so x1 and y1 move by exactly -min. Example: a minimum
            // x of -7 passes 6, x1 gains 7, and a partition with x1 -7 ends at 0.
            var minXY = partitions.Aggregate(new { MinX = float.MaxValue, MinY = float.MaxValue }, (accumulator, p) => new { MinX = Mathf.Min(p.x1, p.x2, accumulator.MinX), MinY = Mathf.Min(p.y1, p.y2, accumulator.MinY) });

            foreach (var p in partitions)
            {
                ShiftAlongXY(p, new Vector2(0 - minXY.MinX - 1, 0 - minXY.MinY - 1));
            }
        }

        /// <summary>
        /// Rotates the rectangle by swapping width and height; x1 and y1 stay put.
        /// </summary>
        static void Flip(PartitionGameModel pModel)
        {
            float temp = pModel.w;
            pModel.w = pModel.h;
            pModel.h = temp;
        }

        /// <summary>
        /// Adds units + 1 to x1 only. Callers wanting an exact move pass one less: ShiftAlongX(p,
        /// 4) raises x1 by 5.
        /// </summary>
        static void ShiftAlongX(PartitionGameModel pModel, float units)
        {
            // Move 1 unit closer for corridors

            pModel.x1 += units + 1;
        }

        /// <summary>
        /// Same extra unit as ShiftAlongX, applied to y1.
        /// </summary>
        static void ShiftAlongY(PartitionGameModel pModel, float units)
        {
            // Move 1 unit closer for corridors

            pModel.y1 += units + 1;
        }

        static void ShiftAlongXY(PartitionGameModel pModel, Vector2 xy)
        {
            ShiftAlongX(pModel, xy.x);
            ShiftAlongY(pModel, xy.y);
        }

        /// <summary>
        /// connections is a set, so registering the same link twice changes nothing; passing false
        /// makes a one-way link.
        /// </summary>
        static void RegisterConnection(PartitionGameModel pModel, PartitionGameModel otherModel, bool bidirectional = true)
        {
            pModel.connections.Add(otherModel);

            if (bidirectional)
            {
                otherModel.connections.Add(pModel);
            }
        }

    }
}
