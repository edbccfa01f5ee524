/*
 * Runs the in-world library terminal: switching between category screens, a randomly generated
 * campaign star map with waypoints that are revealed one at a time, a market order list that is
 * sent through a staged transmission, and cloning of a selected dead character. Most of the
 * selection state is held in static fields and reached through static properties. Their setters
 * write the value and then call DataDelegate.Update so the bound views refresh. Coroutines started
 * in OnWorldControlDataDelegateStart keep polling for market colours, the signal bar, the pulsing
 * current-location marker and the location screen. The star map is saved as a delimited string so
 * a campaign can rebuild the same layout, and ResetLibraryForNewCampaign either generates a new
 * map or restores a saved one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UserResources;

/// <summary>
/// Library terminal controller whose single Instance and DataDelegate are used by the static
/// members below.
/// </summary>
public class LibraryWorldControl : WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>
{
    /// <summary>
    /// Category whose view is currently shown. SetCurrentCategory compares against it and updates
    /// it, but only when both the old and new categories have a view registered.
    /// </summary>
    [SerializeField]
    Categories currentCategory;

    /// <summary>
    /// Category-to-view links set in the inspector. When a category appears more than once, only
    /// the first link with a non-null view is used.
    /// </summary>
    [SerializeField]
    CategoryLink[] categories;

    [SerializeField]
    Material starMapMaterial;

    /// <summary>
    /// Waypoint markers. InitialiseWaypoints re-sorts this array left to right, so an index here is
    /// also the waypoint index passed to CampaignWaypointClick and the mission index.
    /// </summary>
    [SerializeField]
    TextureViewControl[] starMapWaypoints;

    [SerializeField]
    TextureViewControl starMapWaypointSelector;

    [SerializeField]
    TextureViewControl starMapCurrentLocation;

    [SerializeField]
    ContainerViewControl marketItemsContainer;

    [SerializeField]
    ContainerViewControl orderedItemsContainer;

    [SerializeField]
    ValueBarViewControl signalBar;

    [SerializeField]
    ValueBarViewControl transmitBar;

    [SerializeField]
    LabelViewControl transmitLabel;

    /// <summary>
    /// Controls whose colliders are switched off for the whole order transmission, so they cannot
    /// be clicked while it runs.
    /// </summary>
    [SerializeField]
    ViewControl[] transmitControlsToDisable;

    [SerializeField]
    PortraitViewControl deadCharacterPortraitControl;

    /// <summary>
    /// Portrait the portrait control showed at start. It is used as a fallback when a dead
    /// character's portrait file cannot be loaded, and again when the selection is cleared.
    /// </summary>
    Texture2D deadCharacterDefaultPortrait;

    [SerializeField]
    ECGViewControl deadCharacterECG;

    [SerializeField]
    ButtonWorldControl campaignLibraryButton;

    [SerializeField]
    DistortionOverlayWorldControl libraryDistortionOverlay;

    [SerializeField]
    ButtonViewControl plotCourseButton;

    [SerializeField]
    ViewControl locationStandbyScreen;

    [SerializeField]
    ViewControl locationOnlineScreen;

    /// <summary>
    /// Set once waypoints are placed, either randomly or from saved data. While it is set,
    /// InitialiseWaypoints does nothing and so cannot re-randomise a map in use.
    /// </summary>
    bool waypointsInitialised = false;

    /// <summary>
    /// Inspector-serialisable pair that links a category to the view shown for it.
    /// </summary>
    [Serializable]
    class CategoryLink
    {
        [SerializeField]
        Categories category;

        [SerializeField]
        ViewControl categoryViewControl;

        public Categories ID { get { return category; } }

        public ViewControl ViewControl { get { return categoryViewControl; } }
    }

    public enum Categories
    {
        None, Campaign, Locations, Aliens, Threats, Technology, Communications
    }

    /// <summary>
    /// Built from the categories array by CreateViewControlDictionary. It stays null until that has
    /// run, and SetCurrentCategory does nothing while it is null.
    /// </summary>
    Dictionary<Categories, ViewControl> categoryViewControls = null;

    public static bool IsDeadCharacterECGVisible
    {
        get { return Instance.deadCharacterECG.gameObject.activeInHierarchy; }
    }

    public static void ShowPlotCourseButton()
    {
        Instance.plotCourseButton.gameObject.SetActive(true);
    }

    public static void HidePlotCourseButton()
    {
        Instance.plotCourseButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Index of the selected star map waypoint. ResetLibraryForNewCampaign and TestStarMapLoad
    /// write it directly, which skips the setter's side effects.
    /// </summary>
    private static int activeMissionIndex = 0;

    /// <summary>
    /// Selecting a waypoint moves the selector onto it and decides whether the plot course button
    /// is shown.
    /// </summary>
    public static int ActiveMissionIndex
    {
        get
        {
            return activeMissionIndex;
        }

        set
        {
            activeMissionIndex = value;

            // The selector move, button update and data refresh only happen when the array exists
            // and holds a marker at this index.
            if (Instance.starMapWaypoints != null && Instance.starMapWaypoints[value] != null)
            {
                Instance.starMapWaypointSelector.transform.position = Instance.starMapWaypoints[value].transform.position;

                // The button appears only for the campaign's current mission, and only when
                // TransitionManager reports the mission completed while the ship is neither in
                // transit nor at its destination. Every other case hides it.
                if (activeMissionIndex == DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex && !TransitionManager.AtDestination && !TransitionManager.InTransit && TransitionManager.MissionCompleted)
                {
                    ShowPlotCourseButton();
                }
                else
                {
                    HidePlotCourseButton();
                }

                // This refresh sits inside the check, so a value that fails the check is still
                // stored but does not trigger an update.
                DataDelegate.Update();
            }
        }
    }

    private static int activeThreatIndex = 0;

    public static int ActiveThreatIndex
    {
        get
        {
            return activeThreatIndex;
        }

        set
        {
            activeThreatIndex = value;
            DataDelegate.Update();
        }
    }

    private static int activeLocationIndex = 0;

    public static int ActiveLocationIndex
    {
        get
        {
            return activeLocationIndex;
        }

        set
        {
            activeLocationIndex = value;
            DataDelegate.Update();
        }
    }

    private static int activeCrewListIndex = 0;

    public static int ActiveCrewListIndex
    {
        get
        {
            return activeCrewListIndex;
        }

        set
        {
            activeCrewListIndex = value;
            DataDelegate.Update();
        }
    }

    private static AlienAgentMirror activeCrewMember = null;

    public static AlienAgentMirror ActiveCrewMember
    {
        get
        {
            return activeCrewMember;
        }

        set
        {
            activeCrewMember = value;
            DataDelegate.Update();
        }
    }

    /// <summary>
    /// Market equipment category being listed. It starts at SUIT and goes back to SUIT on campaign
    /// reset.
    /// </summary>
    static ArtifactTemplateManager.EquipTypes activeMarketCategory = ArtifactTemplateManager.EquipTypes.SUIT;

    public static ArtifactTemplateManager.EquipTypes ActiveMarketCategory
    {
        get
        {
            return activeMarketCategory;
        }

        // Changing category clears every market filter button first, so filters from the previous
        // category do not carry over into the refreshed list.
        set
        {
            activeMarketCategory = value;

            FilterMarketButton.ResetAllButtonsAndClearFilters();
            DataDelegate.Update();
            Instance.UpdateMarketListColours();
        }
    }

    /// <summary>
    /// Items queued for purchase. Being a HashSet, adding the same item twice leaves one entry. It
    /// is shared static state and is emptied after a transmission.
    /// </summary>
    static HashSet<ArtifactGameModel> orderedMarketItems = new HashSet<ArtifactGameModel>();

    public static HashSet<ArtifactGameModel> OrderedMarketItems
    {
        get
        {
            return orderedMarketItems;
        }
    }

    /// <summary>
    /// Queueing is ignored while a transmission runs. This keeps the set unchanged while
    /// DoOrderTransmission loops over it.
    /// </summary>
    public static void AddItemToMarketOrder(ArtifactGameModel item)
    {
        if (IsTransmittingOrder)
        {
            return;
        }

        orderedMarketItems.Add(item);
        DataDelegate.Update();

        Instance.UpdateMarketListColours();
    }

    /// <summary>
    /// Like adding, removal is ignored during a transmission. Removing an item that is not queued
    /// changes nothing, but still refreshes the views.
    /// </summary>
    public static void RemoveItemFromMarketOrder(ArtifactGameModel item)
    {
        if (IsTransmittingOrder)
        {
            return;
        }

        orderedMarketItems.Remove(item);
        DataDelegate.Update();

        Instance.UpdateMarketListColours();
    }

    static ArtifactGameModel activeMarketItem = null;

    public static ArtifactGameModel ActiveMarketItem
    {
        set
        {
            activeMarketItem = value;
            DataDelegate.Update();
        }

        get
        {
            return activeMarketItem;
        }
    }

    /// <summary>
    /// Dead character shown in the cloning view. CloneDeadnaut reads it to decide what to clone.
    /// </summary>
    private static AgentGameModel activeDeadCharacter = null;

    public static AgentGameModel ActiveDeadCharacter
    {
        get
        {
            return activeDeadCharacter;
        }

        set
        {
            activeDeadCharacter = value;

            // A non-null character loads its portrait and shows the ECG. Null resets the portrait
            // to the default and sets both ECG values to zero.
            if (activeDeadCharacter != null)
            {
                string filename;
                Vector4 imageEditData = new Vector4(1, 1, 0, 0);
                // The stored portrait name is split into the file to load and the image edit data
                // that is applied to the portrait control.
                CharacterGenerationGameState.ParsePortraitFilename((activeDeadCharacter as DeadnautAgentGameModel).PortraitFileName, out filename, out imageEditData);

                Texture2D portrait;
                // If the user resource cannot be loaded, the cached default portrait is shown
                // instead.
                if (!UserResourcesManager.LoadResource(filename, out portrait))
                {
                    portrait = Instance.deadCharacterDefaultPortrait;
                }

                Instance.deadCharacterPortraitControl.LoadImage(portrait);
                Instance.deadCharacterPortraitControl.SetImageEditData(imageEditData);

                // Health is set to 0 out of a maximum of 100 before the ECG object is activated.
                Instance.deadCharacterECG.Health = 0;
                Instance.deadCharacterECG.MaximumHealth = 100;

                Instance.deadCharacterECG.gameObject.SetActive(true);
            }
            else
            {
                Instance.deadCharacterECG.Health = 0;
                Instance.deadCharacterECG.MaximumHealth = 0;

                Instance.deadCharacterPortraitControl.LoadImage(Instance.deadCharacterDefaultPortrait);
            }

            DataDelegate.Update();
        }
    }

    public static void UpdateDataDelegate()
    {
        DataDelegate.Update();
    }

    /// <summary>
    /// Runs once at start-up. It builds the category lookup, gives both market containers a
    /// comparer and starts the four polling coroutines.
    /// </summary>
    protected override void OnWorldControlDataDelegateStart()
    {
        CreateViewControlDictionary();

        // The containers hold MarketItem wrappers. Two wrappers count as the same entry when their
        // wrapped Item values are equal under ==.
        marketItemsContainer.SetObjectComparer((x, y) => { return (((x as LibraryDataDelegate.MarketItem).Item) == ((y as LibraryDataDelegate.MarketItem).Item)); });
        orderedItemsContainer.SetObjectComparer((x, y) => { return (((x as LibraryDataDelegate.MarketItem).Item) == ((y as LibraryDataDelegate.MarketItem).Item)); });

        StartCoroutine(UpdateMarketListBox());
        StartCoroutine(UpdateSignalBar());
        StartCoroutine(AnimateCurrentLocationTexture());
        StartCoroutine(CheckLocationScreen());

        deadCharacterECG.gameObject.SetActive(false);
        // Caches whatever portrait the control shows at start. The ActiveDeadCharacter setter uses
        // it as its fallback image.
        deadCharacterDefaultPortrait = deadCharacterPortraitControl.Portrait;
    }

    /// <summary>
    /// Every half second, looks at the first known location and shows the online screen when it has
    /// a ship name, or the standby screen when it does not.
    /// </summary>
    private IEnumerator CheckLocationScreen()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.5f);
        // Remembers which screen is showing, so the screens swap and the distortion spike plays
        // only when the state changes. Because it starts true, the first non-null ship name
        // switches to online.
        bool standbyVisible = true;

        while (true)
        {
            if (DomainGameEntity.CurrentDomain != null && DomainGameEntity.CurrentDomain.KnowledgeManager != null)
            {
                List<LocationMirror> locations = DomainGameEntity.CurrentDomain.KnowledgeManager.GetLocationKnowledge();

                if (locations != null && locations.Count > 0)
                {
                    // Only the first entry of the location list is checked. An empty or null list
                    // leaves the screens as they are.
                    if (locations[0].ShipName != null && standbyVisible)
                    {
                        standbyVisible = false;
                        locationStandbyScreen.gameObject.SetActive(false);
                        libraryDistortionOverlay.DoQuickSpike();
                        locationOnlineScreen.gameObject.SetActive(true);
                    }
                    else if (locations[0].ShipName == null && !standbyVisible)
                    {
                        standbyVisible = true;
                        locationStandbyScreen.gameObject.SetActive(true);
                        libraryDistortionOverlay.DoQuickSpike();
                        locationOnlineScreen.gameObject.SetActive(false);
                    }
                }
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Pulses the current-location marker's _Alpha every frame. This coroutine ends at once if
    /// there is no marker.
    /// </summary>
    private IEnumerator AnimateCurrentLocationTexture()
    {
        if (starMapCurrentLocation == null)
        {
            yield break;
        }

        float velocity = 0.0f;

        float startAlpha = 1.2f;
        float alpha = startAlpha;
        // The first target, 0.75, is used only once. After reaching it the target becomes 1.2, and
        // from then on the alpha swings between 1.2 and 0.4.
        float target = 0.75f;

        bool alphaUp = false;

        while (true)
        {
            alpha = Mathf.SmoothDamp(alpha, target, ref velocity, 0.35f);

            // A target counts as reached within 0.005. alphaUp records which end was last aimed
            // at, so the target flips to the other end.
            if (Mathf.Abs(alpha - target) <= 0.005f)
            {
                if (alphaUp)
                {
                    alphaUp = false;
                    target = 0.4f;
                }
                else
                {
                    alphaUp = true;
                    target = startAlpha;
                }
            }

            // The damped value is written to the marker's material every frame.
            starMapCurrentLocation.ApplyPerMaterialProperty("_Alpha", alpha);

            yield return null;
        }
    }

    /// <summary>
    /// Sets a new random target for the signal bar every 1.5 to 3.5 seconds. While
    /// MidMissionGameState is active the target is between 0.65 and 0.9. Otherwise it is between
    /// 0.025 and 0.075, which shows a weak signal.
    /// </summary>
    private IEnumerator UpdateSignalBar()
    {
        while (true)
        {
            if (GameStateManager.IsGameStateActive<MidMissionGameState>())
            {
                signalBar.SetTargetValue(UnityEngine.Random.Range(0.65f, 0.9f));
            }
            else
            {
                signalBar.SetTargetValue(UnityEngine.Random.Range(0.025f, 0.075f));
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3.5f));
        }
    }

    /// <summary>
    /// Repaints the market list colours every 0.1 seconds, so rows created by later data refreshes
    /// also get their colour.
    /// </summary>
    private IEnumerator UpdateMarketListBox()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            UpdateMarketListColours();
            yield return wfs;
        }
    }

    /// <summary>
    /// Empties the order unless a transmission is running, then refreshes the views and the list
    /// colours.
    /// </summary>
    public static void ClearOrderList()
    {
        if (IsTransmittingOrder)
        {
            return;
        }

        orderedMarketItems.Clear();
        DataDelegate.Update();

        Instance.UpdateMarketListColours();
    }

    /// <summary>
    /// Starts a transmission only when none is running and at least one item is queued. An empty
    /// order does nothing.
    /// </summary>
    public static void TransmitOrder()
    {
        if (IsTransmittingOrder)
        {
            return;
        }

        if (orderedMarketItems.Count > 0)
        {
            Instance.StartCoroutine(Instance.DoOrderTransmission());
        }
    }

    /// <summary>
    /// True from the first step of DoOrderTransmission until its final line.
    /// </summary>
    public static bool IsTransmittingOrder
    {
        get
        {
            return Instance.transmittingOrder;
        }
    }

    private bool transmittingOrder = false;

    /// <summary>
    /// Disables the listed controls, plays the progress stages, buys every queued item, clears the
    /// order, powers down and re-enables the controls.
    /// </summary>
    private IEnumerator DoOrderTransmission()
    {
        transmittingOrder = true;

        foreach (ViewControl controlToDisable in transmitControlsToDisable)
        {
            controlToDisable.collider.enabled = false;
        }

        // Each stage runs only while WorldCameraRotation is still 2. If it changes between stages,
        // the remaining stages are skipped and the purchase happens straight away.
        if (CameraManager.WorldCameraRotation == 2)
        {
            transmitLabel.Text = "Compressing stream...";
            transmitBar.SetTargetValue(0.25f);
            yield return new WaitForSeconds(1.0f);

            if (CameraManager.WorldCameraRotation == 2)
            {
                transmitLabel.Text = "Sending to Earth...";
                transmitBar.SetTargetValue(0.5f);
                yield return new WaitForSeconds(2.0f);

                if (CameraManager.WorldCameraRotation == 2)
                {
                    transmitLabel.Text = "Awaiting response...";
                    yield return new WaitForSeconds(3.0f);

                    if (CameraManager.WorldCameraRotation == 2)
                    {
                        transmitLabel.Text = "Decompressing stream...";
                        transmitBar.SetTargetValue(0.8f);
                        yield return new WaitForSeconds(1.0f);

                        if (CameraManager.WorldCameraRotation == 2)
                        {
                            transmitLabel.Text = "Upgrading fabricator...";
                            transmitBar.SetTargetValue(1.00f);
                            yield return new WaitForSeconds(2.5f);
                        }
                    }
                }
            }
        }

        // Every queued item is bought through the knowledge manager before the order is cleared.
        var kManager = DomainGameEntity.CurrentDomain.KnowledgeManager;

        foreach (ArtifactGameModel item in orderedMarketItems)
        {
            kManager.PurchaseItem(item);
        }

        // The order is cleared before the power-down wait, and transmittingOrder stays true until
        // the end. This means no new order can be built during the 2.5 second power-down.
        orderedMarketItems.Clear();
        DataDelegate.Update();

        UpdateMarketListColours();

        transmitLabel.Text = "Powering down transmitter...";
        transmitBar.SetTargetValue(0);
        yield return new WaitForSeconds(2.5f);

        transmitLabel.Text = "Transmission progress";

        // Gives click colliders back to the controls that were disabled at the start.
        foreach (ViewControl controlToDisable in transmitControlsToDisable)
        {
            controlToDisable.collider.enabled = true;
        }

        transmittingOrder = false;
    }

    /// <summary>
    /// True when the available knowledge still covers the clone cost after paying for everything in
    /// the order. For example, 100 available, an order costing 30 + 20 and a clone cost of 40
    /// leaves 10, which is true. A clone cost of 60 leaves −10, which is false. An empty order adds
    /// 0.
    /// </summary>
    public static bool CanAffordCloning()
    {
        if (DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable - OrderedMarketItems.Sum(x => x.Cost) - KnowledgeManager.CloneCost < 0)
        {
            return false;
        }

        return true;
    }

    public static bool IsCloning
    {
        get
        {
            return Instance.isCloning;
        }
    }

    private bool isCloning = false;

    /// <summary>
    /// Starts cloning only during MidMissionGameState, when no clone is already in progress, a dead
    /// character is selected and CanAffordCloning passes. If any check fails, it returns quietly.
    /// </summary>
    public static void CloneDeadnaut()
    {
        if (!GameStateManager.IsGameStateActive<MidMissionGameState>())
        {
            return;
        }

        if (IsCloning)
        {
            return;
        }

        if (ActiveDeadCharacter == null)
        {
            return;
        }

        if (!ActiveDeadCharacter.IsDead)
        {
            return;
        }

        if (!CanAffordCloning())
        {
            return;
        }

        Instance.StartCoroutine(Instance.DoCloningProcess());
    }

    /// <summary>
    /// Applies the knowledge manager's Mutate to the selected deadnaut. It then builds a new entity
    /// for it under the current sector, docks that entity on the matching card and keeps the entity
    /// inactive.
    /// </summary>
    private IEnumerator DoCloningProcess()
    {
        isCloning = true;

        DomainGameEntity.CurrentDomain.KnowledgeManager.Mutate(ActiveDeadCharacter as DeadnautAgentGameModel);

        // The new entity is created at the origin with no extra settings and then parented to the
        // current sector's transform.
        DeadnautAgentGameEntity entity = EntityManager.GetNewGameEntityForWorld<DeadnautAgentGameEntity>(null, Vector3.zero, null, null);
        entity.transform.parent = SectorGameEntity.CurrentSector.transform;
        DeadnautAgentGameModel model = (ActiveDeadCharacter as DeadnautAgentGameModel);

        entity.GenerateDeadnaut(model);
        entity.RefreshPowerState(false);

        CardViewControl cardControl = CardViewControl.GetCardViewControlForDeadnautModel(model);

        // Every cloned model must have a card. If none is found, this throws.
        if (cardControl == null)
        {
            throw new Exception("Could not find card for deadnaut model!");
        }

        cardControl.SetDockedGameObject(entity.gameObject);
        entity.gameObject.SetActive(false);

        // If the cards are currently flipped, the card state is set to true to match them.
        if (CardViewControl.AreCardsFlipped())
        {
            cardControl.SetCardState(true);
        }

        // isCloning is cleared one frame after cloning starts, which blocks a second clone request
        // in the same frame.
        yield return null;
        isCloning = false;
    }

    /// <summary>
    /// Colours each market row by its state: yellow for Ordered, gray for Purchased, white for
    /// Available. Any other state keeps its current colour.
    /// </summary>
    private void UpdateMarketListColours()
    {
        if (marketItemsContainer != null)
        {
            foreach (var pair in marketItemsContainer.ControlsToObjects)
            {
                ViewControl control = pair.Key;
                LibraryDataDelegate.MarketItem item = (pair.Value as LibraryDataDelegate.MarketItem);

                if (item.MarketItemType == LibraryDataDelegate.MarketItem.MarketItemTypes.Ordered)
                {
                    control.ApplyPerMaterialProperty("_FaceColor", Color.yellow);
                }
                else if (item.MarketItemType == LibraryDataDelegate.MarketItem.MarketItemTypes.Purchased)
                {
                    control.ApplyPerMaterialProperty("_FaceColor", Color.gray);
                }
                else if (item.MarketItemType == LibraryDataDelegate.MarketItem.MarketItemTypes.Available)
                {
                    control.ApplyPerMaterialProperty("_FaceColor", Color.white);
                }
            }
        }
    }

    /// <summary>
    /// Places every waypoint marker at random, labels it with its coordinates, hides it and sorts
    /// the markers left to right. It then selects waypoint 0 and moves the current-location marker
    /// there.
    /// </summary>
    private void InitialiseWaypoints()
    {
        if (waypointsInitialised)
        {
            return;
        }

        // A fresh layout starts with nothing revealed. RevealNextWaypoint relies on this when it
        // calls this method for a new campaign.
        revealedWaypoints = 0;

        List<Vector2> locations = new List<Vector2>();

        for (int i = 0; i < starMapWaypoints.Length; i++)
        {
            Vector2 location = new Vector2();

            // Rejection sampling: a point is redrawn until it is at least 0.6 away from every
            // point already placed.
            while (true)
            {
                location.x = UnityEngine.Random.Range(-0.425f, 2.45f);
                location.y = UnityEngine.Random.Range(0.425f, -0.575f);

                bool breakout = true;

                for (int j = 0; j < locations.Count; j++)
                {
                    if (Vector2.Distance(locations[j], location) < 0.6f)
                    {
                        breakout = false;
                        break;
                    }
                }

                if (breakout)
                {
                    break;
                }
            }

            Vector3 randomPosition = new Vector3(location.x, location.y, 0);

            // The label holds x × 100 and y × 50, each on its own line in the format 000.00. For
            // example, x = 1.234 gives 123.40, and y = −0.3 gives −015.00.
            starMapWaypoints[i].GetComponentsInChildren<LabelViewControl>(true)[0].Text = String.Format("{0}\n{1}", (randomPosition.x * 100).ToString("000.00"), (randomPosition.y * 50).ToString("000.00")); ;
            starMapWaypoints[i].transform.localPosition = randomPosition;
            starMapWaypoints[i].gameObject.SetActive(false);

            locations.Add(randomPosition);
        }

        // Markers are sorted by world x, so waypoint index 0 is the leftmost and the route reads
        // left to right.
        starMapWaypoints = starMapWaypoints.OrderBy(x => x.transform.position.x).ToArray();

        // After the sort, each marker's click handler gets its new index.
        for (int i = 0; i < starMapWaypoints.Length; i++)
        {
            starMapWaypoints[i].GetComponent<CampaignWaypointClick>().SetWaypointIndex(i);
        }

        // The flag is set before ActiveMissionIndex is assigned. That setter moves the selector
        // and refreshes the data.
        waypointsInitialised = true;
        ActiveMissionIndex = 0;

        UpdateCurrentStarMapLocation(ActiveMissionIndex);
    }

    /// <summary>
    /// Moves the current-location marker onto the given waypoint, shifted 0.01 against the marker's
    /// forward axis so the two sit at slightly different depths.
    /// </summary>
    public static void UpdateCurrentStarMapLocation(int waypointIndex)
    {
        Vector3 waypointLocation = Instance.starMapWaypoints[waypointIndex].transform.position;
        waypointLocation = waypointLocation - (Instance.starMapCurrentLocation.transform.forward * 0.01f);
        Instance.starMapCurrentLocation.transform.position = waypointLocation;
    }

    /// <summary>
    /// Number of waypoints revealed so far. UpdateStarMapWithDataString sets it from the campaign's
    /// mission index.
    /// </summary>
    private int revealedWaypoints = 0;

    /// <summary>
    /// Shows the next hidden waypoint, up to a maximum of 4.
    /// </summary>
    public static void RevealNextWaypoint()
    {
        if (Instance.revealedWaypoints == 4)
        {
            return;
        }

        // Makes sure a layout exists first. If none exists, this call resets the count to 0, so
        // the first waypoint is the one revealed.
        Instance.InitialiseWaypoints();

        Instance.starMapWaypoints[Instance.revealedWaypoints].gameObject.SetActive(true);
        Instance.revealedWaypoints++;
    }

    /// <summary>
    /// Returns the same coordinates as the label, on one line and separated by a comma. For
    /// example, "123.40, -015.00".
    /// </summary>
    public static string GetCoordinatesForWaypoint(int waypoint)
    {
        Vector3 point = Instance.starMapWaypoints[waypoint].transform.localPosition;
        return String.Format("{0}, {1}", (point.x * 100).ToString("000.00"), (point.y * 50).ToString("000.00"));
    }

    /// <summary>
    /// Rebuilds the category lookup while editing, outside play mode, so view activation follows
    /// changes in the inspector.
    /// </summary>
    protected override void OnUserInterfaceObjectValidate()
    {
        if (!Application.isPlaying)
        {
            CreateViewControlDictionary();
            SetCurrentCategory(currentCategory);
        }
    }

    /// <summary>
    /// Builds or clears the category lookup from the categories array and then activates only the
    /// Campaign view. This runs when play starts and whenever the object is validated in the
    /// editor.
    /// </summary>
    private void CreateViewControlDictionary()
    {
        if (categoryViewControls == null)
        {
            categoryViewControls = new Dictionary<Categories, ViewControl>(EnumComparer<Categories>.Comparer);
        }
        else
        {
            categoryViewControls.Clear();
        }

        if (categories != null)
        {
            foreach (CategoryLink link in categories)
            {
                // The first entry for a category wins. Later duplicates and links with a null view
                // are skipped.
                if (!categoryViewControls.ContainsKey(link.ID))
                {
                    if (link.ViewControl != null)
                    {
                        categoryViewControls.Add(link.ID, link.ViewControl);
                    }
                }
            }

            foreach (var pair in categoryViewControls)
            {
                if (pair.Key == Categories.Campaign)
                {
                    pair.Value.gameObject.SetActive(true);
                }
                else
                {
                    pair.Value.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Simulates a press on the campaign library button, unless Campaign is already the current
    /// category.
    /// </summary>
    public static void SwitchToCampaignView()
    {
        if (Instance.currentCategory != Categories.Campaign)
        {
            Instance.campaignLibraryButton.SendButtonDown();
        }
    }

    /// <summary>
    /// Hides the current category's view and shows the requested one, then refreshes the data and
    /// plays a distortion spike. Nothing changes if the lookup is not built yet or the category is
    /// already current.
    /// </summary>
    public static void SetCurrentCategory(Categories category)
    {
        var viewControls = Instance.categoryViewControls;
        var currentCategory = Instance.currentCategory;

        if (viewControls == null)
        {
            return;
        }

        if (category == currentCategory)
        {
            return;
        }

        // Both categories must have a view registered. Otherwise the call is ignored and
        // currentCategory stays as it was.
        if (viewControls.ContainsKey(currentCategory) && viewControls.ContainsKey(category))
        {
            viewControls[currentCategory].gameObject.SetActive(false);
            viewControls[category].gameObject.SetActive(true);

            Instance.currentCategory = category;
            UpdateDataDelegate();

            Instance.libraryDistortionOverlay.DoQuickSpike();
        }
    }

    /// <summary>
    /// Fills in the base class's settings through the ref parameters: a 0.2 update rate, setup
    /// after UniverseGameState, and suspension for the game over, game win and main menu states.
    /// </summary>
    public override void ConfigureDelegate(ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState)
    {
        updateRate = 0.2f;
        initialiseAfterGameState = typeof(UniverseGameState);
        suspendOnGameState = new Type[] { typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState) };
    }

    /// <summary>
    /// Turns the map into "z,w|x,y,label|x,y,label…". Here z and w come from the _Scaling offset
    /// and each later element is a waypoint's local position and label text. Numbers use the
    /// invariant culture, so the string reads back the same under any locale.
    /// </summary>
    public static string GetSerialisedStarMapData()
    {
        StringBuilder starMapData = new StringBuilder(128);
        Vector4 scalingVector = Instance.starMapMaterial.GetVector("_Scaling");
        starMapData.AppendFormat(CultureInfo.InvariantCulture, "{0},{1}", scalingVector.z, scalingVector.w);

        // Waypoints are written in their current array order, which is the order
        // UpdateStarMapWithDataString assigns them back in.
        foreach (TextureViewControl starMapWaypoint in Instance.starMapWaypoints)
        {
            LabelViewControl label = starMapWaypoint.GetComponentsInChildren<LabelViewControl>(true)[0];

            /* vec2 position, string label */
            starMapData.AppendFormat(CultureInfo.InvariantCulture, "|{0},{1},{2}", starMapWaypoint.transform.localPosition.x, starMapWaypoint.transform.localPosition.y, label.Text);
        }

        return starMapData.ToString();
    }

    /// <summary>
    /// Round-trip check: saves the current map, generates a new random one and then restores the
    /// saved string over it.
    /// </summary>
    public static void TestStarMapLoad()
    {
        string data = GetSerialisedStarMapData();

        activeMissionIndex = 0;
        Instance.waypointsInitialised = false;
        Instance.RandomiseCampaignStarMapOffset();
        Instance.InitialiseWaypoints();
        Instance.UpdateStarMapWithDataString(data);
    }

    /// <summary>
    /// Clears all static selections by writing their backing fields directly, which skips the
    /// setters' refreshes. It then switches to the Campaign view and either generates a new star
    /// map or rebuilds one from saved data.
    /// </summary>
    public static void ResetLibraryForNewCampaign(string starMapData = null)
    {
        activeMarketCategory = ArtifactTemplateManager.EquipTypes.SUIT;
        activeMarketItem = null;
        activeLocationIndex = 0;
        activeCrewMember = null;
        activeDeadCharacter = null;
        activeMissionIndex = 0;
        activeThreatIndex = 0;
        activeCrewListIndex = 0;

        SwitchToCampaignView();

        // With no saved data, a new layout is generated, the first waypoint is revealed and the
        // serialised map is stored as game state data under "starMapData".
        if (starMapData == null)
        {
            Instance.waypointsInitialised = false;
            Instance.RandomiseCampaignStarMapOffset();
            Instance.InitialiseWaypoints();
            RevealNextWaypoint();

            /* Set game state */
            DomainGameEntity.SetGameStateData("starMapData", GetSerialisedStarMapData());
        }
        else
        {
            // Saved data restores the stored layout and reveals waypoints up to the campaign's
            // current mission.
            Instance.UpdateStarMapWithDataString(starMapData);
        }

        // Activates only the Campaign view, whatever category view was left open before.
        if (Instance.categoryViewControls != null && Instance.categoryViewControls.Count > 0)
        {
            foreach (var pair in Instance.categoryViewControls)
            {
                if (pair.Key == Categories.Campaign)
                {
                    pair.Value.gameObject.SetActive(true);
                }
                else
                {
                    pair.Value.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Parses a string from GetSerialisedStarMapData. The offset is restored to the material, then
    /// each waypoint's position, label, index and visibility are restored, and the selection and
    /// current-location marker are set.
    /// </summary>
    private void UpdateStarMapWithDataString(string starMapData)
    {
        // Empty pieces are dropped. Element 0 holds the offset and each element after it holds one
        // waypoint in saved order.
        string[] starMapDataElements = starMapData.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        Vector4 scalingVector = Instance.starMapMaterial.GetVector("_Scaling");
        scalingVector.z = Convert.ToSingle(starMapDataElements[0].Split(',')[0], CultureInfo.InvariantCulture);
        scalingVector.w = Convert.ToSingle(starMapDataElements[0].Split(',')[1], CultureInfo.InvariantCulture);
        Instance.starMapMaterial.SetVector("_Scaling", scalingVector);

        // Waypoints up to the current mission are revealed. For example, mission index 2 reveals
        // waypoints 0, 1 and 2.
        Instance.revealedWaypoints = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex + 1;

        for (int i = 1; i < starMapDataElements.Length; i++)
        {
            string waypointData = starMapDataElements[i];
            TextureViewControl starMapWaypoint = Instance.starMapWaypoints[i - 1];

            LabelViewControl label = starMapWaypoint.GetComponentsInChildren<LabelViewControl>(true)[0];

            Vector3 positionVector = Vector3.zero;
            // Position is read from the first two comma fields, parsed with the invariant culture
            // to match how they were written.
            positionVector.x = Convert.ToSingle(waypointData.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture);
            positionVector.y = Convert.ToSingle(waypointData.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture);
            starMapWaypoint.transform.localPosition = positionVector;

            label.Text = waypointData.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[2];

            starMapWaypoint.GetComponent<CampaignWaypointClick>().SetWaypointIndex(i - 1);

            // Waypoints beyond the revealed count are hidden, so a fresh map and a restored one
            // show the same number.
            if (i - 1 < Instance.revealedWaypoints)
            {
                starMapWaypoint.gameObject.SetActive(true);
            }
            else
            {
                starMapWaypoint.gameObject.SetActive(false);
            }
        }

        // Selects the last revealed waypoint. With mission index 2, the selection is waypoint 2,
        // and the marker line below places the current location on waypoint 1.
        ActiveMissionIndex = Instance.revealedWaypoints-1;
        // Clamped so that mission index 0 places the marker on waypoint 0 rather than at index −1.
        UpdateCurrentStarMapLocation(Math.Max(0, DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex - 1));

        // Marked as initialised, so a later RevealNextWaypoint does not randomise over the
        // restored layout.
        Instance.waypointsInitialised = true;
    }

    /// <summary>
    /// Shifts the star map texture by writing random values from 0 to 0.75 into the z and w of
    /// _Scaling. The x and y values are kept, and nothing happens when no material is set.
    /// </summary>
    public void RandomiseCampaignStarMapOffset()
    {
        if (Instance.starMapMaterial == null)
        {
            return;
        }

        Vector4 scalingVector = Instance.starMapMaterial.GetVector("_Scaling");
        scalingVector.z = UnityEngine.Random.Range(0, 0.75f);
        scalingVector.w = UnityEngine.Random.Range(0, 0.75f);
        Instance.starMapMaterial.SetVector("_Scaling", scalingVector);
    }
}
