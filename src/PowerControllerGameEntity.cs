/*
 * Power controllers let the selected deadnaut raise or lower the power of the core serving the
 * controller's partition, or repair the controller. The deadnaut does this either by walking to it
 * or, in the hacking map state, through a hack. The damaged and repaired flags are read once from
 * the artifact model at first sighting. Those flags decide which options appear, whether the
 * interaction shows while hacking, and the power level the controller reports. The option strings
 * must match across UpdateInteractionText, the option list and the switch in
 * ProcessInteractionOption.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Deadnauts.Missions;

public class PowerControllerGameEntity : GameEntity, IGameEntityHackable, IGameEntityInteractable, IGameEntityPowered
{
	/// <summary>
	/// Local offsets along right, up and forward, used for both the interactor origin and the power
	/// point.
	/// </summary>
	private Vector3 interactionOffsets = new Vector3(0f, 0.09f, 0.09f);

	private const string powerKeyword = "power";

	private const string boostPowerKeyword = "increase";

	private const string reducePowerKeyword = "decrease";

	private const string repairKeyword = "repair";

	/// <summary>
	/// Guards the one-time read of the functional state in OnFirstSightingByPlayer.
	/// </summary>
	private bool isRepairStateSet;

	private bool isDamaged;

	private bool isRepaired;

	public bool showReferencePartition;

	private bool hackSet;

	/// <summary>
	/// Direction chosen when a hack is started; OnSuccessfulHack applies it later.
	/// </summary>
	private bool boostOnHack;

	public override void OnFirstSightingByPlayer()
	{
		GetUserInterfaceObject<PowerControllerUserInterfaceObject>().Reveal();
		if (!isRepairStateSet)
		{
			isRepairStateSet = true;
			ArtifactGameModel gameModel = GetGameModel<ArtifactGameModel>();
			isDamaged = false;
			isRepaired = true;
			// A functional system leaves the controller undamaged and repaired. A non-functional
			// one marks it damaged and unrepaired.
			if (!gameModel.IsSystemFunctional())
			{
				isDamaged = true;
				isRepaired = false;
			}
		}
	}

	bool IGameEntityInteractable.IsInteractable => true;

	string IGameEntityInteractable.UpdateInteractionText()
	{
		return "power";
	}

	public bool IsDamaged => isDamaged;

	public bool IsRepaired => isRepaired;

	/// <summary>
	/// Works in two steps: the "power" option returns the sub-options to show, and a chosen
	/// sub-option starts the action and returns null. Core power and its limits are read for the
	/// partition the controller sits in.
	/// </summary>
	string[] IGameEntityInteractable.ProcessInteractionOption(string option)
	{
		bool flag = false;
		bool repair = false;
		bool boost = false;
		LocationGameModel gameModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
		PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(base.transform.position);
		int powerInCore = LocationGameEntity.CurrentLocation.GetPowerInCore(partition);
		// flag2 means the core can still be raised; flag3 means it can still be lowered.
		bool flag2 = powerInCore < gameModel.MaxPossibleCoreOutput;
		bool flag3 = powerInCore > gameModel.MinPossibleCoreOutput;
		switch (option.ToLower())
		{
		case "power":
			// Sub-options are offered only while no hack on this controller is running and a
			// deadnaut is selected; otherwise null is returned.
			if (!NetworkNodeGameEntity.IsGameEntityBeingHacked(this) && UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>() != null)
			{
				PooledList<string> pooledList = PooledList<string>.GetFreeCollection(32);
				// Power changes appear when the controller is undamaged or already repaired, and
				// repair appears whenever it is not repaired. For example, a damaged, unrepaired
				// controller at maximum core output lists only "repair".
				if (!isDamaged || (isDamaged && isRepaired))
				{
					if (flag2)
					{
						pooledList.Add("increase");
					}
					if (flag3)
					{
						pooledList.Add("decrease");
					}
				}
				if (!isRepaired)
				{
					pooledList.Add("repair");
				}
				return pooledList.ToArray();
			}
			break;
		case "increase":
			flag = true;
			boost = true;
			break;
		case "decrease":
			flag = true;
			boost = false;
			break;
		case "repair":
			flag = true;
			repair = true;
			break;
		}
		if (flag)
		{
			// In the hacking state the order becomes a hack. The chosen direction is stored
			// because the hack completes later, in OnSuccessfulHack.
			if (GameStateManager.IsGameStateActive<MapHackingGameState>())
			{
				NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
				hackSet = true;
				boostOnHack = boost;
			}
			else
			{
				DeadnautAgentGameEntity selectedObjectGameEntity = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
				if (!MonoBehaviourBase.IsNullOrDestroyed(selectedObjectGameEntity) && !selectedObjectGameEntity.IsDead)
				{
					// A deadnaut that cannot take orders gets its disconnect icon flashed and
					// receives no activity.
					if (!GlitchManager.CanDeadnautReceiveOrders(selectedObjectGameEntity))
					{
						AgentDisconnectUISpecialEffect uISpecialEffect = selectedObjectGameEntity.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
						if (uISpecialEffect != null)
						{
							uISpecialEffect.FlashDisconnectIcon();
						}
						return null;
					}
					// The deadnaut is given a move to the controller first, then the interaction.
					// Both go into lane 0 with the UniqueAndOverwrite rule.
					MoveActivity activity = new MoveActivity(base.transform.position, false, 1f, false);
					selectedObjectGameEntity.Activities.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
					// The callback captures repair, boost and partition as they were when the
					// order was given, and runs when the interaction activity invokes it.
					GenericInteractionActivity activity2 = new GenericInteractionActivity(this, base.transform.position, delegate
					{
						SoundEmitter component = GetComponent<SoundEmitter>();
						if (repair)
						{
							GetGameModel<ArtifactGameModel>().SetSystemFunctional(true);
							isRepaired = true;
							if (component != null && component.CanPlaySound("Repair"))
							{
								component.PlaySound("Repair", 0f, 0.75f);
							}
							if (!MonoBehaviourBase.IsNullOrDestroyed(selectedObjectGameEntity) && !selectedObjectGameEntity.IsDead)
							{
								selectedObjectGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.POWER_REPAIR);
							}
						}
						else
						{
							LocationGameEntity.CurrentLocation.AdjustPowerToCore(partition, boost);
							// The deadnaut's reaction is tied to the sound check: when the sound
							// cannot play, the power still changes but no reaction follows.
							if (component != null && boost && component.CanPlaySound("PowerUp"))
							{
								component.PlaySound("PowerUp", 0f, 0.75f);
								if (!MonoBehaviourBase.IsNullOrDestroyed(selectedObjectGameEntity) && !selectedObjectGameEntity.IsDead)
								{
									selectedObjectGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.POWER_CHANGE_BOOST);
								}
							}
							else if (component != null && !boost && component.CanPlaySound("PowerDown"))
							{
								component.PlaySound("PowerDown", 0f, 0.75f);
								if (!MonoBehaviourBase.IsNullOrDestroyed(selectedObjectGameEntity) && !selectedObjectGameEntity.IsDead)
								{
									selectedObjectGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.POWER_CHANGE_REDUCE);
								}
							}
						}
					});
					selectedObjectGameEntity.Activities.Add(activity2, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
					selectedObjectGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
				}
			}
		}
		return null;
	}

	Type[] IGameEntityInteractable.GetValidGameStates()
	{
		return new Type[2]
		{
			typeof(MapGameState),
			typeof(MapHackingGameState)
		};
	}

	void IGameEntityInteractable.OnInteractionMouseOver()
	{
		if (GameStateManager.IsGameStateActive<MapHackingGameState>())
		{
			NetworkNodeUserInterfaceObject.SetCurrentHackableEntity(this);
		}
	}

	void IGameEntityInteractable.OnInteractionMouseExit()
	{
		if (GameStateManager.IsGameStateActive<MapHackingGameState>())
		{
			NetworkNodeUserInterfaceObject.ClearCurrentHackableEntity();
		}
	}

	bool IGameEntityInteractable.IsCursorInteractorOnly => false;

	IInteraction IGameEntityInteractable.DefaultInteraction => null;

	IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
	{
		return null;
	}

	IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
	{
		return null;
	}

	/// <summary>
	/// Returns only the rotated offset, not added to the transform position. With the default
	/// offsets, that is 0.09 along up plus 0.09 along forward.
	/// </summary>
	Vector3 IGameEntityInteractable.InteractorWorldOrigin => base.transform.right * interactionOffsets.x + base.transform.up * interactionOffsets.y + base.transform.forward * interactionOffsets.z;

	/// <summary>
	/// Applies the direction stored by ProcessInteractionOption to the core of the controller's
	/// partition, then sets hack resistance to zero.
	/// </summary>
	void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
	{
		LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
		PartitionGameEntity partition = currentLocation.GetPartitionForWorldPosition(base.transform.position);
		currentLocation.AdjustPowerToCore(partition, boostOnHack);
		((IGameEntityHackable)this).HackResistance = 0f;
	}

	void IGameEntityHackable.OnUndoneHack()
	{
	}

	PartitionGameEntity IGameEntityHackable.OccupiedPartition => LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(base.transform.position);

	bool IGameEntityHackable.UseHackPositionOverride => false;

	Vector3 IGameEntityHackable.HackPositionOverride => base.transform.position;

	bool IGameEntityHackable.IsHacked => false;

	/// <summary>
	/// The challenge level comes back through the out parameter and is returned as a float.
	/// </summary>
	float IGameEntityHackable.HackChallengeScore
	{
		get
		{
			int challengeLevel = 0;
			ArtifactGameEntity.GetHackChallenge(this, out challengeLevel);
			return challengeLevel;
		}
	}

	bool IGameEntityHackable.CanBeHacked => true;

	/// <summary>
	/// In the hacking state, only a damaged, unrepaired controller is hidden. Outside it, the
	/// controller's visibility to deadnauts must not be NotVisible. In the map state, its partition
	/// must also be the interactions renderer's active or previously active partition.
	/// </summary>
	bool IGameEntityInteractable.CheckInteractionVisibility()
	{
		if (GameStateManager.IsGameStateActive<MapHackingGameState>())
		{
			if (isDamaged && !isRepaired)
			{
				return false;
			}
			return true;
		}
		if (GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntityVisibilityStates.NotVisible)
		{
			return false;
		}
		bool flag = GameStateManager.IsGameStateActive<MapGameState>();
		PartitionGameEntity partitionForWorldPosition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(base.transform.position);
		if (flag && GameEntityInteractionsRenderer.ActivePartition != partitionForWorldPosition && GameEntityInteractionsRenderer.PreviousActivePartition != partitionForWorldPosition)
		{
			return false;
		}
		return true;
	}

	void IGameEntityHackable.ResetHack()
	{
	}

	float IGameEntityHackable.HackResistance { get; set; }

	/// <summary>
	/// Reports -1 until repaired and 1 afterwards. A controller not yet sighted reports -1, because
	/// isRepaired starts false.
	/// </summary>
	float IGameEntityPowered.CurrentPowerLevel
	{
		get
		{
			if (!IsRepaired)
			{
				return -1f;
			}
			return 1f;
		}
	}

	Vector3 IGameEntityPowered.PowerPointWorldOffset => base.transform.right * interactionOffsets.x + base.transform.up * interactionOffsets.y + base.transform.forward * interactionOffsets.z;

	/// <summary>
	/// Setting showReferencePartition sets the scale of the controller's partition to (1, 2, 1) on
	/// the next update. The flag is cleared, so this happens once per setting.
	/// </summary>
	protected override void OnUpdate()
	{
		if (showReferencePartition)
		{
			showReferencePartition = false;
			LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(base.transform.position).transform.localScale = new Vector3(1f, 2f, 1f);
		}
	}
}
