/*
 * Runs the mission map: on activation it can build the next mission's location, populate it, fit
 * the camera to it and start coroutines that poll the chaos manager and watch for the end of the
 * mission. CheckEndMissionConditions watches the deadnaut count, structural integrity and the
 * mission goal. Once the goal is met, it places extra hatches, fills the static
 * extraction-partition set and counts the deadnauts standing in those partitions. OnInput runs
 * each frame for control groups, selection, the ping, lure, repulsor, mine and ranged-attack
 * interaction modes, stims and debug keys. EndMission either kills deadnauts outside extraction
 * partitions and runs the extraction transition, or completes the mission at once; both paths
 * reset the deadnauts and save the domain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static Combat.Encounter;
using Deadnauts.Missions;

/// <summary>
/// Per-mission input state lives in instance fields, while the extraction and achievement flags are
/// static so that the static EndMission and KillUnextractableDeadnauts can read them.
/// </summary>
public class MapGameState : GameState
{
    /// <summary>
    /// Because GameObjects in Unity are loaded before GameStates are constructed,
    /// there is no straight way of setting a GameObject reference from a class alone.
    /// The need in this scenario is that the CameraManager.LookAtTarget reference
    /// needs to be set before initEditors are called. For this reason, as below,
    /// OnInitialisation is used.
    /// </summary>
    private GameObject lookAtTarget;
    /// <summary>
    /// Unity's FindGameObjectWithTag returns null when no active object carries the tag, so
    /// lookAtTarget may be null when PrepareNextMission hands it to CameraManager.SetLookAtTarget.
    /// </summary>
    public override void OnInitialisation()
    {
        lookAtTarget = GameObject.FindGameObjectWithTag("LookAt Target");
    }

    /// <summary>
    /// Number mapped deadnaut entities, essentially acting as a 'control group' in RTS games.
    /// </summary>
    private Dictionary<int, DeadnautAgentGameEntity> numberMappedDeadnautEntities
        = new Dictionary<int, DeadnautAgentGameEntity>();
    /// <summary>
    /// Holds the control-group key pressed last; -1 means no first press is waiting for a second
    /// one.
    /// </summary>
    private int lastNumberKeyPressed = -1;
    /// <summary>
    /// Absolute Time.time after which the waiting press expires, e.g. a press at 10.0 gives 10.5.
    /// </summary>
    private float lastNumberKeyCooldown;
    /// <summary>
    /// Window in seconds in which a second press of the same number key counts as a double press.
    /// </summary>
    private const float DOUBLE_MASH_COOLDOWN = 0.5f;
    private bool inPingInteractionMode;


    /// <summary>
    /// Recomputed every 0.25 seconds by CheckEndMissionConditions once the mission goal is met; it
    /// is zero before that and is reset by PrepareNextMission.
    /// </summary>
    public static int ExtractableDeadnauts {
        get { return extractableDeadnauts; }
    }

    /// <summary>
    /// True only while this state is active and the latest check found at least one deadnaut inside
    /// an extraction partition.
    /// </summary>
    public static bool CanDeadnautsBeExtracted {
        get { return (GameStateManager.IsGameStateActive<MapGameState>() && canExtractDeadnauts); }
    }

    /// <summary>
    /// Set by PrepareNextMission when the mission starts with exactly one deadnaut, and read by
    /// EndMission for the sole-survivor achievement.
    /// </summary>
    static bool oneDeadnaut = false;
    /// <summary>
    /// Deadnaut count taken at mission start; EndMission compares it with the current count to
    /// decide whether every deadnaut is still there.
    /// </summary>
    static int livingDeadnauts = 0;


    /// <summary>
    /// The reveal tags in selected deadnaut partition.
    /// </summary>
    static bool revealTagsInSelectedDeadnautPartition = false;

    /// <summary>
    /// Gets a value indicating whether this <see cref="MapGameState"/> reveal tags in selected deadnaut partition.
    /// </summary>
    /// <value><c>true</c> if reveal tags in selected deadnaut partition; otherwise, <c>false</c>.</value>
    public static bool RevealTagsInSelectedDeadnautPartition
    {
        // Set each frame while Tab is held with a deadnaut selected, and cleared only on the frame
        // Tab is released.
        get { return revealTagsInSelectedDeadnautPartition; }
    }

    

    /// <summary>
    /// Reset to false at the start of every CheckEndMissionConditions pass and set again only if a
    /// deadnaut stands in an extraction partition.
    /// </summary>
    static bool canExtractDeadnauts = false;
    static int extractableDeadnauts = 0;
    /// <summary>
    /// Partitions where a deadnaut counts as extractable: the starting partition plus every other
    /// hatch room, added once the goal is met. KillUnextractableDeadnauts kills deadnauts outside
    /// this set.
    /// </summary>
    static HashSet<PartitionGameEntity> extractionPartitions = new HashSet<PartitionGameEntity>();
    /// <summary>
    /// One-shot flag that OnPostGameStateActivation consumes and always clears.
    /// </summary>
    static bool prepareMissionOnActivation = false;
    /// <summary>
    /// When true, EndMission skips killing unextracted deadnauts; EndMission resets it after
    /// reading it.
    /// </summary>
    public static bool doCheatExtraction = false;
    /// <summary>
    /// The next activation then builds a mission, unless that activation comes straight back from
    /// MapHackingGameState.
    /// </summary>
    public static void PrepareNextMissionDuringActivation()
    {
        prepareMissionOnActivation = true;
    }

	/// <summary>
	/// Prepares the next mission.
	/// </summary>
    public void PrepareNextMission()
    {
        // Clears the log, the chat and the extraction state of the previous mission, so no
        // partition of the old location stays in extractionPartitions.
        Log.Clear();
        AgentConversation.ClearChat();
        extractionPartitions.Clear();
        canExtractDeadnauts = false;
        extractableDeadnauts = 0;

        // LoadLocation makes the entity for this model the CurrentLocation that is read just
        // below.
        LocationGameModel currentLocationModel
            = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location;
        LocationGameEntity.LoadLocation(
            EntityManager.ModelToEntity<LocationGameEntity>(currentLocationModel));

        LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;



        // Parents the location under the world node so it sits in the world's transform hierarchy.
        currentLocation.transform.parent = WorldNode.transform;


        
        // Entities are added before the starting hatch. AddHatchToPartition then treats the
        // positions of all non-agent entities already placed as occupied.
        DeadnautAgentGameEntity.AddDeadnautsToLocation(currentLocation);
        PortalGameEntity.AddPortalsToLocation(currentLocation);
        MysteriousArtifactGameEntity.AddMysteriousArtifactsToLocation(currentLocation);
        EnemySpawnerGameEntity.AddEnemySpawnerToLocation(currentLocation);
        EnemyAgentGameEntity.AddEnemiesToLocation(currentLocation);
        GhostAgentGameEntity.AddGhostsToLocation(currentLocation);
        // One watcher per ten accessible rooms and corridors, using integer division, with at
        // least one: 35 gives 3, and 7 gives 0, which is raised to 1.
        WatcherGameEntity.AddWatchersToLocation(
            currentLocation,
            Mathf.Max(
                1,
                currentLocationModel
                    .PartitionsAccessibleRoomsAndCorridors
                        .Count / 10));

        PartitionGameEntity startingPartition
            = currentLocation.StartingPartition;

        // This starting-partition hatch exists from the start of the mission. The starting
        // partition is always added to extractionPartitions once the goal is met.
        AddHatchToPartition(currentLocation, startingPartition);

		// Look and Panning shaz
		CameraManager.SetLookAtTarget (lookAtTarget);
		// The mission clock is reset here and started again by OnPostGameStateActivation.
		MissionClock.ResetMissionClock ();
		CameraManager.ResetGameCamera ();

        // The x range is widened by one unit on each side and the y range narrowed by one unit on
        // each side. For example, bounds (0,0)-(20,30) become (-1,1)-(21,29).
        Vector2 locationWorldMin, locationWorldMax;
        currentLocation.GetLocationWorldBounds(out locationWorldMin, out locationWorldMax);
        locationWorldMin.x -= 1f;
        locationWorldMin.y += 1f;
        locationWorldMax.x += 1f;
        locationWorldMax.y -= 1f;

        CameraManager.SetCameraPanningBounds(locationWorldMin, locationWorldMax);

        // Points projectile collision at the new location.
        Combat.Projectile.UpdateCollisionProvider(currentLocation);
        // OnInput rebuilds the control-group map whenever it is empty, so clearing it binds the
        // number keys to this mission's deadnauts.
        numberMappedDeadnautEntities.Clear();

        // Runs on UnityEvents rather than on the location; its 0.1 second delay means the camera
        // is centred after the rest of this method has finished.
        UnityEvents.StartAsCoroutine(CentreCameraOnDeadnauts());

        
        // These coroutines run on the location's component, so Unity stops them if that object is
        // destroyed or deactivated. Nothing else in this code stops them.
        currentLocation.StartCoroutine(PollChaosManager());
        currentLocation.StartCoroutine(CheckEndMissionConditions());

        OverlaysInteractionHandler.ApplyOverlayStatesBeforeMission();

        // Newly added watchers take the current visibility of the network node graph, so they
        // match the overlay state already in effect.
        bool networkVisibility = NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>();
        EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(
            delegate (WatcherGameEntity x)
            {
                x.SetVisibleState(networkVisibility);
            });



        // Write the map knowledge, i.e. layout knowledge, back to the domain.
        if (DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex == 0)
        {
            // Only the first mission's knowledge is initialised here. For later missions,
            // EndMission and CleanUpAfterExtraction initialise it after the previous mission is
            // completed.
            DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(
                currentLocationModel.CampaignMission, false);
        }

        numberMappedDeadnautEntities.Clear();


        // This snapshot feeds oneDeadnaut and livingDeadnauts, which EndMission reads for
        // achievements.
        List<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
        oneDeadnaut = ((deadnauts.Count == 1));
        livingDeadnauts = deadnauts.Count;


        foreach(DeadnautAgentGameEntity deadnaut in deadnauts)
        {
            DeadnautAgentUserInterfaceObject ui = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
            // The result of GetUserInterfaceObject is used without a null check, so each deadnaut
            // is expected to have that UI object.
            ui.ClearShieldEffect();
        }
    }

    /// <summary>
    /// Adds a hatch to a given partition at an available (non-occupied, no hole, within bounds) location.
    /// </summary>
    /// <param name="location">Location.</param>
    /// <param name="partition">Partition.</param>
    public void AddHatchToPartition(LocationGameEntity location, PartitionGameEntity partition)
    {
        Vector3 position = Vector3.zero;

        // Collects the model grid points of every non-agent entity plus the partition's corners.
        // Agents are left out, so a tile under a deadnaut or enemy can still receive the hatch.
        HashSet<Point> occupiedLocations = new HashSet<Point>(EntityManager.GetEntitiesOfType<GameEntity>()
            .Where(x => !(x is AgentGameEntity))
            .Select(x => location.WorldToModelPosition(x.transform.position)));
        occupiedLocations.UnionWith(location.GetCornersInPartition(partition.PartitionIdentifier));

        // Fails when no free position remains in the partition after excluding the occupied
        // points, and the method then throws instead of placing anything.
        if(!location.GetRandomPositionInPartition(partition.PartitionIdentifier, true,
            out position, occupiedLocations, true))
        {
            throw new Exception("Could not place hatch, no positions available!");
        }

        // Creates an artifact named "Hatch" under the location's artifact anchor.
        // CheckEndMissionConditions later finds hatches through
        // ArtifactUserInterfaceObject.IsHatch.
        EntityManager.GetNewGameEntityForWorld<ArtifactGameEntity>(
            location.ArtifactAnchor.transform, position, null, "Hatch");
    }

    /// <summary>
    /// Runs each time this state becomes active, including returns from popups and menus, so it
    /// only rebuilds the mission when the one-shot flag asks for it.
    /// </summary>
    public override void OnPostGameStateActivation()
    {
        TimeManager.StartTime();
        MissionClock.StartMissionClock();


        // Global mission settings!
        DistortionOverlayWorldControl.SetDistortionOverlayState(true, 2.5f);
        CameraManager.UndoBlurAndSaturationEffect();
        // Blends lighting from the previous state's type to this one; a previous game state has to
        // exist at this point.
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(MapGameState));
        // Clearing first means only the listed camera controls stay valid while on the map.
        CameraManager.ClearValidCameraControls();
        CameraManager.SetValidCameraControls(CameraManager.CameraControls.PanKeyboard,
            CameraManager.CameraControls.RotateKeyboard,
            CameraManager.CameraControls.PanMouse,
            CameraManager.CameraControls.SteppedZoom,
            CameraManager.CameraControls.RotateWorld,
            CameraManager.CameraControls.RotateWorldMouse,
            CameraManager.CameraControls.WorldZoom);

        MFDWorldControl.SetOnMissionTabState(true);

        if (!DebugManager.EnableMapEquipping)
        {
            // Runs only when the map-equipping debug option is off.
            CharacterBezelWorldControl.ConfigureEquipScreenForMap();
        }

        // Initialise the log
        Log.SetTimeProvider(TimeManager.Instance);


        // A mission is built only when requested and not when coming back from the hacking state,
        // so returning from hacking keeps the running mission.
        if (prepareMissionOnActivation && !GameStateManager.WasPreviousGameState<MapHackingGameState>())
        {
		    PrepareNextMission();
        }

        // Cleared in every case, so later activations from popups or the escape menu do not
        // rebuild the location.
        prepareMissionOnActivation = false;

        GlitchManager.SetSignalOverride(-1f);
        GlitchManager.SetSpikeGlitchingState(true);

        // Display map help screens if it's the first time a user plays the game
        if(PlayerPrefs.GetInt("ShowMapHelp", 0) == 0)
        {
            // The key is written and saved before the popup opens, so the help appears only on the
            // first activation where the key is absent or zero.
            PlayerPrefs.SetInt("ShowMapHelp", 1);
            PlayerPrefs.Save();

            PopupGameState.SetPopupsToShow("MapHelp");
            GameStateManager.SetGameState<PopupGameState>(true, true);
        }
    }



    /// <summary>
    /// After 2.5 seconds, a random deadnaut says an ORDER_RECEIVE line once per second, fifteen
    /// times.
    /// </summary>
    IEnumerator TestChatter()
    {
        yield return new WaitForSeconds(2.5f);

        for (int i = 0; i < 15; i++)
        {
			EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Random().Say(ChatType.ORDER_RECEIVE);
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Wakes once a second and calls ChaosManager.TryTrigger at most once per 60 units of
    /// TimeManager.Time, only while time runs. Because nextPollTime starts at 0, the first unpaused
    /// tick triggers. For example, a trigger at 0.3 sets the next one for the first tick at or
    /// after 60.3.
    /// </summary>
    IEnumerator PollChaosManager()
    {
        WaitForSeconds wfs = new WaitForSeconds(1.0f);
        float nextPollTime = 0;

        while(true)
        {
            if (!TimeManager.IsTimePaused)
            {
                float time = TimeManager.Time;
                if (time >= nextPollTime)
                {
					if (LocationGameEntity.IsLocationLoaded)
						ChaosManager.TryTrigger();

                    // Advances even when no location is loaded, so the skipped attempt is not
                    // retried sooner.
                    nextPollTime = time + 60f;

                }
            }

            yield return wfs;
        }
    }


    /// <summary>
    /// Centres the camera on deadnauts.
    /// </summary>
    IEnumerator CentreCameraOnDeadnauts()
    {
        // The coroutine runs synchronously up to this yield, so the delay puts the averaging after
        // PrepareNextMission has returned.
        yield return new WaitForSeconds(0.1f);

        Vector3 deadnautCentre = Vector3.zero;
        List<DeadnautAgentGameEntity> deadnauts
            = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
        
        // Averages the deadnaut positions; for example (0,0,0) and (4,0,2) give (2,0,1). At least
        // one deadnaut must exist.
        deadnauts.ForEach(x => deadnautCentre += x.transform.position);
        deadnautCentre /= deadnauts.Count;

        CameraManager.CentreGameCameraOnPosition(deadnautCentre);
    }

    /// <summary>
    /// Checks the location conditions when the deadnauts are at the end portal - will complete mission.
    /// </summary>
    /// <returns>The deadnauts at end partition.</returns>
    IEnumerator CheckDeadnautsAtEndPartition(PartitionGameEntity endPartition)
    {
        // The end partition is marked explored as soon as the check starts.
        endPartition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
        WaitForSeconds wfs = new WaitForSeconds(1.0f);
        
        while(true)
        {
            // Checks once a second whether every deadnaut occupies endPartition. With no
            // deadnauts, the loop body never runs and the check counts as passed.
            HashSet<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
            bool allInEndPartition = true;
            foreach(DeadnautAgentGameEntity deadnaut in deadnauts)
            {
                if(deadnaut.OccupiedPartition != endPartition)
                {
                    allInEndPartition = false;
                    break;
                }
            }
            
            if (allInEndPartition)
                break;

            yield return wfs;
        }


        // Delay a bit so deadnauts can be displayed entering the hatch.
        yield return new WaitForSeconds(2f);

        // Unloads the location two seconds after every deadnaut reached the partition.
        LocationGameEntity.UnloadLocation();
    }

    /// <summary>
    /// Runs every 0.25 seconds for the whole mission. Each pass checks for game over, handles
    /// structural integrity, performs the one-time goal setup, and on later passes counts
    /// extractable deadnauts.
    /// </summary>
    IEnumerator CheckEndMissionConditions()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.25f);

		// Local to this run, so the hatch and waypoint setup happens only once per mission.
		bool completedObjectives = false;
		// Reused every pass so that no new list is built each pass.
		List<GameEntity> deadnauts = new List<GameEntity>(8);
        // Cached once, which ties this coroutine to the location that was current when it started.
        LocationGameModel locationModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();

		while(true)
		{
            canExtractDeadnauts = false;

			deadnauts.Clear();
            deadnauts.AddRange(EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)));

            // If no deadnauts are alive, that is not OK. GG!

            if (deadnauts.Count == 0)
            {
                // Game over once no deadnaut entities remain; yield break ends this coroutine.
                GameStateManager.SetGameState<GameOverGameState>(true, false);
                yield break;
            }

            // Monitor the structural integrity of this mission!
            int structuralIntegrity = locationModel.AverageStructuralIntegrity;
            if (structuralIntegrity <= 10)
            {
                // Big Kaboom!
                LocationGameEntity.CurrentLocation.DoShipDestruction();
                // Waits frame by frame until the destruction sequence ends, pauses half a second,
                // then switches to game over.
                while (LocationGameEntity.CurrentLocation.DoingShipDestruction)
                    yield return null;

                yield return new WaitForSeconds(0.5f);

                GameStateManager.SetGameState<GameOverGameState>(true, false);
                yield break;
            }
            else if(structuralIntegrity <= 20 && !TransitionManager.MissionCompleted)
            {
                UserInterfaceManager.StartStructureAlarm();
            }
            else
            {
                UserInterfaceManager.StopStructureAlarm();
            }


			// Extraction counting only starts on the pass after the goal is first seen, 0.25
			// seconds later, because this branch and the else branch are exclusive.
			if (completedObjectives == false)
			{
				if(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.GoalAchieved())
				{
					completedObjectives = true;
				}

                // Have one of the deadnauts announce that the objectives are met.

                if (completedObjectives)
				{
                    // The list cannot be empty here because the zero-count case already ended the
                    // coroutine.
                    DeadnautAgentGameEntity speakingDeadnaut = deadnauts.First() as DeadnautAgentGameEntity;
                    speakingDeadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.OBJECTIVES_MET, speakingDeadnaut);
					LocationGameEntity location = LocationGameEntity.CurrentLocation;
					HashSet<PartitionGameModel> hatchRooms = location.GetGameModel<LocationGameModel>().HatchRooms;

                    // The starting partition already has its hatch from PrepareNextMission, so it
                    // is added without placing another one.
                    extractionPartitions.Add(location.StartingPartition);

					foreach (PartitionGameModel hatchRoom in hatchRooms)
					{
						// Skips the starting room's model so it does not get a second hatch. Every
						// other hatch room gets its partition registered and a new hatch placed.
						if (hatchRoom != location.StartingPartition.GetGameModel<PartitionGameModel>())
						{
							PartitionGameEntity hatchPartition = location.PartitionsByModel[hatchRoom];

                            extractionPartitions.Add(hatchPartition);
                            AddHatchToPartition(location, hatchPartition);
						}
					}
                    
                    // Mark every hatch with a waypoint.
                    var visibleHatches = EntityManager
                        .GetEntitiesOfType<ArtifactGameEntity>()
                        .Where(x => { ArtifactUserInterfaceObject obj = x.GetUserInterfaceObject<ArtifactUserInterfaceObject>(); return (obj != null && obj.IsHatch); });

                    LocationUserInterfaceObject locationUI = location.GetUserInterfaceObject<LocationUserInterfaceObject>();
                    // The query is evaluated here, so it also picks up the hatches placed just
                    // above. Each hatch, including the starting one, gets an exit waypoint.
                    visibleHatches.ForEach(x => locationUI.MarkExitLocationWithWayPoint(x.transform.position));

                    // A short pause before the MFD switches to mission mode and flashes the
                    // extract button.
                    yield return new WaitForSeconds(0.2f);

                    MFDWorldControl.SetActiveMFDMode(MFDWorldControl.MFDModes.Mission, true);
                    MFDWorldControl.FlashExtractButton();
				}
			}
			else
			{
                // Recounted from scratch each pass. For example, three deadnauts with two in hatch
                // rooms give extractableDeadnauts 2 and canExtractDeadnauts true.
                canExtractDeadnauts = false;
                extractableDeadnauts = 0;

				for (int i = 0; i < deadnauts.Count; i++)
				{
					PartitionGameEntity occupiedPart = (deadnauts[i] as DeadnautAgentGameEntity).OccupiedPartition;
					if (extractionPartitions.Contains(occupiedPart))
					{
                        canExtractDeadnauts = true;
                        extractableDeadnauts++;
					}
				}

                if (canExtractDeadnauts)
                {
					// Flashes again on every pass while any deadnaut can be extracted.
					MFDWorldControl.FlashExtractButton();
                }
			}

			yield return wfs;
		}
    }

    public override void OnForegroundUpdate()
    {
        // Draws the drag-selection rectangle every foreground update.
        UserInterfaceManager.DrawEntitySelectionRectangle();
    }



    /// <summary>
    /// Runs every frame in this order: expire the double press, rebuild control groups if needed,
    /// read buttons into three flags, handle selection keys, enter a mode, confirm or cancel it,
    /// then Tab, stims, the escape menu, debug keys and help.
    /// </summary>
    public override void OnInput()
    {
        // Expires a waiting first press once its 0.5 second window has passed.
        if (lastNumberKeyPressed >= 0)
        {
            if (Time.time >= lastNumberKeyCooldown)
            {
                lastNumberKeyPressed = -1;
            }
        }


        // Read once at the start, so selection changes made by the number keys below are not seen
        // by the interaction code until the next frame.
        DeadnautAgentGameEntity selectedDeadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

        bool pingButtonDown = false;
        bool interactionButtonUp = false;
        bool attackButtonDown = false;


        // Rebuilt only when empty, mapping card order ID plus one to each living deadnaut, so card
        // 0 becomes key 1. Deadnauts that die later stay mapped and are checked with
        // DoesEntityExist when used.
        if (numberMappedDeadnautEntities.Count == 0)
        {
            foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
            {
                if (!deadnaut.IsNullOrDestroyed() && !deadnaut.IsDead)
                {
                    CardViewControl cardView = CardViewControl.GetCardViewControlForDeadnautModel(
                        deadnaut.GetGameModel<DeadnautAgentGameModel>());

                    if (cardView != null)
                    {
                        numberMappedDeadnautEntities.Add(cardView.OrderID + 1, deadnaut);
                    }
                }
            }
        }



		// Ping request: a middle-mouse press while no mode is active, or the interaction key going
		// down.
		if (((!GameEntityInteractionsRenderer.IsInteractionModeActive() && Input.GetMouseButtonDown(2)) || GameEntityInteractionsRenderer.IsInteractionKeyDown(true)))
		{
            pingButtonDown = true;
		}

		// Releasing the interaction key while a mode is active cancels that mode.
		if (GameEntityInteractionsRenderer.IsInteractionModeActive() && GameEntityInteractionsRenderer.IsInteractionKeyUp())
		{
            interactionButtonUp = true;
		}

        // Confirm request: a middle-mouse release while a mode is active, or any left click.
        if ((GameEntityInteractionsRenderer.IsInteractionModeActive() && Input.GetMouseButtonUp(2))
            || Input.GetMouseButtonDown(0))
        {
            attackButtonDown = true;
        }

		// Escape drops tag options, suppresses ping and confirm, forces a cancel and clears the
		// mode at once. The same press also reaches the escape-menu check further down.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            TagViewControl.CleanupAllTagOptions();

            pingButtonDown = false;
            attackButtonDown = false;
            interactionButtonUp = true;

			GameEntityInteractionsRenderer.ClearInteractionMode();
		}

        else if (Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Alpha6))
        {
            // Toggles selecting all deadnauts by comparing counts. For example, with four
            // deadnauts and four selected the selection clears; otherwise every deadnaut is
            // selected.
            IEnumerable<GameObject> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
                .Select(x => x.gameObject);

            List<DeadnautAgentGameEntity> selected = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();

            if (deadnauts.Count() == selected.Count)
            {
                UserInterfaceManager.ClearGameObjectSelection();
            }
            else
            {
                UserInterfaceManager.SelectGameObjects(deadnauts);
            }
        }

        else
        {


            // The first mapped key found down wins. A missing deadnaut stops the search, Shift
            // adds to the selection, and no Shift replaces it. For example, pressing 2 at 10.0 and
            // again at 10.3 centres the camera; a second press at 10.6 counts as a new first
            // press.
            foreach (int key in numberMappedDeadnautEntities.Keys)
            {
                if (UserInterfaceManager.IsNumberKeyDown(key))
                {
                    DeadnautAgentGameEntity deadnaut = numberMappedDeadnautEntities[key];

                    if (!EntityManager.DoesEntityExist(deadnaut))
                        break;

                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        UserInterfaceManager.UpdateSelectedGameObjects(new GameObject[] { deadnaut.gameObject }, new GameObject[0]);
                    }
                    else
                    {
                        UserInterfaceManager.SelectGameObject(deadnaut.gameObject);
                    }

                    CharacterBezelWorldControl.UpdateEquipmentView();
                    
                    if (lastNumberKeyPressed == key)
                    {
                        CameraManager.CentreGameCameraOnPosition(deadnaut.transform.position);
                        lastNumberKeyPressed = -1;
                    }
                    else
                    {
                        lastNumberKeyPressed = key;
                        lastNumberKeyCooldown = Time.time + DOUBLE_MASH_COOLDOWN;
                    }

                    break;
                }
            }
        }

        // The ping, lure and repulsor blocks each recheck whether a mode is active, so ping wins
        // over lure and lure wins over repulsor in the same frame.
        if (!GameEntityInteractionsRenderer.IsInteractionModeActive())
		{
            if (CameraManager.CameraMousePositionProvider.IsMousePositionAvailable
                && pingButtonDown
				&& !GameEntityInteractionsRenderer.IsInteractionModeActive()
				&& !GameEntityInteractionsRenderer.IsInteractionModeActive<PingInteractionMode>())
            {
                if (selectedDeadnaut != null &&
                    selectedDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING) != null &&
                    PingInteractionMode.CanDeadnautPing(selectedDeadnaut))
                {
                    GameEntityInteractionsRenderer.SetInteractionMode(
                        new PingInteractionMode(selectedDeadnaut));
                }
            }

            if(CameraManager.CameraMousePositionProvider.IsMousePositionAvailable
                && pingButtonDown
				&& !GameEntityInteractionsRenderer.IsInteractionModeActive()
				&& !GameEntityInteractionsRenderer.IsInteractionModeActive<LureInteractionMode>())
            {
                if (selectedDeadnaut != null)
                {
                    int unused = 0;
                    if (selectedDeadnaut.GetEquippedLure(out unused) != null && LureInteractionMode.CanDeadnautLure(selectedDeadnaut))
                    {
                        GameEntityInteractionsRenderer.SetInteractionMode(new LureInteractionMode(selectedDeadnaut));
                    }
                }
            }


			if (CameraManager.CameraMousePositionProvider.IsMousePositionAvailable
				&& pingButtonDown
				&& !GameEntityInteractionsRenderer.IsInteractionModeActive()
				&& !GameEntityInteractionsRenderer.IsInteractionModeActive<RepulsorInteractionMode>())
			{
				if (selectedDeadnaut != null)
				{
					int unused = 0;
					if (selectedDeadnaut.GetEquippedRepulsor(out unused) != null && RepulsorInteractionMode.CanDeadnautRepulse(selectedDeadnaut))
					{
						GameEntityInteractionsRenderer.SetInteractionMode(new RepulsorInteractionMode(selectedDeadnaut));
					}
				}
			}


            // Unlike the blocks above, this one does not check for a generally active mode. A mine
            // needs a first offensive bonus of BLAST and a trap bonus above zero. The else
            // branch's ranged mode is only considered when this outer condition fails.
            if (CameraManager.CameraMousePositionProvider.IsMousePositionAvailable
                && pingButtonDown
                && !GameEntityInteractionsRenderer.IsInteractionModeActive<PlaceMineInteractionMode>()
				&& PlaceMineInteractionMode.CanDeadnautPlaceMine(selectedDeadnaut, false))
			{
				if (selectedDeadnaut != null)
				{
					ArtifactGameModel activeItem = selectedDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
					if (activeItem != null)
					{
						if (activeItem.GetOffensiveDamageMethodBonuses().First().Key == ArtifactTemplateManager.DamageMethods.BLAST && activeItem.GetTrapBonus() > 0)
						{
							GameEntityInteractionsRenderer.SetInteractionMode(new PlaceMineInteractionMode(selectedDeadnaut));
			    		}
			    	}
			    }
			}
			else if (CameraManager.CameraMousePositionProvider.IsMousePositionAvailable
                && pingButtonDown
                && !GameEntityInteractionsRenderer.IsInteractionModeActive<ManualRangeAttackInteractionMode>()
				&& ManualRangeAttackInteractionMode.CanDeadnautFire(selectedDeadnaut))
			{
				if (selectedDeadnaut != null)
				{
					ArtifactGameModel activeItem = selectedDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
			    	if (activeItem != null)
			    	{
			    		if (activeItem.GetOffensiveDamageMethodBonuses().First().Key == ArtifactTemplateManager.DamageMethods.BLAST)
			    		{
			    			GameEntityInteractionsRenderer.SetInteractionMode(new ManualRangeAttackInteractionMode(selectedDeadnaut));
				    	}
				    }
				}
			}
		}
		
		// Confirming re-validates the selected deadnaut and spends power. On success the mode
		// stays open for further uses; otherwise it is cleared.
		if (attackButtonDown)
		{
            if (GameEntityInteractionsRenderer.IsInteractionModeActive<PingInteractionMode>())
			{
                bool clearInteractionMode = true;
                if (selectedDeadnaut != null &&
                    selectedDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING) != null &&
                    PingInteractionMode.CanDeadnautPing(selectedDeadnaut))
                {
                    if(selectedDeadnaut.TryAndUseActivePower())
                    {
                        GameEntityInteractionsRenderer.GetActiveInteractionMode<PingInteractionMode>().Ping();
                        clearInteractionMode = false;
                    }
                }
                
                if (clearInteractionMode)
				    GameEntityInteractionsRenderer.ClearInteractionMode();
            }
            else if(GameEntityInteractionsRenderer.IsInteractionModeActive<LureInteractionMode>())
            {
                bool clearInteractionMode = true;
                if (selectedDeadnaut != null)
                {
                    int unused = 0;
                    // On confirm, the lure also passes doPartitionCheck, which entering the mode
                    // does not.
                    if (selectedDeadnaut.GetEquippedLure(out unused) != null && LureInteractionMode.CanDeadnautLure(selectedDeadnaut, doPartitionCheck: true))
                    {
                        if (selectedDeadnaut.TryAndUseActivePower())
                        {
                            GameEntityInteractionsRenderer.GetActiveInteractionMode<LureInteractionMode>().Lure();
                            clearInteractionMode = false;
                        }
                    }
                }

                if (clearInteractionMode)
                    GameEntityInteractionsRenderer.ClearInteractionMode();
            }
			else if (GameEntityInteractionsRenderer.IsInteractionModeActive<RepulsorInteractionMode>())
			{
				bool clearInteractionMode = true;
				if (selectedDeadnaut != null)
				{
					int unused = 0;
					if (selectedDeadnaut.GetEquippedRepulsor(out unused) != null && RepulsorInteractionMode.CanDeadnautRepulse(selectedDeadnaut))
					{
						if (selectedDeadnaut.TryAndUseActivePower())
						{
							GameEntityInteractionsRenderer.GetActiveInteractionMode<RepulsorInteractionMode>().Repulse();
							clearInteractionMode = false;
						}
					}
				}

				if (clearInteractionMode)
					GameEntityInteractionsRenderer.ClearInteractionMode();
			}
		    else if (GameEntityInteractionsRenderer.IsInteractionModeActive<ManualRangeAttackInteractionMode>())
			{
				bool clearInteractionMode = true;
				if(selectedDeadnaut != null)
				{
					ArtifactGameModel equippedItem = selectedDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
				   	if(equippedItem != null)
				   	{
				   		// The first UsePowerForItem call uses the parameter's default. The second,
				   		// with checkOnly false, runs after the attack has fired.
				   		if (equippedItem.GetOffensiveDamageMethodBonuses().First().Key == ArtifactTemplateManager.DamageMethods.BLAST
							&& selectedDeadnaut.UsePowerForItem(equippedItem))
						{
							GameEntityInteractionsRenderer.GetActiveInteractionMode<ManualRangeAttackInteractionMode>().Attack();
                            selectedDeadnaut.UsePowerForItem(equippedItem, checkOnly: false);
							clearInteractionMode = false;
				   		}
				   	}
				}

				if(clearInteractionMode)
			        GameEntityInteractionsRenderer.ClearInteractionMode();
		    }		    
			else if (GameEntityInteractionsRenderer.IsInteractionModeActive<PlaceMineInteractionMode>())
			{
				bool clearInteractionMode = true;
				if (selectedDeadnaut != null) 
				{
					ArtifactGameModel equippedItem = selectedDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
					// Placing passes true to CanDeadnautPlaceMine, whereas entering the mode
					// passed false.
					if(equippedItem != null && PlaceMineInteractionMode.CanDeadnautPlaceMine(selectedDeadnaut, true))
				   	{
				   		if (equippedItem.GetOffensiveDamageMethodBonuses().First().Key == ArtifactTemplateManager.DamageMethods.BLAST 
					      && equippedItem.GetTrapBonus() > 0 && selectedDeadnaut.UsePowerForItem(equippedItem))
						{
							GameEntityInteractionsRenderer.GetActiveInteractionMode<PlaceMineInteractionMode>().PlaceMine();
                            selectedDeadnaut.UsePowerForItem(equippedItem, checkOnly: false);
							clearInteractionMode = false;
				   		}
				   	}
				}

				if (clearInteractionMode)
					GameEntityInteractionsRenderer.ClearInteractionMode();
			}
		}
		
		// Clears any active mode on key release or Escape.
		if (interactionButtonUp)
		{
			if (GameEntityInteractionsRenderer.IsInteractionModeActive())
			{
				GameEntityInteractionsRenderer.ClearInteractionMode();
			}
		}

        // If the selection is lost while Tab is held, the flag stays true until Tab is released.
        if (Input.GetKey(KeyCode.Tab) && selectedDeadnaut != null)
        {
            revealTagsInSelectedDeadnautPartition = true;
        }
        else if (Input.GetKeyUp(KeyCode.Tab))
        {
            revealTagsInSelectedDeadnautPartition = false;
        }

        // Left bracket selects stim slot 0 and right bracket slot 1; if both are pressed, the left
        // bracket wins, and -1 means no stim.
        int stimTrigger = Input.GetKeyDown(KeyCode.LeftBracket) ? 0
            : Input.GetKeyDown(KeyCode.RightBracket) ? 1
            : -1;


        if (stimTrigger >= 0)
        {
            if(GameStateManager.IsGameStateActive<MapGameState>()
                || GameStateManager.IsGameStateActive<MapHackingGameState>())
            {

                List<DeadnautAgentGameEntity> deadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
                bool activated = false;
                // Each selected living deadnaut with a model and a non-null stim in that slot
                // tries it with the current time. A single sound plays if any activation
                // succeeded.
                if (deadnauts != null && deadnauts.Count > 0)
                {
                    foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
                    {
                        if (deadnaut == null || deadnaut.IsDead)
                            continue;

                        DeadnautAgentGameModel deadnautModel = deadnaut.GetGameModel<DeadnautAgentGameModel>();
                        if (deadnautModel == null)
                            continue;

                        ArtifactGameModel[] equippedStims = deadnautModel.EquippedStimItems;
                        if (equippedStims == null || stimTrigger >= equippedStims.Length)
                            continue;

			            if (deadnautModel.EquippedStimItems[stimTrigger] == null)
                            continue;
                    
                        if (deadnaut.ActivateStim(stimTrigger, DateTime.Now) == true)
                            activated = true;
                    }
                }

                if (activated)
                    UserInterfaceManager.PlayUseStimSound();
            }
        }


        // The escape menu opens unless the world camera is rotating or a transition is running.
        if (Input.GetKeyDown(KeyCode.Escape) && !CameraManager.IsWorldCameraRotating && !TransitionManager.AreTransitionsRunning)
        {
            GameStateManager.SetGameState<EscapeMenuGameState>(true, true);
        }

        
        // Debug keys outside retail builds. Shift+F10 is tested before plain F10, so it runs a
        // cheat extraction without kills, while plain F10 completes the mission directly with no
        // transition.
        if(!Game.IsRetail)
        {
            if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                && Input.GetKeyDown(KeyCode.F10))
            {
                doCheatExtraction = true;
                EndMission(true);
            }
            else if (Input.GetKeyDown(KeyCode.F10))
            {
                EndMission(false);
            }
            else if (Input.GetKeyDown(KeyCode.F9))
            {
                GlitchManager.DisableGlitching = !GlitchManager.DisableGlitching;
            }
            else if (Input.GetKeyDown(KeyCode.F8))
            {
                // F8 applies BLAST structural damage to every partition of the current location.
                foreach (var part in LocationGameEntity.CurrentLocation.Partitions.Values) {
                    part.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
                }
            }
        }

        // F2 reopens the map help unless a transition or extraction is running.
        if (Input.GetKeyDown(KeyCode.F2) && !TransitionManager.AreTransitionsRunning && !TransitionManager.DoingExtraction)
        {
            PopupGameState.SetPopupsToShow("MapHelp");
            GameStateManager.SetGameState<PopupGameState>(true, true);
        }
    }

    /// <summary>
    /// Polls every 0.1 seconds until the extraction transition reaches stage 1, then finishes the
    /// mission that EndMission started.
    /// </summary>
    static IEnumerator CleanUpAfterExtraction()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (TransitionManager.ExtractionStage != 1)
        {
            yield return wfs;
        }
        
		// A mission index of 3 or more goes straight to the win state without completing the
		// mission or saving; for example, index 2 continues below and index 3 wins.
		if (DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex >= 3)
		{
			// Player is about to start the last mission, proceed to game win state
			GameStateManager.SetGameState<GameWinGameState>(true, false);
			yield break;
		}
		
        DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.CompleteMission();
        LocationGameEntity.UnloadLocation();
        // Restarts the time that EndMission paused before the extraction.
        TimeManager.StartTime();
        GameStateManager.BackUpGameState();
        LibraryWorldControl.RevealNextWaypoint();

        // Reload map knowledge data
        LocationGameModel locationModel = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location;
        // Initialises knowledge for the mission that CurrentMission refers to after
        // CompleteMission.
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(locationModel.CampaignMission, false);
        DomainGameEntity.CurrentDomain.KnowledgeManager.GenerateNewItems();

        // Make deadnauts usable for next level
        EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ForEach(delegate (DeadnautAgentGameEntity x)
        {
            // Each surviving deadnaut is reset, healed to maximum and has its stealth cache
            // cleared.
            x.ResetAgent();
            x.SetHealth(x.MaximumHealth);
            x.ResetStealthCache();
        });

        CardViewControl.StopAllAlarms();

		// Persist the domain state
		Singleton<RootTemplateManager>
			.Instance.FullSave(DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>());

        // The first time, display a popup helping them on
        // how to save their progress
        if(PlayerPrefs.GetInt("ShowAutoSaveHelp", 0) == 0)
        {
            // The flag is stored and saved first, so the save help is enabled only once.
            PlayerPrefs.SetInt("ShowAutoSaveHelp", 1);
            PlayerPrefs.Save();

            MidMissionGameState.EnableSaveHelp();
        }
    }

    /// <summary>
    /// With doTransition, it kills unextracted deadnauts, awards achievements and runs the
    /// extraction, leaving completion to CleanUpAfterExtraction. Without it, it unloads, completes
    /// and saves at once.
    /// </summary>
    public static void EndMission(bool doTransition = true)
    {
        LibraryWorldControl.ActiveDeadCharacter = null;

        // Marking completion first stops CheckEndMissionConditions from restarting the structure
        // alarm that is stopped next.
        TransitionManager.MarkMissionCompleted();
        UserInterfaceManager.StopStructureAlarm();

		if (doTransition)
		{
			DebugManager.SkipMainMenu = false;

			// Returns after marking completion if no location is loaded, so nothing is killed or
			// transitioned.
			if (!LocationGameEntity.IsLocationLoaded)
				return;




            if (!doCheatExtraction)
            {
                KillUnextractableDeadnauts();
            }
            // Cleared on every transition path, so a cheat extraction affects only one mission
            // end.
            doCheatExtraction = false;

            MissionClock.PauseMissionClock();
			TimeManager.PauseTime();
			AgentConversation.ClearChat();



            // Achievements on Steam builds above Easy: no deadnaut lost since mission start, no
            // partition destroyed, and starting with a single deadnaut.
            if (CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy
                && Game.Build == Game.Builds.Steam)
            {
                if (livingDeadnauts == EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Count())
                    Steam.DoAchievementAction("DN_KEEPALIVE_MISSION", Steam.AchievementActions.Complete);

                int num_partitions = LocationGameEntity.CurrentLocation.PartitionsDestroyed;
                if (num_partitions == 0)
                    Steam.DoAchievementAction("DN_DECOMPRESS_MISSION", Steam.AchievementActions.Complete);


                if (oneDeadnaut == true)
                    Steam.DoAchievementAction("DN_SOLE_SURVIVOR", Steam.AchievementActions.Complete);
            }



            TransitionManager.DoDeadnautExtraction();

            // Returns straight away; completion, reset and saving happen later in the coroutine.
            UnityEvents.StartAsCoroutine(CleanUpAfterExtraction());

            return;
		}
		
        DebugManager.SkipMainMenu = false;

        if (!LocationGameEntity.IsLocationLoaded)
            return;

        // The direct path resets the clock and neither kills deadnauts nor restarts time.
        MissionClock.PauseMissionClock();
        MissionClock.ResetMissionClock();

        LocationGameEntity.UnloadLocation();
        
        DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.CompleteMission();
        GameStateManager.BackUpGameState();

		LibraryWorldControl.RevealNextWaypoint();

        // Reload map knowledge data
        LocationGameModel locationModel = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location;
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(locationModel.CampaignMission, false);
        DomainGameEntity.CurrentDomain.KnowledgeManager.GenerateNewItems();

        // Make deadnauts usable for next level
        EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ForEach(delegate (DeadnautAgentGameEntity x)
        {
            x.ResetAgent();
            x.SetHealth(x.MaximumHealth);
            x.ResetStealthCache();
        });

        CardViewControl.StopAllAlarms();

		// Persist the domain state
		Singleton<RootTemplateManager>
			.Instance.FullSave(DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>());
    }

    /// <summary>
    /// Kills each living deadnaut whose occupied partition is not an extraction partition.
    /// Deadnauts with no partition are spared, and if the set is empty every living deadnaut with a
    /// partition is killed.
    /// </summary>
    static void KillUnextractableDeadnauts()
    {
        // Check for deadnauts that haven't been extracted yet.
        var deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
        foreach(DeadnautAgentGameEntity deadnaut in deadnauts)
        {
            // Can't kill them if they don't exist / already dead / etc
            if (deadnaut.IsNullOrDestroyed() || deadnaut.IsDead)
                continue;

            PartitionGameEntity drone_part = deadnaut.OccupiedPartition;
            if(drone_part == null)
            {
                continue;
            }

            if(!extractionPartitions.Contains(drone_part))
            {
                deadnaut.KillAbandoned();
            }
        }
    }
}
