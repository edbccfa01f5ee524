/*
 * Network nodes that can be firewalled by hacking, together with the static engine that advances
 * every active hack. AddHack registers one NetworkHack per target entity in a shared static
 * dictionary. A single coroutine, started on the current location by the first node's OnStart,
 * advances progress on each pass. It also cancels hacks that pass near a watcher outside any
 * firewall, runs down the challenge timer and finally calls the target's OnSuccessfulHack. A
 * successful hack on a node firewalls it for a time that then decays each game tick. The static
 * getters let callers read a hack's state by entity, and ClearAllNetworkNodeData resets the shared
 * state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NetworkNodeGameEntity : NodeGameEntity, IGameEntityHackable
{
	/// <summary>
	/// Per-target hack state: progress toward HackDistance, the agent doing the hack, a challenge
	/// timer that must run out after progress completes, and a four-slot ring of time-remaining
	/// estimates.
	/// </summary>
	public class NetworkHack
	{
		public enum HackTypes
		{
			None = 0,
			PlaceFirewall = 1,
			HackEntity = 2
		}

		public HackTypes HackType;

		public DeadnautAgentGameEntity HackerAgent;
		public IGameEntityHackable HackEntity;
		public NodeGameEntity.Node<Point> EndNode;
		
		public float HackProgress;
		public float HackDistance;
		
		private int timeRecordIndex;
		private float[] timeRemainingRecords = new float[4];
		private float hackSpeed = -1f;
		public float HackStartTime;
		private bool calculatingTime = true;
		
		private float hackChallengeTimeRemaining;
		
		public Vector3 HackLinePosition { get; set; }
		
		public float HackPercentage
		{
			get { return HackProgress / HackDistance; }
		}
		
		public bool IsCalculatingTimeRemaining
		{
			get { return calculatingTime; }
		}
		
		/// <summary>
		/// Returns the average of the four ring slots. The setter writes the next slot, wraps after
		/// the last one, and clears calculatingTime whenever it advances without wrapping.
		/// </summary>
		public float HackTimeRemaining
		{
			get
			{
				float totalTime = 0;
				for (int i = 0; i < timeRemainingRecords.Length; i++)
				{
					totalTime += timeRemainingRecords[i];
				}
				return totalTime / timeRemainingRecords.Length;
			}
			set
			{
				timeRemainingRecords[timeRecordIndex] = value;
			
				if (timeRecordIndex == timeRemainingRecords.Length - 1)
				{
					timeRecordIndex = 0;
				}
				else
				{
					timeRecordIndex++;
					calculatingTime = false;
				}
			}
		}
		
		public float HackSpeed
		{
			get
			{
				// A negative value means the speed has not been computed yet, so it is worked out
				// on first read and cached for the hack's lifetime. For example, a hack bonus of
				// 50 and an item travel speed of 5 give 0.5 + 0.5 = 1.0, so a speed of 35. With no
				// hacker agent the speed is 1.
				if (hackSpeed < 0)
				{
					if (IsNullOrDestroyed(HackerAgent))
					{
						hackSpeed = 1f;
					}
					else
					{
						float skillMod = HackerAgent.GetActionBonus(ActionManager.ACTIONS.HACK) / 100f;
						ArtifactGameModel itemArtifact = HackerAgent.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK);
						float modifier = skillMod;
						float scrambleMod = 0;
						if (itemArtifact != null)
						{
							scrambleMod = itemArtifact.GetHackingTravelSpeed() / 10f;
							modifier += scrambleMod;
						}
						
						hackSpeed = modifier * 35;
					}
				}
				return hackSpeed;
			}
		}
		
		public float HackChallengeTimeRemaining
		{
			get { return hackChallengeTimeRemaining; }
			set { hackChallengeTimeRemaining = value; }
		}
	}
	
    /// <summary>
    /// Scales HackSpeed into progress per pass of the update loop.
    /// </summary>
    private const float hackSpeedModifier = 0.001f;

	private bool isFirewalled;
	private float startingFirewallDuration;
	private float firewallDuration;
	
	public bool IsFirewalled
	{
		get { return isFirewalled; }
	}
	
	public float FirewallDuration
	{
		// Fraction of firewall time left, from 1 right after a successful hack down to 0.
		get { return firewallDuration / startingFirewallDuration; }
	}
	
	/// <summary>
	/// Returns true when the node ends up with no firewall time, either because it had none or
	/// because this call used it up. The visual effect receives the amount truncated to an int.
	/// </summary>
	public bool WeakenFirewall(float amount)
	{
		if (firewallDuration > 0)
		{
			firewallDuration = Mathf.Max(0, firewallDuration - amount);
			
			GetUserInterfaceObject<NetworkNodeUserInterfaceObject>().DoWeakenVisualEffect((int)amount);
			
			if (firewallDuration == 0)
			{
				isFirewalled = false;
				return true;
			}
			
			return false;
		}
		
		return true;
	}
	
	private static LocationGameEntity locationForNodes;
	private static Dictionary<Node<Point>, NetworkNodeGameEntity> networkNodesToNodes;
	
	/// <summary>
	/// Resetting hackUpdaterInitialised lets the next node's OnStart launch a fresh update
	/// coroutine.
	/// </summary>
	public static void ClearAllNetworkNodeData()
	{
		locationForNodes = null;
		networkNodesToNodes = null;
		hackUpdaterInitialised = false;
		activeHacks.Clear();
	}
	
	public static NetworkNodeGameEntity GetNetworkNodeForNode(Node<Point> node)
	{
		// The lookup is rebuilt lazily whenever the current location changes. The node must belong
		// to a network node there, or the dictionary indexer throws KeyNotFoundException, and
		// ToDictionary throws if two nodes share a LinkedNode.
		if (locationForNodes == null || locationForNodes != LocationGameEntity.CurrentLocation)
		{
			networkNodesToNodes = null;
			locationForNodes = LocationGameEntity.CurrentLocation;
		}
		
		if (networkNodesToNodes == null)
		{
			networkNodesToNodes = EntityManager.GetEntitiesOfType<NetworkNodeGameEntity>().ToDictionary(x => x.LinkedNode, x => x);
		}
		
		return networkNodesToNodes[node];
	}

	/// <summary>
	/// Keyed by the hacked entity, so each entity has at most one hack at a time.
	/// </summary>
	private static Dictionary<GameEntity, NetworkHack> activeHacks = new Dictionary<GameEntity, NetworkHack>(16);

	private static bool hackUpdaterInitialised;

	protected override void OnStart()
	{
		if (!hackUpdaterInitialised)
		{
			hackUpdaterInitialised = true;
			
			// The coroutine runs on the current location rather than on this node, and the static
			// flag keeps it to a single instance.
			LocationGameEntity.CurrentLocation.StartCoroutine(UpdateActiveHacks());
		}
	}

	protected override void OnGameTick()
	{
		if (isFirewalled)
		{
			// Firewall time is measured in seconds of game time and drops by one per second.
			firewallDuration = Mathf.Max(0, firewallDuration - 1f * TimeManager.DeltaTime);
			
			if (firewallDuration <= 0)
			{
				isFirewalled = false;
			}
		}
	}
	
	public static void UpdateWorldPositionForHackOnGameEntity(GameEntity entity, Vector3 position)
	{
		NetworkHack hack;
		
		if (activeHacks.TryGetValue(entity, out hack))
		{
			hack.HackLinePosition = position;
		}
	}
	
	public static float GetHackProgressForGameEntity(GameEntity entity, bool asPercentage = false)
	{
		NetworkHack hack;
		
		if (activeHacks.TryGetValue(entity, out hack))
		{
			if (asPercentage)
			{
				return hack.HackPercentage;
			}
			else
			{
				return hack.HackProgress;
			}
		}
		
		return -1;
	}
	
	public static Node<Point> GetEndHackNodeForGameEntity(GameEntity entity)
	{
		NetworkHack hack;
		
		activeHacks.TryGetValue(entity, out hack);
		
		if (hack != null)
		{
			return hack.EndNode;
		}
		
		return null;
	}
	
	public static float GetHackTimeRemaining(GameEntity entity)
	{
		NetworkHack hack;
		
		// -1 means either that there is no hack or that its estimate is still being gathered.
		if (activeHacks.TryGetValue(entity, out hack) && !hack.IsCalculatingTimeRemaining)
		{
			return hack.HackTimeRemaining;
		}
		
		return -1;
	}
	
	public static float GetHackChallengeTimeRemaining(GameEntity entity)
	{
		NetworkHack hack;
		
		if (activeHacks.TryGetValue(entity, out hack))
		{
			return hack.HackChallengeTimeRemaining;
		}

		return -1;
	}

	private IEnumerator UpdateActiveHacks()
	{
		float delay = 0.01f;
		
		WaitForSeconds hackWFS = new WaitForSeconds(delay);
		
		// Finished hacks are removed after the loop, because the dictionary's keys cannot change
		// while they are being enumerated.
		List <GameEntity> hacksToRemove = new List<GameEntity>(32);

		float previousTickTime = 0;

		while (true)
		{
			float currentTickTime = TimeManager.Time;

            var watchers = EntityManager.GetEntitiesOfType(typeof(WatcherGameEntity));
            var networkNodes = EntityManager.GetEntitiesOfType(typeof(NetworkNodeGameEntity));

			foreach (GameEntity hackedEntity in activeHacks.Keys)
			{
				NetworkHack hack = activeHacks[hackedEntity];
				
				bool hackRemoved = false;

				// A hack's first pass only stamps its start with Unity's Time.time, which the
				// remaining-time estimate measures from. Watcher checks begin on the second pass.
				if (hack.HackStartTime < 0)
				{
					hack.HackStartTime = Time.time;
				}
				else
				{
                    foreach (WatcherGameEntity watcher in watchers)
                    {
                        Vector3 hackPosition = hack.HackLinePosition;
                        Vector3 watcherPosition = watcher.transform.position;
                        // The hack position is flattened to the watcher's height so only
                        // horizontal distance counts. Within 0.1 of a watcher the hack is caught,
                        // unless a firewalled network node lies within 0.15 of the hack position.
                        hackPosition.y = watcherPosition.y;
                        if (Vector3.Distance(hackPosition, watcherPosition) <= 0.1f &&
                            !networkNodes.Where(x => Vector3.Distance(hackPosition, x.transform.position) <= 0.15f && (x as NetworkNodeGameEntity).IsFirewalled).Any())
                        {
                            watcher.AggravateWatcher(0.15f);
                            UserInterfaceManager.PlayHackInterceptSound();
                            hacksToRemove.Add(hackedEntity);
                            hackRemoved = true;
                            break;
                        }
                    }
				}

				if (!hackRemoved)
				{
					if (hack.HackProgress >= hack.HackDistance)
					{
						// Progress is complete, and the hack succeeds once the challenge timer has
						// also run out. That is immediate when no challenge was set (-1).
						if (hack.HackChallengeTimeRemaining <= 0)
						{
							float resistanceFactor = 1f;
						
							if (hack.HackerAgent && !hack.HackerAgent.IsDead)
							{
								hack.HackerAgent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.HACK_COMPLETE_ON_OBJECT, hack.HackEntity as GameEntity);
							}
							
							ArtifactGameModel itemArtifact = hack.HackerAgent.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK);
							float skillModifier = hack.HackerAgent.GetActionBonus(ActionManager.ACTIONS.HACK) / 100f;
							float scrambleModifier = 0;
							resistanceFactor = skillModifier;
							if (itemArtifact != null)
							{
								scrambleModifier = itemArtifact.GetScrambleBonus() / 10f;
								if (hack.HackEntity is NetworkNodeGameEntity)
								{
									resistanceFactor += itemArtifact.GetFirewallBonus() / 10f;
								}
							}

                            // Resistance left on the target is capped at 0.95. For example, skill
                            // 0.5 and scramble 0.3 give 0.25 + 0.3 = 0.55 for a sentinel and 0.1 +
                            // 0.24 = 0.34 otherwise.
                            if (hack.HackEntity is SentinelGameEntity)
                            {
                                hack.HackEntity.HackResistance = Mathf.Min(0.95f, (skillModifier * 0.5f) + (scrambleModifier * 1));
                            }
                            else
                            {
                                hack.HackEntity.HackResistance = Mathf.Min(0.95f, (skillModifier * 0.2f) + (scrambleModifier * 0.8f));
                            }
							
							DoorGameEntity doorHacked = hack.HackEntity as DoorGameEntity;
							
							if ((doorHacked != null) && (doorHacked.IsLocked) && (!IsNullOrDestroyed(hack.HackerAgent)))
							{
								DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(hack.HackerAgent.GetGameModel<AgentGameModel>(), StatTracker.Stats.DOORS_HACKED, 1);
							}
							
							// resistanceFactor is the skill bonus plus, for network node targets,
							// the item's firewall bonus divided by 10. For a node it sets the
							// firewall length.
							hack.HackEntity.OnSuccessfulHack(resistanceFactor);
							
							hacksToRemove.Add(hackedEntity);
							// Leaving the loop here means the remaining hacks are handled on the
							// next pass.
							break;
						}

						// Counts down by the game time elapsed since the previous pass.
						hack.HackChallengeTimeRemaining = Mathf.Max(0, hack.HackChallengeTimeRemaining - (currentTickTime - previousTickTime));
					}
					else
					{
                        // The speed is shared among all active hacks and scaled by the game time
                        // since the last pass against the pass's delay, so the frame rate does not
                        // change it. For example, with a speed of 17.5 and two hacks, each hack
                        // gains 0.00875 per 0.01 seconds of game time.
                        float hackSpeed = hack.HackSpeed * hackSpeedModifier * ((currentTickTime - previousTickTime) / delay) / activeHacks.Count;
						float hackTime = Time.time - hack.HackStartTime;

						hack.HackProgress = Mathf.Min(hack.HackDistance, hack.HackProgress + hackSpeed);
						// This extrapolates the elapsed time per unit of progress, which already
						// reflects the hacks sharing the speed.
						hack.HackTimeRemaining = (hackTime / hack.HackProgress) * (hack.HackDistance - hack.HackProgress);
					}
				}
			}

			if (hacksToRemove.Count > 0)
			{
				for (int i = 0; i < hacksToRemove.Count; i++)
				{
					activeHacks.Remove(hacksToRemove[i]);
				}

				hacksToRemove.Clear();
			}

			previousTickTime = currentTickTime;
			
			yield return hackWFS;
		}
	}

    public static bool IsGameEntityBeingHacked(GameEntity entity)
    {
        if (activeHacks.ContainsKey(entity))
        {
            return true;
        }
        return false;
    }

	public static void AddHack(Node<Point> endNode, GameEntity entity, float hackDistance)
	{
		if (entity == null)
		{
			return;
		}
		
		// Ignores a second hack on the same entity and any entity that declares it cannot be
		// hacked.
		if (activeHacks.ContainsKey (entity))
		{
			return;
		}
		
		var hackableEntity = entity as IGameEntityHackable;

		if (hackableEntity != null && !hackableEntity.CanBeHacked)
		{
			return;
		}
		
		// Entities that are not hackable get the PlaceFirewall type. The hacker is the deadnaut
		// currently set in MapHackingGameState.
		NetworkHack hack = new NetworkHack()
		{
			HackEntity = entity as IGameEntityHackable,
			HackType = (entity is IGameEntityHackable ? NetworkHack.HackTypes.HackEntity : NetworkHack.HackTypes.PlaceFirewall),
			HackDistance = hackDistance,
			HackTimeRemaining = -1f,
			HackProgress = 0,
			HackStartTime = -1f,
			HackerAgent = MapHackingGameState.HackingDeadnaut,
			EndNode = endNode
		};

		hack.HackChallengeTimeRemaining = CalculateHackChallengeStartingTime(hack.HackEntity, hack.HackerAgent);
		
		activeHacks.Add (entity, hack);
	}

	public static float CalculateHackChallengeStartingTime(IGameEntityHackable hackableEntity, DeadnautAgentGameEntity deadnaut)
	{
		float challengeScore = hackableEntity.HackChallengeScore;

		if (challengeScore > 0)
		{
			// Challenge time grows with the score and shrinks with the hack bonus: score 20 with
			// bonus 50 gives 20 / 50 * 10 = 4 seconds. A score of zero or below means no
			// challenge.
			return challengeScore / deadnaut.GetActionBonus(ActionManager.ACTIONS.HACK) * 10;
		}

		return -1;
	}

	#region IGameEntityHackable members
	
	void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
	{
		isFirewalled = true;
		// For example, a hackSkill of 0.4 gives (0.25 + 0.5) * 60 = 45 seconds. The starting value
		// is kept for the FirewallDuration fraction.
		firewallDuration = (0.25f + hackSkill / 0.8f) * 60f;
		startingFirewallDuration = firewallDuration;
	}
	
	void IGameEntityHackable.OnUndoneHack()
	{
		isFirewalled = false;
	}
	
	PartitionGameEntity IGameEntityHackable.OccupiedPartition
	{
		get {return LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(LinkedNode.Key);}
	}
	
	bool IGameEntityHackable.UseHackPositionOverride
	{
		get { return false; }
	}
	
	Vector3 IGameEntityHackable.HackPositionOverride
	{
		get { return Vector3.zero; }
	}
	
	bool IGameEntityHackable.IsHacked
	{
		get { return isFirewalled; }
	}
	
	void IGameEntityHackable.ResetHack()
	{
	}

	float IGameEntityHackable.HackChallengeScore
	{
		// -1 means nodes have no challenge phase, so their hacks finish as soon as progress does.
		get { return -1; }
	}
	
	bool IGameEntityHackable.CanBeHacked
	{
		get { return true; }
	}

    float IGameEntityHackable.HackResistance { get; set; }

	#endregion

	#region Hack interrupt methods

	/// <summary>
	/// Clears the target's resistance and hack state, then makes the first deadnaut in the same
	/// partition react. Does nothing for a missing target or when no location is loaded.
	/// </summary>
	internal static void DoHackResetOnEntity(IGameEntityHackable hackEntity)
	{
		if (IsNullOrDestroyed(hackEntity))
		{
			return;
		}

		if (!LocationGameEntity.IsLocationLoaded)
		{
			return;
		}

		hackEntity.HackResistance = 0;
		hackEntity.ResetHack();

		IEnumerable<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(x => x.OccupiedPartition == hackEntity.OccupiedPartition);

		if (deadnauts.Any())
		{
			deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.WATCHER_RESETS_SOMETHING);
		}
	}

	#endregion
}
