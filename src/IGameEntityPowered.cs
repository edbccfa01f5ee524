/*
 * Exposes current power level and a world-space power point offset.
 */
using UnityEngine;

public interface IGameEntityPowered
{
	float CurrentPowerLevel { get; }
	Vector3 PowerPointWorldOffset { get; }



}
