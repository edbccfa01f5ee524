/*
 * Supplies a set of occluded points; a HashSet holds no duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IGameEntityOcclusionProvider
{
	HashSet<Point> GetOccludedPoints();
}
