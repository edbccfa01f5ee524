/*
 * Turns the current location, sector, campaign and travel state into named text and number values
 * for display. InitialiseDataDelegates registers each key with the base class as a lambda. Most
 * lambdas read either the cache or live game state. The cache is a string dictionary plus a few
 * fields. OnPreUpdate builds it when a new location becomes current and clears it when the
 * location unloads. In between, structural integrity and goals are re-read at most once per second
 * of TimeManager.Time. GetCachedMissionValue reads the cache and falls back to live lookups for
 * the sector and mission names.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MFDDataDelegate : DataDelegate
{
    /// <summary>
    /// Location the cache was built for; OnPreUpdate compares it with the current location to
    /// decide whether to rebuild, and null means no cache is held.
    /// </summary>
    private LocationGameEntity lastUsedLocation;
    private LocationFamily cachedLocationFamily;
    private LocationMirror cachedLocationMirror;
    private int cachedStructuralIntegrity;
    private float cachedStructuralIntegrityNumber;
    /// <summary>
    /// Earliest TimeManager.Time at which the next refresh may run. A refresh at 10.2 stores 11.2,
    /// so calls at 10.5 return early and a call at 11.3 refreshes again.
    /// </summary>
    private float lastSICacheCheck = 0f;
    private float lastGoalsCheck = 0f;
    /// <summary>
    /// Display values by key, compared ordinally; the keys match the names registered in
    /// InitialiseDataDelegates.
    /// </summary>
    private Dictionary<string, string> cachedMissionValues = new Dictionary<string, string>(System.StringComparer.Ordinal);

    private void RefreshStructuralIntegrity()
    {
        if (!LocationGameEntity.IsLocationLoaded)
            return;

        // After a clear the field is 0, so the first call after that refreshes once
        // TimeManager.Time is above 0.
        if (lastSICacheCheck >= TimeManager.Time)
            return;

        lastSICacheCheck = TimeManager.Time + 1f;

        // GetLocationModel returns null only when no location is loaded, which the first check
        // already ruled out.
        cachedStructuralIntegrity = GetLocationModel().AverageStructuralIntegrity;

        // Dictionary.Add throws on a key that is already present, so the old entry is removed
        // first.
        cachedMissionValues.Remove("structuralIntegrity");
        cachedMissionValues.Add("structuralIntegrity", $"{cachedStructuralIntegrity}%");

        // Kept as a 0 to 1 fraction for the numeric delegate, so an average of 87 gives "87%" in
        // the dictionary and 0.87 here.
        cachedStructuralIntegrityNumber = cachedStructuralIntegrity / 100f;
    }

    private void RefreshGoals()
    {
        if (!LocationGameEntity.IsLocationLoaded)
            return;

        if (lastGoalsCheck >= TimeManager.Time)
            return;

        lastGoalsCheck = TimeManager.Time + 1f;

        cachedMissionValues.Remove("missionObjectives");
        cachedMissionValues.Add("missionObjectives", GetLocationModel().CampaignMission.Knowledge.Goals);
    }

    /// <summary>
    /// Resets every cached field and timer, so the next InitialiseMissionCache starts empty and
    /// both refreshes run at once.
    /// </summary>
    private void ClearMissionCache()
    {
        lastUsedLocation = null;
        cachedLocationFamily = null;
        cachedLocationMirror = null;
        cachedStructuralIntegrity = 0;
        cachedStructuralIntegrityNumber = 0f;
        lastSICacheCheck = 0f;
        lastGoalsCheck = 0f;

        cachedMissionValues.Clear();
    }

    public void InitialiseMissionCache()
    {
        ClearMissionCache();

        var locationModel = GetLocationModel();
        // The location knowledge list is indexed by the campaign's current mission index, the same
        // index used for the mission name below.
        cachedLocationMirror = DomainGameEntity.CurrentDomain.KnowledgeManager.GetLocationKnowledge()[DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex];
        // Only the first family listed on the location template is used for the ship class.
        cachedLocationFamily = locationModel.template.families.FirstOrDefault();

        // The name gets a "The " prefix, so a ship named X is shown as "The X".
        cachedMissionValues.Add("locationName", "The " + locationModel.Name);
        cachedMissionValues.Add("shipType", locationModel.template.name);
        cachedMissionValues.Add("shipClass", cachedLocationFamily.name);
        cachedMissionValues.Add("sectorName", SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().Name);
        cachedMissionValues.Add("missionName", DomainGameEntity.CurrentDomain.KnowledgeManager.GetMissionKnowledge()[DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex].MissionName);

        // ClearMissionCache reset both timers, so these refreshes run right away and fill the
        // integrity and objective entries.
        RefreshStructuralIntegrity();
        RefreshGoals();
    }

    private string GetShipRooms()
    {
        // An empty string is returned while no mirror is cached, for example after the location
        // unloads.
        if (cachedLocationMirror == null)
            return "";
        else
            return cachedLocationMirror.DiscoveredPartitions;
    }

    /// <summary>
    /// Returns the cached string for the key. On a miss, sectorName and missionName are looked up
    /// live, so they can still be shown with no location loaded. Any other missing key yields null,
    /// because TryGetValue writes the default over the initial empty string.
    /// </summary>
    private string GetCachedMissionValue(string key)
    {
        string result = "";

        if (!cachedMissionValues.TryGetValue(key, out result))
        {
            if (key == "sectorName")
                return SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().Name;

            if (key == "missionName")
                return DomainGameEntity.CurrentDomain.KnowledgeManager.GetMissionKnowledge()[DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex].MissionName;
        }

        return result;
    }


    /// <summary>
    /// Returns null when no location is loaded; the callers below check IsLocationLoaded first.
    /// </summary>
    private LocationGameModel GetLocationModel()
    {
        if (!LocationGameEntity.IsLocationLoaded)
            return null;

        return LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
    }

    public override void InitialiseDataDelegates()
    {
        CreateDataDelegate("locationName", () =>
        {
            return GetCachedMissionValue("locationName");
        });

        CreateDataDelegate("shipType", () =>
        {
            return GetCachedMissionValue("shipType");
        });

        CreateDataDelegate("shipClass", () =>
        {
            return GetCachedMissionValue("shipClass");
        });

        CreateDataDelegate("structuralIntegrity", () =>
        {
            return GetCachedMissionValue("structuralIntegrity");
        });

        // Returns the float cached by RefreshStructuralIntegrity, so it changes at most once per
        // second and reads 0 after a clear.
        CreateDataDelegate("structuralIntegrityNumber", () =>
        {
            return cachedStructuralIntegrityNumber;
        });

        CreateDataDelegate("roomCount", GetShipRooms);

        // The location's security factor is divided by 100 to get a fraction, so 75 becomes 0.75.
        // With no location the value is 0.
        CreateDataDelegate("sentinelDefense", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().SecurityFactors[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER] / 100f : 0;
        });

        CreateDataDelegate("watcherDefense", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().SecurityFactors[PlacesTemplateManager.SecurityFactors.WATCHER_POWER] / 100f : 0;
        });

        CreateDataDelegate("signalsDefense", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP] / 100f : 0;
        });

        CreateDataDelegate("doorsDefense", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS] / 100f : 0;
        });

        // Power factors use the same scale as the security factors: divided by 100, with 0 when no
        // location is loaded.
        CreateDataDelegate("lightsPower", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().PowerFactors[PlacesTemplateManager.PowerFactors.LIGHTS] / 100f : 0;
        });

        CreateDataDelegate("securityPower", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().PowerFactors[PlacesTemplateManager.PowerFactors.SECURITY] / 100f : 0;
        });

        CreateDataDelegate("reservePower", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().PowerFactors[PlacesTemplateManager.PowerFactors.RESERVE] / 100f : 0;
        });

        CreateDataDelegate("atmospherePower", () =>
        {
            return LocationGameEntity.IsLocationLoaded ?
                GetLocationModel().PowerFactors[PlacesTemplateManager.PowerFactors.ATMOSPHERE] / 100f : 0;
        });

        CreateDataDelegate("sectorName", () =>
        {
            return GetCachedMissionValue("sectorName");
        });

        CreateDataDelegate("knowledgeAvailable", () =>
        {
            var kaNumber = DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable;
            // The number is followed by a rich-text size tag, so the "KN" suffix is drawn at 0.6
            // scale.
            return $"{kaNumber} <size=0.6>KN</size>";
        });

        CreateDataDelegate("missionName", () =>
        {
            return GetCachedMissionValue("missionName");
        });

        CreateDataDelegate("navMissionPosition", () =>
        {
            int missionIndex = 0;

            // With no destination on the first mission there is no waypoint to show.
            if (TransitionManager.HaveDestination == false && DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex == 0)
                return "Destination: Unavailable";

            // Once a mission is complete and no new destination is set, the waypoint of the
            // previous mission index is shown. Completing mission 3 shows waypoint 2, and
            // Mathf.Max keeps the index from going below 0.
            if (TransitionManager.MissionCompleted && TransitionManager.HaveDestination == false)
                missionIndex = Mathf.Max(0, DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex - 1);
            else
                missionIndex = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;


            // && binds tighter than ||, so "Destination" is shown when a course is plotted and the
            // ship has not arrived, or whenever it is in transit. The "Location" branch covers
            // arrival, a completed mission with no new destination, and deployment.
            if (TransitionManager.IsCoursePlotted && TransitionManager.AtDestination == false || (TransitionManager.InTransit))
                return $"Destination: {GetCachedMissionValue("sectorName")}\n{LibraryWorldControl.GetCoordinatesForWaypoint(missionIndex)}";
            else if (TransitionManager.AtDestination || (TransitionManager.MissionCompleted && !TransitionManager.HaveDestination) || TransitionManager.DoingDeployment)
                return $"Location: {GetCachedMissionValue("sectorName")}\n{LibraryWorldControl.GetCoordinatesForWaypoint(missionIndex)}";
            else
                return "";
        });

        CreateDataDelegate("navArrivalInSeconds", () =>
        {
            if (TransitionManager.InTransit == false)
                return "";

            var seconds = TransitionManager.SecondsUntilArrival;
            // A negative time means the arrival time is unknown.
            if (seconds < 0f)
                return "Time until arrival: Unavailable";

            // "#0" rounds to whole seconds, so 12.6 becomes "13s".
            return $"Time until arrival: {seconds.ToString("#0")}s";
        });

        CreateDataDelegate("navDeployButton", () =>
        {
            // The first matching test wins. The button is blank during extraction or from
            // deployment stage 1 on. It reads "Star Map" after a completed mission with no course,
            // "Execute Jump" with a course plotted before arrival, and "Breach Ship" on arrival
            // when idle. It is blank when nothing is in progress, and otherwise reads "Skip Ahead"
            // (in transit, scanning or early deployment).
            return TransitionManager.DoingExtraction || (TransitionManager.DoingDeployment && TransitionManager.DeploymentStage >= 1) ? "" : 
                TransitionManager.MissionCompleted && TransitionManager.InTransit == false && TransitionManager.IsCoursePlotted == false ? "Star Map" :
                TransitionManager.InTransit == false && TransitionManager.AtDestination == false && TransitionManager.IsCoursePlotted ? "Execute Jump" :
                TransitionManager.InTransit == false && TransitionManager.AtDestination && TransitionManager.PerformingScan == false && TransitionManager.DoingDeployment == false && TransitionManager.MissionCompleted == false ? "Breach Ship" :
                TransitionManager.InTransit == false && TransitionManager.PerformingScan == false && TransitionManager.DoingDeployment == false ? "" : "Skip Ahead";
        });

        CreateDataDelegate("navEquipCrewButton", () =>
        {
            return TransitionManager.DoingExtraction ? "" :
                TransitionManager.DoingDeployment ? "" : "Equip Crew";
        });

        CreateDataDelegate("navExtractButton", () =>
        {
            // When the goal is achieved but extraction is not yet possible, the player is told to
            // reach the hatch.
            if (LocationGameEntity.IsLocationLoaded && MapGameState.CanDeadnautsBeExtracted == false && DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.GoalAchieved())
                return "Reach Escape Hatch";
            else if (LocationGameEntity.IsLocationLoaded && MapGameState.CanDeadnautsBeExtracted)
            {
                if (TransitionManager.DoingExtraction)
                    return "Extraction In Progress";
                
                // The total counts every deadnaut entity, so two extractable out of four shows
                // "Extract 2/4 Deadnauts".
                var amount = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)).Count;
                return $"Extract {MapGameState.ExtractableDeadnauts}/{amount} Deadnauts";
            }
            else
                return "";
        });

        CreateDataDelegate("missionObjectives", () =>
        {
            return GetCachedMissionValue("missionObjectives");
        });
    }

    /// <summary>
    /// Drives the cache lifecycle. When the location unloads, the cache is cleared only if one was
    /// held. A change of location triggers a full rebuild, and any other call only runs the
    /// throttled refreshes.
    /// </summary>
    protected override void OnPreUpdate()
    {
        if (!LocationGameEntity.IsLocationLoaded)
        {
            if (lastUsedLocation != null)
                ClearMissionCache();
            return;
        }
        
        if (lastUsedLocation != LocationGameEntity.CurrentLocation)
        {
            InitialiseMissionCache();
            // Set after InitialiseMissionCache, because that call clears the field through
            // ClearMissionCache.
            lastUsedLocation = LocationGameEntity.CurrentLocation;
        }
        else
        {
            RefreshStructuralIntegrity();
            RefreshGoals();
        }
    }

    /// <summary>
    /// Builds four upper-cased title variants from the sector and ship names and returns one chosen
    /// by NumericUtilities.Random.
    /// </summary>
    private string RandomMissionText(string sectorName, string shipName)
    {
        string[] result = new string[4];

        result[0] = "MISSION: DISTRESS CALL AT " + sectorName.ToUpper();
        result[1] = "MYSTERY OF THE " + shipName.ToUpper();
        result[2] = "TERROR AT " + sectorName.ToUpper();
        result[3] = shipName.ToUpper() + "'S HORROR";

        return NumericUtilities.Random(result);
    }
}
