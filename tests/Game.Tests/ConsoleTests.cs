using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The ship's console and panels: the library's locations, threats, crew manifests and tabs, the crew cards'
	/// bio switch, alert and character panels, the map overlays, the signals dial and direct signal buttons and the map
	/// navigation; the rules of the knowledge siphon and of occupied equipment slots.</summary>
	public class ConsoleTests
	{
		static KnowledgeManager Knowledge => ShipTests.Knowledge;

		/// <summary>A click on an interface object as the engine delivers it: the button goes down with the pointer over it.</summary>
		static void ClickOn(UserInterfaceObject target)
		{
			Input.SetMouseButton(0, true);
			target.ProcessOnMouseOver(Input.mousePosition);
			EngineLoop.RunFrame();
			Input.SetMouseButton(0, false);
			EngineLoop.RunFrame();
		}

		static void ClickOn(string name) => ClickOn(GameObject.Find(name).GetComponent<UserInterfaceObject>());

		static string Text(string label) => GameObject.Find(label).GetComponent<LabelViewControl>().Text;

		/// <summary>Opens the drop-down with a click and clicks its option with the text.</summary>
		static void Choose(string dropDown, string option)
		{
			var view = GameObject.Find(dropDown).GetComponent<DropDownButtonViewControl>();
			var shown = (LabelViewControl)Player.Scene.Get(view, "optionViewControl");
			ClickOn(view);
			ClickOn(view.GetComponentsInChildren<LabelViewControl>().First(l => l != shown && l.Text == option));
			Assert.Equal(option, view.SelectedOption);
		}

		static List<string> Options(string dropDown) => (List<string>)Player.Scene.Get(GameObject.Find(dropDown).GetComponent<DropDownButtonViewControl>(), "previousOptions");

		[Fact]
		public void LibraryThreatsShowOnlyWhatIsKnownOfEachSpecies() => GameRun.Isolated(Threats);

		static void Threats()
		{
			ShipTests.NewCampaignAtDestination();
			ShipTests.OpenLibrary(LibraryWorldControl.Categories.Threats);
			Assert.Equal(new[] { "Data unavailable" }, Options("ThreatsDropDown"));

			// Two species met on a mission, as placing them on the map registers them; of the second everything is learned.
			var templates = new[] { AgentTemplate.Morphologies.TYPE_A, AgentTemplate.Morphologies.TYPE_B }.Select(DomainGameEntity.CurrentDomain.GetEnemyTemplate).ToList();
			templates.ForEach(t => Knowledge.Register<AgentTemplate>(t));
			var known = (EnemySpeciesMirror)templates[1].Knowledge;
			known.SetKnownAll();
			LibraryWorldControl.UpdateDataDelegate();
			EngineLoop.Run(10);
			Assert.Equal(new[] { "Unknown entity", known.SpeciesName }, Options("ThreatsDropDown"));

			// The known species, chosen in the drop-down, shows its description and its attack.
			Choose("ThreatsDropDown", known.SpeciesName);
			Assert.Equal(1, LibraryWorldControl.ActiveThreatIndex);
			EngineLoop.Run(10);
			Assert.Equal(known.CharacteristicDescription, Text("ThreatDescriptionLabel"));
			Assert.Equal("Melee", Text("ThreatAttackMeleeLabel"));
			// The defence tab swaps the attack panel for the defence panel.
			Assert.False(GameObject.Find("ThreatDefensePanel") != null);
			ClickOn("ThreatDefenseTabButton");
			Assert.True(GameObject.Find("ThreatDefensePanel") != null);
			Assert.False(GameObject.Find("ThreatAttackPanel") != null);
			ClickOn("ThreatAttackTabButton");
			Assert.True(GameObject.Find("ThreatAttackPanel") != null);
			Assert.False(GameObject.Find("ThreatDefensePanel") != null);

			// The unknown one shows nothing but greyed headings.
			Choose("ThreatsDropDown", "Unknown entity");
			Assert.Equal(0, LibraryWorldControl.ActiveThreatIndex);
			EngineLoop.Run(10);
			Assert.Equal("No information available.", Text("ThreatDescriptionLabel"));
			Assert.Equal("<#666666>Melee</color>", Text("ThreatAttackMeleeLabel"));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void LibraryLocationChosenInTheDropDownShowsItsShip() => GameRun.Isolated(Locations);

		static void Locations()
		{
			ShipTests.NewCampaignAtDestination();
			ShipTests.OpenLibrary(LibraryWorldControl.Categories.Locations);
			// The next mission's derelict, once named, joins the scanned one in the drop-down; chosen, its name shows.
			Campaign campaign = DomainGameEntity.CurrentDomain.CurrentCampaign;
			LocationGameModel next = campaign.Missions[campaign.CurrentMissionIndex + 1].Location;
			Knowledge.Locations[next].SetKnownAll();
			LibraryWorldControl.UpdateDataDelegate();
			EngineLoop.Run(10);
			Assert.Equal(2, Options("LocationDropDown").Count);
			Choose("LocationDropDown", Options("LocationDropDown")[1]);
			Assert.Equal(1, LibraryWorldControl.ActiveLocationIndex);
			EngineLoop.Run(10);
			Assert.Equal(next.Name, Text("ShipNameLabel"));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void LibraryCrewManifestsShowNamedCrewAndTheLogsFound() => GameRun.Isolated(CrewLogs);

		static void CrewLogs()
		{
			ShipTests.NewCampaignAtDestination();
			LocationGameModel ship = ShipTests.CurrentMission.Location;
			ShipTests.OpenLibrary(LibraryWorldControl.Categories.Aliens);
			var list = GameObject.Find("CrewListBox").GetComponent<ContainerViewControl>();
			Assert.Empty(list.ControlsToObjects);

			// One crew member's personal log is found; another is only identified from the body.
			AlienAgentGameModel author = ship.Crew.First(c => c.CrewLog != null && c.Rank.reportsTo != c.Rank && c.CrewLog.GetDiscoveredLog.Count > 0);
			AlienAgentGameModel body = ship.Crew.First(c => c != author && c.Rank.reportsTo != c.Rank);
			author.CrewLog.RevealCrewMemberNameAndRank(null);
			body.Knowledge.SetKnownAll(null, "CrewLog");

			// The scanned ship is the one manifest; chosen, it lists the two named crew.
			Assert.Equal(new[] { string.Format("The {0} - {1} - Complement: {2}", ship.Knowledge.ShipName, ship.Knowledge.ShipTypeName, ship.Crew.Count) }, Options("CrewListDropDown"));
			Choose("CrewListDropDown", Options("CrewListDropDown")[0]);
			Assert.Equal(0, LibraryWorldControl.ActiveCrewListIndex);
			EngineLoop.Run(10);
			Assert.Equal(2, list.ControlsToObjects.Count);
			Assert.Contains(author.Knowledge, list.ControlsToObjects.Values);
			Assert.Contains(body.Knowledge, list.ControlsToObjects.Values);

			ShipTests.ClickInList<CrewListBox>("CrewListBox", o => o == author.Knowledge);
			Assert.Same(author.Knowledge, LibraryWorldControl.ActiveCrewMember);
			EngineLoop.Run(10);
			Assert.Equal(author.SecondNameAndRank, Text("AlienCrewMemberNameLabel"));
			Assert.Contains(author.CrewLog.GetDiscoveredLog.Values.First(), Text("AlienCrewLogLabel"));

			EngineLoop.Run(10);
			ShipTests.ClickInList<CrewListBox>("CrewListBox", o => o == body.Knowledge);
			EngineLoop.Run(10);
			Assert.Equal(body.SecondNameAndRank, Text("AlienCrewMemberNameLabel"));
			Assert.Equal("No crew member log available.", Text("AlienCrewLogLabel"));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void CommsTabsSwitchBetweenMarketAndCloningButNotWhileTransmitting() => GameRun.Isolated(CommsTabs);

		static void CommsTabs()
		{
			ShipTests.NewCampaignAtDestination();
			ShipTests.OpenLibrary(LibraryWorldControl.Categories.Communications);
			Func<string, bool> shown = name => GameObject.Find(name) != null;
			ClickOn("CommsCloningTab");
			Assert.True(shown("DeadCharacterListBox"));
			Assert.False(shown("MarketListBox") || shown("OrderedListBox"));
			ClickOn("CommsMarketTab");
			Assert.True(shown("MarketListBox") && shown("OrderedListBox"));
			Assert.False(shown("DeadCharacterListBox"));

			// While an order goes out the tabs stay as they are.
			Knowledge.GenerateNewItems(2);
			ArtifactGameModel item = Knowledge.GetMarketItemsInCategories()[ArtifactTemplateManager.EquipTypes.SUIT].OrderBy(i => i.Cost).First();
			Knowledge.ReceiveIncidentalKnowledge(item.Cost);
			EngineLoop.Run(10);
			ShipTests.ClickInList<MarketListBox>("MarketListBox", o => ((LibraryDataDelegate.MarketItem)o).Item == item);
			GameRun.Click<TransmitOrderButton>("TransmitOrderButton");
			Assert.True(LibraryWorldControl.IsTransmittingOrder);
			ClickOn("CommsCloningTab");
			Assert.True(shown("MarketListBox"));
			Assert.False(shown("DeadCharacterListBox"));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void SquelchButtonSilencesACardsHealthAlert() => GameRun.Isolated(Squelch);

		static void Squelch()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			// Badly wounded on the map, the crew member's card sounds its alert and offers the squelch button.
			CardViewControl card = ShipTests.Cards()[2];
			var wounded = card.DockedGameObject.GetComponent<DeadnautAgentGameEntity>();
			wounded.SetHealth(wounded.MaximumHealth * 0.1f);
			EngineLoop.Run(10);
			var squelch = (ButtonViewControl)Player.Scene.Get(card, "squelchButton");
			Assert.True(squelch.gameObject.activeSelf);
			Assert.True((bool)Player.Scene.Get(card, "playingAlert"));
			Assert.All(ShipTests.Cards().Where(c => c != card), c => Assert.False(((ButtonViewControl)Player.Scene.Get(c, "squelchButton")).gameObject.activeSelf));

			// A click on it ends the alert and hides the button, which stays hidden while the wound lasts.
			ClickOn(squelch);
			Assert.False(squelch.gameObject.activeSelf);
			EngineLoop.Run(30);
			Assert.False((bool)Player.Scene.Get(card, "playingAlert"));
			Assert.False(squelch.gameObject.activeSelf);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void BioSwitchFlipsTheCards() => GameRun.Isolated(BioSwitch);

		static void BioSwitch()
		{
			ShipTests.NewCampaignAtDestination();
			// The switch turns to the stats and flips every card; turned back, they show the bio again.
			var bioSwitch = (DialWorldControl)Player.Scene.Get(ShipTests.Cards()[0], "bioSwitch");
			ClickOn(bioSwitch);
			Assert.Equal(1, bioSwitch.CurrentDialPosition);
			Assert.True(CardViewControl.AreCardsFlipped());
			GameRun.RunUntil(() => !bioSwitch.IsAnimating, 5);
			ClickOn(bioSwitch);
			Assert.Equal(0, bioSwitch.CurrentDialPosition);
			Assert.False(CardViewControl.AreCardsFlipped());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void CharacterPanelsSwitchAndTheDialTurnsBetweenBackstoryAndSkills() => GameRun.Isolated(CharacterPanels);

		static CharacterBezelWorldControl.CharacterPanelModes PanelMode() =>
			(CharacterBezelWorldControl.CharacterPanelModes)Player.Scene.Get(Singleton<CharacterBezelWorldControl>.Instance, "currentPanelMode");

		static GameObject Panel(CharacterBezelWorldControl.CharacterPanelModes mode) =>
			((Dictionary<CharacterBezelWorldControl.CharacterPanelModes, GameObject>)Player.Scene.Get(Singleton<CharacterBezelWorldControl>.Instance, "panelDictionary"))[mode];

		static void CharacterPanels()
		{
			ShipTests.NewCampaignAtDestination();
			// The switch turns from the physical and mental panel to the relationships; no other change is taken until the
			// panels have moved.
			Assert.Equal(CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental, PanelMode());
			ClickOn("CharacterPanelModeSwitch");
			Assert.Equal(CharacterBezelWorldControl.CharacterPanelModes.Relationships, PanelMode());
			Assert.True(CharacterBezelWorldControl.ArePanelsAnimating);
			ClickOn("CharacterPanelAttackStatsButton");
			Assert.Equal(CharacterBezelWorldControl.CharacterPanelModes.Relationships, PanelMode());
			GameRun.RunUntil(() => !CharacterBezelWorldControl.ArePanelsAnimating, 10);
			Assert.True(Panel(CharacterBezelWorldControl.CharacterPanelModes.Relationships).activeSelf);
			Assert.False(Panel(CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental).activeSelf);
			// Once settled, the switch turns back; a panel's own button brings that panel.
			GameRun.RunUntil(() => GameObject.Find("CharacterPanelModeSwitch").GetComponent<GaugeWorldControl>().CurrentValue == 1f, 10);
			ClickOn("CharacterPanelModeSwitch");
			Assert.Equal(CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental, PanelMode());
			GameRun.RunUntil(() => !CharacterBezelWorldControl.ArePanelsAnimating, 10);
			ClickOn("CharacterPanelAttackStatsButton");
			GameRun.RunUntil(() => !CharacterBezelWorldControl.ArePanelsAnimating, 10);
			Assert.True(Panel(CharacterBezelWorldControl.CharacterPanelModes.AttackStats).activeSelf);
			Assert.False(Panel(CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental).activeSelf);

			// The dial turns to the skills, then back to the selected crew member's backstory.
			ShipTests.Cards()[1].OnViewControlMouseButtonDown(ShipTests.Left);
			var handler = GameObject.Find("HistoryAndSkillsDial").GetComponent<HistoryAndSkillsInteractionHandler>();
			var history = (ViewControl)Player.Scene.Get(handler, "historyViewControl");
			var skills = (ViewControl)Player.Scene.Get(handler, "skillsViewControl");
			ClickOn("HistoryAndSkillsDial");
			EngineLoop.Run(30);
			Assert.True(skills.gameObject.activeSelf);
			Assert.False(history.gameObject.activeSelf);
			ClickOn("HistoryAndSkillsDial");
			EngineLoop.Run(30);
			Assert.True(history.gameObject.activeSelf);
			Assert.False(skills.gameObject.activeSelf);
			Assert.Equal(ShipTests.Crew()[1].GetGameModel<DeadnautAgentGameModel>().Backstory, ((ScrollingTextViewControl)Player.Scene.Get(handler, "historyText")).Text);
			GameRun.AssertNoErrors();
		}

		/// <summary>Runs frames until the squad is on the map and the deployment is over.</summary>
		static void DeployFromHere()
		{
			GameRun.Click<DeployDeadnautsButton>("DeployDeadnautsButton");
			GameRun.RunUntil(() => Singleton<GameStateManager>.Instance.GetGameStateStack().SkipWhile(s => s is PopupGameState).FirstOrDefault() is MapGameState && !TransitionManager.DoingDeployment, 60);
		}

		[Fact]
		public void OverlaysSetAboardShowOnTheDerelictAtMissionStart() => GameRun.Isolated(Overlays);

		static void Overlays()
		{
			ShipTests.NewCampaignAtDestination();
			// Aboard, the power nodes, detection and visibility overlays are turned on.
			ClickOn("OverlayPowerNodesButton");
			ClickOn("OverlayDetectionButton");
			ClickOn("OverlayVisibilityButton");
			Assert.True(PartitionUserInterfaceObject.ShowLightingLevelPerPartition);
			Assert.Equal(0.5f, LocationUserInterfaceObject.FogOfWarAlpha);
			Assert.True(ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables);
			EngineLoop.Run(30);

			// The derelict's power graph, built hidden with the map, shows at once; the location overlay stays off.
			DeployFromHere();
			MapTests.DismissHelp();
			Assert.True(NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>());
			Assert.False(NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>());
			Assert.False(PartitionUserInterfaceObject.ShowPartitionOverlayText);
			Assert.Equal(0.5f, LocationUserInterfaceObject.FogOfWarAlpha);

			// Pressed again, the overlays turn off.
			ClickOn("OverlayPowerNodesButton");
			ClickOn("OverlayVisibilityButton");
			Assert.False(NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>());
			Assert.Equal(1f, LocationUserInterfaceObject.FogOfWarAlpha);
			Assert.False(ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void DirectSignalButtonsTurnTheDialAndTheAudioBoostDecidesObedience() => GameRun.Isolated(DirectSignals);

		static void DirectSignals()
		{
			ShipTests.NewCampaignAtDestination();
			var dial = GameObject.Find("SignalsDial").GetComponent<DialWorldControl>();
			var glitch = Singleton<GlitchManager>.Instance;
			var strengths = (System.Collections.IDictionary)Player.Scene.Get(glitch, "signalStrengths");
			DeadnautAgentGameEntity first = ShipTests.Crew()[0];

			// The video button turns the dial to video and boosts it; a second button while the dial turns is not taken.
			ClickOn("DirectSignalVideoButton");
			Assert.Equal(1, dial.CurrentDialPosition);
			Assert.Equal(GlitchManager.SignalTypes.Video, Player.Scene.Get(glitch, "boostedSignal"));
			ClickOn("DirectSignalAudioButton");
			Assert.Equal(1, dial.CurrentDialPosition);
			Assert.Equal(GlitchManager.SignalTypes.Video, Player.Scene.Get(glitch, "boostedSignal"));
			// With the audio signal weak and unboosted the crew cannot hear orders.
			EngineLoop.Run(60);
			strengths[GlitchManager.SignalTypes.Audio] = 0.3f;
			Assert.False(GlitchManager.CanDeadnautReceiveOrders(first));

			// A click on the dial, once it has stopped, turns it back to audio and boosts audio over the threshold.
			ClickOn("SignalsDial");
			Assert.Equal(0, dial.CurrentDialPosition);
			Assert.Equal(GlitchManager.SignalTypes.Audio, Player.Scene.Get(glitch, "boostedSignal"));
			EngineLoop.Run(300);
			strengths[GlitchManager.SignalTypes.Audio] = 0.3f;
			Assert.True(GlitchManager.CanDeadnautReceiveOrders(first));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void MapNavigationButtonsOrbitZoomAndPanTheMapCamera() => GameRun.Isolated(MapNavigation);

		static void MapNavigation()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			Transform camera = CameraManager.Camera.transform;
			var manager = Singleton<CameraManager>.Instance;

			// Orbit left turns the view by 45 degrees about the target, the first time on the map as every time.
			Func<Vector3> heading = () => new Vector3(camera.forward.x, 0f, camera.forward.z).normalized;
			Vector3 before = heading();
			ClickOn("MapNavigationOrbitLeftButton");
			GameRun.RunUntil(() => !(bool)Player.Scene.Get(manager, "keyboardRotating"), 5);
			Assert.Equal(45.0, Math.Acos(Vector3.Dot(before, heading())) * 180 / Math.PI, 0);

			// Zoom out moves the camera away from its target.
			Vector3 target = GameObject.FindGameObjectWithTag("LookAt Target").transform.position;
			float distance = Vector3.Distance(camera.position, target);
			ClickOn("MapNavigationZoomOutButton");
			GameRun.RunUntil(() => !(bool)Player.Scene.Get(manager, "performingSteppedZoom"), 5);
			Assert.True(Vector3.Distance(camera.position, target) > distance + 0.1f);

			// Held down, the up button pans the view; released, the view stays where it went.
			var up = GameObject.Find("MapNavigationUpButton").GetComponent<UserInterfaceObject>();
			Vector3 start = camera.position;
			Input.SetMouseButton(0, true);
			up.ProcessOnMouseOver(Input.mousePosition);
			EngineLoop.Run(30);
			Input.SetMouseButton(0, false);
			up.ProcessOnMouseOver(Input.mousePosition);
			EngineLoop.Run(30);
			Vector3 moved = camera.position;
			Assert.True(Vector3.Distance(start, moved) > 0.1f);
			EngineLoop.Run(30);
			Assert.True(Vector3.Distance(moved, camera.position) < 0.01f);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void SiphonAndOccupiedSlotRules() => GameRun.Isolated(SiphonAndSlots);

		/// <summary>The knowledge siphon's share and floor; an occupied slot takes no other item until it is emptied.</summary>
		static void SiphonAndSlots()
		{
			ShipTests.NewCampaignAtDestination();
			KnowledgeManager k = Knowledge;

			// At 500 available or less nothing is siphoned.
			k.CreateCloningBillWithBalance(k.CloningBill + k.KnowledgeAvailable - 500);
			Assert.False(k.SiphonKnowledge());
			Assert.Equal(500, k.KnowledgeAvailable);
			// Above it, 5% is taken, capped at 500 and at least half the cap: from 10000, 250 to 499.
			k.ReceiveIncidentalKnowledge(9500);
			int siphoned = k.Siphoned;
			Assert.True(k.SiphonKnowledge());
			Assert.InRange(k.Siphoned - siphoned, 250, 499);
			Assert.Equal(10000 - (k.Siphoned - siphoned), k.KnowledgeAvailable);

			// The primary slot, holding the rifle, takes no other item; emptied, it takes one.
			var equipped = ShipTests.Crew()[0].GetGameModel<DeadnautAgentGameModel>().EquippedItems;
			ArtifactGameModel held = equipped[ArtifactTemplateManager.EquipTypes.PRIMARY];
			ArtifactGameModel other = k.GetKnownItems().First(i => i.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY));
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotPRIMARY0");
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(other);
			Assert.Same(held, equipped[ArtifactTemplateManager.EquipTypes.PRIMARY]);
			GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotPRIMARY0");
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotPRIMARY0");
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(other);
			Assert.Equal(other.name, equipped[ArtifactTemplateManager.EquipTypes.PRIMARY].name);
			GameRun.AssertNoErrors();
		}
	}
}
