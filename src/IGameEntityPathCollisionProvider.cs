/*
 * Supplies a set of blocked points, with no duplicates in it.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IGameEntityPathCollisionProvider
{

	HashSet<Point> GetBlockedPoints();
}
