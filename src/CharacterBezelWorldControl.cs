/*
 * Drives the character equipment screen: it tracks which equip slot, stim sub-slot and item are
 * selected, equips and unequips items on the selected agent entity, tints the slot textures and
 * the available-items list to show compatibility, and animates switching between character panels.
 * Selection state is static, so the static entry points share one current slot, sub-slot and item,
 * and read scene references through Instance. SetCurrentEquipSlot resolves the slot's item and
 * passes it to UpdateDescriptionWithItem, and the equip and unequip calls act on the slot stored
 * there. A repeating coroutine re-tints the item list every 0.1 seconds, and SetPanelMode starts a
 * bolt-and-panel coroutine that blocks further switches until it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CharacterBezelWorldControl : WorldControlDataDelegate<CharacterBezelWorldControl, CharacterDataDelegate>
{
	[SerializeField]
	TextureViewControl shieldSlotsTexture;

	[SerializeField]
	TextureViewControl techSlotsTexture;

	[SerializeField]
	TextureViewControl sensorSlotsTexture;

	[SerializeField]
	TextureViewControl weaponSlotsTexture;

	/// <summary>
	/// Keys that map each entry of the inspector-assigned panels array to its GameObject in
	/// panelDictionary.
	/// </summary>
	public enum CharacterPanelModes
	{
		PhysicalMental,
		Relationships,
		AttackStats,
		DefenseStats,
	}

	/// <summary>
	/// Serializable so each mode-to-object pair can be set in the inspector.
	/// </summary>
	[System.Serializable]
	class Panel
	{
		[SerializeField]
		CharacterPanelModes panelMode;
		public CharacterPanelModes PanelMode { get { return panelMode; } }

		[SerializeField]
		GameObject panelObject;
		public GameObject PanelObject { get { return panelObject; } }
	}

	/// <summary>
	/// Shared by every static method; the equip and unequip calls act on whichever slot this holds.
	/// </summary>
	static ArtifactTemplateManager.EquipTypes currentEquipSlot = ArtifactTemplateManager.EquipTypes.SUIT;
	/// <summary>
	/// Written only when a STIM slot is chosen, so after a switch to another slot it keeps the last
	/// stim index; -1 means no stim slot has been chosen yet.
	/// </summary>
	static int currentEquipSubSlot = -1;

	/// <summary>
	/// Starts at PhysicalMental, the enum's default value, so that panel is treated as showing
	/// before any switch.
	/// </summary>
	CharacterPanelModes currentPanelMode;
	/// <summary>
	/// Only UpdateDescriptionWithItem assigns this, which is what lets that method skip work when
	/// the item is unchanged.
	/// </summary>
	static ArtifactGameModel currentItem;

	public static ArtifactGameModel CurrentEquipItem { get { return currentItem; } }
	public static ArtifactTemplateManager.EquipTypes CurrentEquipSlot { get { return currentEquipSlot; } }

	/// <summary>
	/// The slot is stored even when no agent is selected, but the item and the slot tinting are
	/// then left as they were.
	/// </summary>
	public static void SetCurrentEquipSlot(ArtifactTemplateManager.EquipTypes equipSlot, int subSlot) {
		currentEquipSlot = equipSlot;
		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut != null) {
            DeadnautAgentGameModel deadnautModel = deadnaut.GetGameModel<DeadnautAgentGameModel>();
			ArtifactGameModel selectedItem = null;
			// Stim slots are indexed by subSlot; every other slot is looked up by type, so an
			// empty slot leaves selectedItem null and clears the equipment camera.
			if (equipSlot == ArtifactTemplateManager.EquipTypes.STIM) {
				selectedItem = deadnautModel.EquippedStimItems[subSlot];
				currentEquipSubSlot = subSlot;
			}
			else if (deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedItems.ContainsKey(equipSlot)){
				selectedItem = deadnautModel.EquippedItems[equipSlot];
			}
            if (selectedItem == null)
            {
                EquipmentCamera.ClearActiveEquipment();
            }
            UpdateDescriptionWithItem(selectedItem);
		}
		DataDelegate.Update();
		Instance.UpdateContainer();
	}

	/// <summary>
	/// Re-reads the stored slot, so an item equipped or removed since the last selection shows up;
	/// the second UpdateDescriptionWithItem returns at once, because SetCurrentEquipSlot has
	/// already made the item current.
	/// </summary>
	public static void UpdateEquipmentView()
	{
		SetCurrentEquipSlot(CurrentEquipSlot, currentEquipSubSlot);
		EquipmentCamera.SetActiveEquipmentBasedOnArtifact(CurrentEquipItem);
		UpdateDescriptionWithItem(CurrentEquipItem);
	}

	/// <summary>
	/// Returns early when the item is already current, so the slot textures are only restyled on a
	/// change. SetCurrentEquipSlot sets currentItem through this, so a slot whose item differs
	/// (or is empty) gets the restyle below.
	/// </summary>
	public static void UpdateDescriptionWithItem(ArtifactGameModel item) {

		if (currentItem == item)
			return;
        currentItem = item;
        DataDelegate.Update();

        // The four queues stay open while every texture is reset and then possibly highlighted,
        // and all are closed after, so each texture takes its final values from one begin/end
        // pair.
        Instance.weaponSlotsTexture.BeginMaterialPropertyQueue();
        Instance.sensorSlotsTexture.BeginMaterialPropertyQueue();
        Instance.techSlotsTexture.BeginMaterialPropertyQueue();
        Instance.shieldSlotsTexture.BeginMaterialPropertyQueue();

        // Resets every slot texture to white at 0.75 alpha before any highlight, so slots used
        // only by the previous item go back to neutral.
        Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);
        Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);
        Instance.techSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.techSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);
        Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Alpha", 0.75f);
        Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Color", Color.white);
        // A null item leaves all four textures in the neutral state set above.
        if (item != null)
		{
			Dictionary<ArtifactTemplateManager.AttachmentTypes, int> itemSlots = item.GetAttachPointsRequired();

            // A slot is highlighted only when its count is above zero. For example, required
            // points {WEAPONS: 2, TECH: 0} make only the weapon texture cyan at full alpha, and
            // tech stays white at 0.75.
            if (itemSlots.ContainsKey(ArtifactTemplateManager.AttachmentTypes.DEFENSE) && itemSlots[ArtifactTemplateManager.AttachmentTypes.DEFENSE] > 0)
            {
                Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.shieldSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }

            if (itemSlots.ContainsKey(ArtifactTemplateManager.AttachmentTypes.SENSORS) && itemSlots[ArtifactTemplateManager.AttachmentTypes.SENSORS] > 0)
            {
                Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.sensorSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }    

            if (itemSlots.ContainsKey(ArtifactTemplateManager.AttachmentTypes.TECH) && itemSlots[ArtifactTemplateManager.AttachmentTypes.TECH] > 0)
            {
                Instance.techSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.techSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }   

            if (itemSlots.ContainsKey(ArtifactTemplateManager.AttachmentTypes.WEAPONS)  && itemSlots[ArtifactTemplateManager.AttachmentTypes.WEAPONS] > 0)
            {
                Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Alpha", 1f);
                Instance.weaponSlotsTexture.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
            }   
		}

		Instance.weaponSlotsTexture.EndMaterialPropertyQueue();
        Instance.sensorSlotsTexture.EndMaterialPropertyQueue();
        Instance.techSlotsTexture.EndMaterialPropertyQueue();
        Instance.shieldSlotsTexture.EndMaterialPropertyQueue();
        Instance.UpdateContainer();
	}

	/// <summary>
	/// Does nothing to the agent when CanEquip refuses, though the container is still re-tinted.
	/// </summary>
	public static void EquipItemForSelectedDeadnaut(ArtifactGameModel item) {
		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut != null) {
			if (!CanEquip(item,CurrentEquipSlot))
				return;
			// Clears the current occupant of the slot (or stim sub-slot) first, so the new item
			// replaces it rather than sitting beside it.
			UnequipItemAtSlotForSelectedDeadnaut(CurrentEquipSlot, currentEquipSubSlot);

			// Stim items need the stored sub-slot index; other slots are identified by type alone.
			if (CurrentEquipSlot == ArtifactTemplateManager.EquipTypes.STIM) {
				deadnaut.EquipItem(CurrentEquipSlot, item, currentEquipSubSlot);
			}
			else {
				deadnaut.EquipItem(CurrentEquipSlot, item);
			}
			DataDelegate.Update();
		}
        Instance.UpdateContainer();
	}

	public static void UnequipItemAtSlotForSelectedDeadnaut(ArtifactTemplateManager.EquipTypes equipSlot, int subSlot) {
		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut != null) {
			ArtifactGameModel unEquipItem;

			// TryGetValue leaves unEquipItem null when the slot has no entry, so an empty slot
			// leads to no unequip and no DataDelegate update.
			if (equipSlot == ArtifactTemplateManager.EquipTypes.STIM) {
				unEquipItem = deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedStimItems[subSlot];
			}
			else {
				deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedItems.TryGetValue(equipSlot, out unEquipItem);
			}

			if (unEquipItem != null) {
				deadnaut.UnEquipItem(unEquipItem);
				DataDelegate.Update();
			}
		}
        Instance.UpdateContainer();
    }

	/// <summary>
	/// Refusal cases: no agent is selected; a non-suit slot is chosen while no suit is equipped;
	/// the item is not in the agent's attachable set for CurrentEquipSlot.
	/// </summary>
	private static bool CanEquip(ArtifactGameModel item,ArtifactTemplateManager.EquipTypes slot)
	{
		var deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut == null)
			return false;		

		if (slot != ArtifactTemplateManager.EquipTypes.SUIT && deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
			return false;

		// Reads CurrentEquipSlot, not the slot argument, so callers should pass the current slot
		// to keep the two checks about the same slot.
		if (!deadnaut.GetKnownAttachableItemsForEquipSlot(CurrentEquipSlot, true).Contains(item))
			return false;

		return true;
	}

	/// <summary>
	/// Shows only the on-mission equip frame and hides the mid-mission frame and the
	/// available-items list.
	/// </summary>
	public static void ConfigureEquipScreenForMap() {
		Instance.equipItemFrameMidMission.gameObject.SetActive(false);
		Instance.availableItemsFrame.gameObject.SetActive(false);
		Instance.equipItemFrameOnMission.gameObject.SetActive(true);
		// auto select suit on load
		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut != null) {
			// Nothing is selected when no suit is equipped, so the slot state from earlier stays
			// as it was.
			ArtifactGameModel selectedItem = deadnaut.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
			if (selectedItem!=null){
				SetCurrentEquipSlot(ArtifactTemplateManager.EquipTypes.SUIT,0);
				EquipmentCamera.SetActiveEquipmentBasedOnArtifact(selectedItem);
	            UpdateEquipmentView();
			}
		}

		DataDelegate.Update();
	}

	/// <summary>
	/// The mirror of ConfigureEquipScreenForMap: shows the mid-mission frame and the
	/// available-items list and hides the on-mission frame.
	/// </summary>
	public static void ConfigureEquipScreenForMidMission()
	{
		Instance.equipItemFrameMidMission.gameObject.SetActive(true);
		Instance.availableItemsFrame.gameObject.SetActive(true);
		Instance.equipItemFrameOnMission.gameObject.SetActive(false);
        // auto select suit on load
        DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
        if (deadnaut != null)
        {
            ArtifactGameModel selectedItem = deadnaut.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
            if (selectedItem != null)
            {
                SetCurrentEquipSlot(ArtifactTemplateManager.EquipTypes.SUIT, 0);
                EquipmentCamera.SetActiveEquipmentBasedOnArtifact(selectedItem);
                UpdateEquipmentView();
            }
        }
        DataDelegate.Update();
	}

	/// <summary>
	/// Sets three values through ref parameters: refresh every 0.1 seconds, initialise after
	/// UniverseGameState, and suspend during game-over, win and main-menu states.
	/// </summary>
	public override void ConfigureDelegate( ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
	{
		updateRate = 0.1f;
		initialiseAfterGameState = typeof(UniverseGameState);	
		suspendOnGameState = new System.Type[]{typeof(GameOverGameState),typeof(GameWinGameState),typeof(MainMenuGameState)};
	}

	public override void OnPostDataDelegateInitialisation()
	{
		// Built once; Dictionary.Add throws if two entries in panels share a PanelMode.
		if (panelDictionary == null) {
			panelDictionary = new Dictionary<CharacterPanelModes,GameObject>(EnumComparer<CharacterPanelModes>.Comparer);
			foreach (var panel in panels) {
				panelDictionary.Add(panel.PanelMode,panel.PanelObject);
			}
		}

		// The tint loop is started only when a container is assigned, since UpdateContainer would
		// return at once without one.
		if (availableItemsContainer != null)
		{
			StartSelfEnablingCoroutine(UpdateAvailableItemsContainer());
		}
	}

	/// <summary>
	/// Loops until stopped, and reuses one WaitForSeconds object instead of creating a new one on
	/// every pass.
	/// </summary>
	private IEnumerator UpdateAvailableItemsContainer()
	{
		var wfs = new WaitForSeconds(0.1f);
		while (true)
		{
			UpdateContainer();
			yield return wfs;
		}
	}

	/// <summary>
	/// Outside MidMissionGameState this runs only when the debug map-equipping flag is on.
	/// </summary>
	private void UpdateContainer()
	{
		if (!GameStateManager.IsGameStateActive<MidMissionGameState>()
			&& !DebugManager.EnableMapEquipping)
			return;

		if (availableItemsContainer == null)
			return;
		DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		if (deadnaut == null)
			return;
		HashSet<ArtifactGameModel> validItems;
		// Matches the suit rule in CanEquip: with no suit equipped and a non-suit slot chosen, the
		// valid set is empty and every listed item turns gray.
		if (deadnaut.GetGameModel<DeadnautAgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] != null || CurrentEquipSlot == ArtifactTemplateManager.EquipTypes.SUIT)
		{
			validItems = deadnaut.GetKnownAttachableItemsForEquipSlot(CurrentEquipSlot, true);			
		}
		else
		{
			validItems = new HashSet<ArtifactGameModel>();
		}

		// Items the agent can attach to the current slot get a white face and the rest get gray.
		foreach (var view in availableItemsContainer.ControlsToObjects)
		{
			var control = view.Key;
			var item = view.Value as ArtifactGameModel;
			if (validItems.Contains(item))
			{
				control.ApplyPerMaterialProperty("_FaceColor", Color.white);
			}
			else
			{
				control.ApplyPerMaterialProperty("_FaceColor", Color.gray);
			}
		}
	}

	#region Animation Panels
	[SerializeField]
	GameObject equipItemFrameMidMission;

	[SerializeField]
	GameObject equipItemFrameOnMission;

	[SerializeField]
	GameObject availableItemsFrame;

	[SerializeField]
	ContainerViewControl availableItemsContainer;

	[SerializeField]
	Panel[] panels;

	[SerializeField]
	Transform frontPosition;
	[SerializeField]
	Transform backPosition;

	[SerializeField]
	Transform midPosition;

	[SerializeField]
	Transform downPosition;

	[SerializeField] Transform[] leftBolts;
	[SerializeField] Transform[] rightBolts;

	[SerializeField]
	AudioClip panelSwitchSoundClip;

	Dictionary<CharacterPanelModes,GameObject> panelDictionary;
	/// <summary>
	/// Ignored before the dictionary is built, while an animation runs, or when the mode is already
	/// current.
	/// </summary>
	public static void SetPanelMode(CharacterPanelModes mode)
	{
		if (Instance.panelDictionary == null)
			return;
		if (Instance.panelsAnimating)
			return;
		if (mode == Instance.currentPanelMode)
			return;

		// Hides every panel except the one showing, including any left active earlier; the
		// coroutine activates the new panel itself.
		foreach (var panel in Instance.panelDictionary) {
			if (panel.Key != Instance.currentPanelMode) {
				panel.Value.SetActive(false);
			}
		}

		GameObject currentPanel = Instance.panelDictionary[Instance.currentPanelMode];
		GameObject nextPanel = Instance.panelDictionary[mode];

		// The flag is set before the coroutine starts and cleared only at its end, so calls made
		// during the animation return early.
		Instance.panelsAnimating = true;
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.panelSwitchSoundClip,0.4f);
		Instance.StartCoroutine(Instance.DoPanelSwitchAnimation(currentPanel,nextPanel));

		// Set at once even though the animation is still running, so the next switch animates away
		// from this panel.
		Instance.currentPanelMode = mode;
	}

	GameObject lastSelectedGameObject;

	/// <summary>
	/// Returns true only on the first check after the selected object changes, so refreshes are
	/// driven by selection changes.
	/// </summary>
	public override bool DataDelegateUpdateRequired()
	{
		var update = false;
		if (lastSelectedGameObject != UserInterfaceManager.SelectedGameObject)
		{
			lastSelectedGameObject = UserInterfaceManager.SelectedGameObject;
			update = true;
		}
		return update;
	}

	bool panelsAnimating;
	public static bool ArePanelsAnimating { get { return Instance.panelsAnimating; } }

	/// <summary>
	/// Runs in four phases: bolts slide out, the old panel moves to the middle point and then down,
	/// the new panel moves from back to front, and the bolts slide back home.
	/// </summary>
	IEnumerator DoPanelSwitchAnimation(GameObject currentPanel,GameObject newPanel)
	{
		// Both values are SmoothDamp smooth times in seconds, not speeds, so a larger value gives
		// a slower move.
		float boltSpeed = 0.04f;
		float panelSpeed = 0.09f;

		newPanel.gameObject.transform.position = backPosition.position;
		newPanel.gameObject.SetActive(true);

		// Six is only the starting capacity; the lists hold as many bolts as the two arrays
		// contain.
		List<Transform> allBolts = new List<Transform>(6);
		allBolts.AddRange(leftBolts);
		allBolts.AddRange(rightBolts);

		List<Vector3> allBoltStartPositions = new List<Vector3>(6);
		List<Vector3> allBoltEndPositions = new List<Vector3>(6);
		List<Vector3> allBoltVelocities = new List<Vector3>(6);

		for (int i = 0; i < allBolts.Count; i++) 
		{
			allBoltStartPositions.Add(allBolts[i].transform.position);

			// Right bolts move 0.075 units against their forward axis and left bolts move with it,
			// so the two sides move in opposite directions along their own axes.
			if (rightBolts.Contains(allBolts[i])) {
				allBoltEndPositions.Add(allBolts[i].transform.position - (allBolts[i].transform.forward * 0.075f));
			}
			else {
				allBoltEndPositions.Add(allBolts[i].transform.position + (allBolts[i].transform.forward * 0.075f)); 
			}

			allBoltVelocities.Add(Vector3.zero);
		}

		HashSet<int> finishedBolts = new HashSet<int>();

		while (true) 
		{
			if (finishedBolts.Count == allBolts.Count)
				break;

			for (int i = 0; i < allBolts.Count; i++) 
			{
				if (finishedBolts.Contains(i)) 
					continue;

				var bolt = allBolts[i]; var velocity = allBoltVelocities[i];
				bolt.transform.position = Vector3.SmoothDamp(bolt.transform.position,allBoltEndPositions[i],ref velocity, boltSpeed);
				allBoltVelocities[i] = velocity;

				// A bolt within 0.005 units is snapped onto its target and skipped after that; the
				// loop ends once every index is in finishedBolts.
				if (Vector3.Distance(bolt.transform.position,allBoltEndPositions[i]) < 0.005f) {
					bolt.transform.position = allBoltEndPositions[i];
					finishedBolts.Add(i);
				}
			}
			yield return null;
		}

		// Emptied so the same set can track which bolts are done on the way back.
		finishedBolts.Clear();

		// One velocity carries through all three panel moves, so each move starts at the speed the
		// last one ended with.
		Vector3 velocity2 = Vector3.zero;
		while (Vector3.Distance(currentPanel.transform.position,midPosition.position) > 0.0075f) {
			currentPanel.transform.position = Vector3.SmoothDamp(currentPanel.transform.position,midPosition.position,ref velocity2,panelSpeed);
			yield return null;
		}
		currentPanel.transform.position = midPosition.position;


		while (Vector3.Distance(currentPanel.transform.position,downPosition.position) > 0.0075f) {
			currentPanel.transform.position = Vector3.SmoothDamp(currentPanel.transform.position,downPosition.position,ref velocity2,panelSpeed);
			yield return null;
		}

		// The old panel is hidden without being snapped to downPosition, so it keeps the place
		// where it stopped within the 0.0075 threshold.
		currentPanel.gameObject.SetActive(false);

		while (Vector3.Distance(newPanel.transform.position,frontPosition.position) > 0.0075f) {
			newPanel.transform.position = Vector3.SmoothDamp(newPanel.transform.position,frontPosition.position,ref velocity2,panelSpeed);
			yield return null;
		}
		newPanel.transform.position = frontPosition.position;


		while (true) 
		{
			if (finishedBolts.Count == allBolts.Count)
				break;
			
			for (int i = 0; i < allBolts.Count; i++) 
			{
				if (finishedBolts.Contains(i)) 
					continue;
				
				var bolt = allBolts[i]; var velocity = allBoltVelocities[i];
				// Bolts go back to the positions recorded before the animation began, and start
				// from the velocities left by the outward phase.
				bolt.transform.position = Vector3.SmoothDamp(bolt.transform.position,allBoltStartPositions[i],ref velocity, boltSpeed);
				allBoltVelocities[i] = velocity;
				
				if (Vector3.Distance(bolt.transform.position,allBoltStartPositions[i]) < 0.005f) {
					bolt.transform.position = allBoltStartPositions[i];
					finishedBolts.Add(i);
				}
			}
			yield return null;
		}

		// Cleared only after every phase ends, which lets SetPanelMode accept the next switch.
		panelsAnimating = false;
	}
	#endregion 
}
