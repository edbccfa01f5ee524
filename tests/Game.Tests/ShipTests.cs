using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Between missions on the ship: the screen, plotting a course, the jump and scan, deployment, the library,
	/// the market, cloning, equipment, the cards and the console; and the rules of knowledge, purchase and equipment.</summary>
	public class ShipTests
	{
		static IEnumerable<string> States() => Singleton<GameStateManager>.Instance.GetGameStateStack().Select(s => s.GetType().Name);

		internal static KnowledgeManager Knowledge => DomainGameEntity.CurrentDomain.KnowledgeManager;

		internal static Mission CurrentMission => DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission;

		internal static List<CardViewControl> Cards() =>
			GameObject.FindGameObjectsWithTag("Cards").Select(c => c.GetComponent<CardViewControl>()).OrderBy(c => c.OrderID).ToList();

		internal static List<DeadnautAgentGameEntity> Crew() => Cards().Select(c => c.DockedGameObject.GetComponent<DeadnautAgentGameEntity>()).ToList();

		internal static readonly UserInterfaceObject.MouseInputState Left = new UserInterfaceObject.MouseInputState { LeftMouseButton = true };

		/// <summary>A new campaign, its help popup dismissed, until the intro jump has arrived and the scan is done.</summary>
		internal static void NewCampaignAtDestination()
		{
			CampaignTests.OpenSetUp();
			CampaignTests.StartConfigured();
			DismissPopup();
			GameRun.RunUntil(() => TransitionManager.AtDestination && !TransitionManager.AreTransitionsRunning, 120);
		}

		static void DismissPopup()
		{
			if (!GameStateManager.IsGameStateActive<PopupGameState>())
				return;
			GameRun.RunUntil(() => !TransitionManager.IsTransitionRunning("blursat"));
			EngineLoop.Run(20);
			Input.SetMouseButton(0, true);
			EngineLoop.RunFrame();
			Input.SetMouseButton(0, false);
			EngineLoop.RunFrame();
			Assert.False(GameStateManager.IsGameStateActive<PopupGameState>());
		}

		/// <summary>Everything about the current mission's location is known, as its scan reveals.</summary>
		static bool Scanned()
		{
			LocationMirror mirror = Knowledge.Locations[CurrentMission.Location];
			return mirror.knownProps.Count == mirror.knowables.Count;
		}

		/// <summary>Clicks the star map's waypoint of the mission.</summary>
		static void ClickWaypoint(int mission)
		{
			var waypoint = UnityEngine.Object.FindObjectsOfType<CampaignWaypointClick>().Single(w => (int)Player.Scene.Get(w, "waypointIndex") == mission);
			waypoint.ProcessMouseDownInput(Left);
		}

		static void ClickDeploy() => GameRun.Click<DeployDeadnautsButton>("DeployDeadnautsButton");

		[Fact]
		public void MidMissionScreenPlaysTheIntroJumpAndShowsTheHelpOnce()
		{
			// The help shows on the first play; a second campaign after a restart goes without it.
			string data = GameRun.Isolated(MidMissionScreen);
			GameRun.Isolated(MidMissionScreen, data);
		}

		static string MidMissionScreen(string data)
		{
			bool first = data == null;
			data = CampaignTests.OpenSetUp(data);
			CampaignTests.StartConfigured();

			// The first card's crew member is selected; the new campaign's intro jump is under way.
			Assert.Same(Cards()[0].DockedGameObject, UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>().gameObject);
			Assert.True(TransitionManager.InTransit || TransitionManager.AtDestination);
			Assert.Equal(1, PlayerPrefs.GetInt("ShowFirstPlayHelp", 0));
			// The help popup shows on the first play only.
			Assert.Equal(first, GameStateManager.IsGameStateActive<PopupGameState>());
			if (first)
			{
				Assert.True(GameObject.Find("QEHelp").activeInHierarchy);
				DismissPopup();
			}
			Assert.True(GameStateManager.IsGameStateActive<MidMissionGameState>());
			GameRun.AssertNoErrors();
			return data;
		}

		[Fact]
		public void DeployIsRefusedUntilEveryCrewMemberHasASuitAndAPrimary() => GameRun.Isolated(Deploy);

		static void Deploy()
		{
			NewCampaignAtDestination();
			Assert.True(Scanned());
			DeadnautAgentGameEntity third = Crew()[2];
			Cards()[2].OnViewControlMouseButtonDown(Left);
			Assert.Same(third, UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>());

			// Without a primary the squad stays aboard.
			GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotPRIMARY0");
			string reason;
			Assert.False(third.CanBeDeployed(out reason));
			ClickDeploy();
			Assert.False(TransitionManager.DoingDeployment);
			Assert.True((bool)Player.Scene.Get(GameObject.Find("EquipCrewButton").GetComponent<ButtonViewControl>(), "isFlashing"));

			// Equipped again from the bench, the squad deploys onto the mission's derelict.
			EquipFromBench(ArtifactTemplateManager.EquipTypes.PRIMARY, "Light rifle");
			Assert.True(third.CanBeDeployed(out reason));
			GameRun.AssertNoErrors();
			ClickDeploy();
			Assert.True(TransitionManager.DoingDeployment);
			// The map's own help popup may sit over it on the first visit.
			GameRun.RunUntil(() => States().Contains("MapGameState"), 20);
			Assert.Equal(new[] { "MapGameState", "MidMissionGameState" }, States().SkipWhile(s => s == "PopupGameState").Take(2));
		}

		/// <summary>Selects the slot on the bench and clicks the named item in the available list.</summary>
		static void EquipFromBench(ArtifactTemplateManager.EquipTypes slot, string item)
		{
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlot" + slot + "0");
			EngineLoop.Run(15);
			var list = GameObject.Find("EquipViewAvailableItemsContainer").GetComponent<ContainerViewControl>();
			var label = list.ControlsToObjects.First(p => ((ArtifactGameModel)p.Value).name == item).Key;
			list.OnViewControlMouseOver(label);
			GameRun.Click<EquipViewAvailableItemsContainer>("EquipViewAvailableItemsContainer");
		}

		/// <summary>Turns the library to the category with its button.</summary>
		internal static void OpenLibrary(LibraryWorldControl.Categories category)
		{
			GameObject.Find("Library" + category + "Button").GetComponent<ButtonWorldControl>().SendButtonDown();
			EngineLoop.Run(10);
			Assert.Equal(category, Player.Scene.Get(Singleton<LibraryWorldControl>.Instance, "currentCategory"));
		}

		/// <summary>Hovers the list's label of the object the condition picks, and clicks it through the list's handler.</summary>
		internal static void ClickInList<T>(string list, Func<object, bool> pick) where T : ViewControlInputHandler
		{
			var container = GameObject.Find(list).GetComponent<ContainerViewControl>();
			container.OnViewControlMouseOver(container.ControlsToObjects.First(p => pick(p.Value)).Key);
			container.GetComponent<T>().ProcessMouseDownInput(Left);
		}

		static ArtifactGameModel ItemOf(object marketItem) => ((LibraryDataDelegate.MarketItem)marketItem).Item;

		[Fact]
		public void MarketOrdersWithinTheKnowledgeAvailableAndBuysIntoTheArsenal() => GameRun.Isolated(Market);

		static void Market()
		{
			NewCampaignAtDestination();
			// New stock arrives after a mission.
			int before = Knowledge.GetMarketItems().Count;
			Knowledge.GenerateNewItems(2);
			Assert.True(Knowledge.GetMarketItems().Count > before);
			HashSet<ArtifactGameModel> suits = Knowledge.GetMarketItemsInCategories()[ArtifactTemplateManager.EquipTypes.SUIT];
			ArtifactGameModel cheap = suits.OrderBy(i => i.Cost).First();
			ArtifactGameModel dear = suits.OrderBy(i => i.Cost).Last();
			Knowledge.CreateCloningBillWithBalance(Knowledge.KnowledgeAvailable - cheap.Cost);
			int available = Knowledge.KnowledgeAvailable;

			OpenLibrary(LibraryWorldControl.Categories.Communications);
			EngineLoop.Run(10);
			if (dear.Cost > cheap.Cost)
			{
				// Beyond what is left, an item is not ordered.
				ClickInList<MarketListBox>("MarketListBox", o => ItemOf(o) == dear);
				Assert.Empty(LibraryWorldControl.OrderedMarketItems);
			}
			ClickInList<MarketListBox>("MarketListBox", o => ItemOf(o) == cheap);
			Assert.Equal(new[] { cheap }, LibraryWorldControl.OrderedMarketItems);
			// An ordered item clicked in the order list leaves the order; the clear button empties it.
			EngineLoop.Run(10);
			ClickInList<MarketListBox>("OrderedListBox", o => ItemOf(o) == cheap);
			Assert.Empty(LibraryWorldControl.OrderedMarketItems);
			EngineLoop.Run(10);
			ClickInList<MarketListBox>("MarketListBox", o => ItemOf(o) == cheap);
			GameRun.Click<ClearOrderButton>("ClearOrderButton");
			Assert.Empty(LibraryWorldControl.OrderedMarketItems);

			// Transmitted, the order is bought into the arsenal and paid from knowledge.
			EngineLoop.Run(10);
			ClickInList<MarketListBox>("MarketListBox", o => ItemOf(o) == cheap);
			GameRun.Click<TransmitOrderButton>("TransmitOrderButton");
			Assert.True(LibraryWorldControl.IsTransmittingOrder);
			GameRun.RunUntil(() => !LibraryWorldControl.IsTransmittingOrder, 10);
			Assert.Contains(cheap, Knowledge.GetKnownItems());
			Assert.DoesNotContain(cheap, Knowledge.GetMarketItems());
			Assert.Equal(available - cheap.Cost, Knowledge.KnowledgeAvailable);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void MarketBrowsesByCategoryAndFiltersByAttachment() => GameRun.Isolated(MarketBrowse);

		static void MarketBrowse()
		{
			NewCampaignAtDestination();
			Knowledge.GenerateNewItems(2);
			OpenLibrary(LibraryWorldControl.Categories.Communications);
			var dropDown = GameObject.Find("MarketCategoryDropDown");
			Player.Scene.Field(dropDown.GetComponent<DropDownButtonViewControl>(), "selectedOption", 1);
			dropDown.GetComponent<MarketCategoryDropDown>().ProcessMouseDownInput(Left);
			EngineLoop.Run(10);
			Assert.Equal(ArtifactTemplateManager.EquipTypes.PRIMARY, LibraryWorldControl.ActiveMarketCategory);
			var list = GameObject.Find("MarketListBox").GetComponent<ContainerViewControl>();
			Assert.NotEmpty(list.ControlsToObjects);
			Assert.All(list.ControlsToObjects.Values, o => Assert.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY, ItemOf(o).EquippableTypes));

			// Outside suits one filter at a time: a second one turns the first off; a click again clears it.
			GameRun.Click<FilterMarketButton>("FilterMarketWEAPONS");
			Assert.True(list.HasItemFilter("WEAPONS"));
			GameRun.Click<FilterMarketButton>("FilterMarketTECH");
			Assert.True(list.HasItemFilter("TECH"));
			Assert.False(list.HasItemFilter("WEAPONS"));
			GameRun.Click<FilterMarketButton>("FilterMarketTECH");
			Assert.False(list.HasItemFilter("TECH"));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void CloningADeadCrewMemberIsPaidFromKnowledgeAndDocksTheCloneOnTheCard() => GameRun.Isolated(Clone);

		static void Clone()
		{
			NewCampaignAtDestination();
			// As a mission that cost a life leaves it: the crew member is dead and gone from the sector's living.
			DeadnautAgentGameEntity lost = Crew()[1];
			var model = lost.GetGameModel<DeadnautAgentGameModel>();
			model.IsDead = true;
			SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().KillDeadnaut(model, false);
			UnityEngine.Object.Destroy(lost.gameObject);
			Knowledge.ReceiveIncidentalKnowledge(KnowledgeManager.CloneCost);
			int available = Knowledge.KnowledgeAvailable;

			OpenLibrary(LibraryWorldControl.Categories.Communications);
			EngineLoop.Run(10);
			ClickInList<DeadCharacterListBox>("DeadCharacterListBox", o => o == model);
			Assert.Same(model, LibraryWorldControl.ActiveDeadCharacter);
			GameRun.Click<InitiateCloneButton>("InitiateCloneButton");
			GameRun.RunUntil(() => !LibraryWorldControl.IsCloning, 10);

			Assert.Equal(KnowledgeManager.CloneCost, Knowledge.CloningBill);
			Assert.Equal(available - KnowledgeManager.CloneCost, Knowledge.KnowledgeAvailable);
			var clone = Cards()[1].DockedGameObject.GetComponent<DeadnautAgentGameEntity>();
			Assert.NotSame(lost, clone);
			Assert.Same(model, clone.GetGameModel<DeadnautAgentGameModel>());
			Assert.False(clone.gameObject.activeSelf);
			Assert.False(model.IsDead);
			Assert.Empty(Knowledge.GetDeadDeanauts());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void EquipAndUnequipOnTheBench() => GameRun.Isolated(Equip);

		static void Equip()
		{
			NewCampaignAtDestination();
			DeadnautAgentGameEntity first = Crew()[0];
			var items = first.GetGameModel<DeadnautAgentGameModel>().EquippedItems;
			ArtifactGameModel shield = items[ArtifactTemplateManager.EquipTypes.PASSIVE];
			// The power drain and recharge follow the loadout as it is after each change, not before it.
			Func<(float, float, float)> power = () => (first.PassivePower, first.ActivePower, first.RechargeRate);
			var withShield = power();
			// A right click on a slot unequips it; the slot's item comes back from the bench's list.
			GameObject.Find("EquipSlotPASSIVE0").GetComponent<ChangeEquipmentSlotButton>().ProcessMouseDownInput(new UserInterfaceObject.MouseInputState { RightMouseButton = true });
			Assert.Null(items[ArtifactTemplateManager.EquipTypes.PASSIVE]);
			Assert.NotEqual(withShield, power());
			EquipFromBench(ArtifactTemplateManager.EquipTypes.PASSIVE, shield.name);
			Assert.Equal(shield.name, items[ArtifactTemplateManager.EquipTypes.PASSIVE].name);
			Assert.Equal(withShield, power());
			// The "X" button unequips too, but not while the squad deploys.
			GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotSIDE_ARM0");
			Assert.Null(items[ArtifactTemplateManager.EquipTypes.SIDE_ARM]);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void Rules() => GameRun.Isolated(RulesBody);

		/// <summary>Knowledge available, purchase within budget, CanEquip and CanBeDeployed.</summary>
		static void RulesBody()
		{
			NewCampaignAtDestination();
			KnowledgeManager k = Knowledge;

			// Available = earned + incidental - (spent + cloning bill + siphoned); a rebuild keeps incidental out of earned,
			// so it counts once.
			int start = k.KnowledgeAvailable;
			Assert.Equal(k.KnowledgeEarned + k.IncidentalKnowledge - (k.KnowledgeSpent + k.CloningBill + k.Siphoned), start);
			k.ReceiveIncidentalKnowledge(200);
			Assert.Equal(start + 200, k.KnowledgeAvailable);
			k.BuildScoreCache();
			Assert.Equal(start + 200, k.KnowledgeAvailable);
			k.CreateCloningBillWithBalance(k.CloningBill + 100);
			k.SetSiphoned(k.Siphoned + 50);
			Assert.Equal(start + 50, k.KnowledgeAvailable);

			// A purchase beyond the knowledge available is silently skipped; within it, the item joins the arsenal.
			k.GenerateNewItems(2);
			ArtifactGameModel item = k.GetMarketItems().Where(i => i.Cost > 0).OrderBy(i => i.Cost).First();
			k.CreateCloningBillWithBalance(k.CloningBill + k.KnowledgeAvailable - item.Cost + 1);
			k.PurchaseItem(item);
			Assert.Contains(item, k.GetMarketItems());
			k.CreateCloningBillWithBalance(k.CloningBill - 1);
			int spent = k.KnowledgeSpent;
			k.PurchaseItem(item);
			Assert.Contains(item, k.GetKnownItems());
			Assert.Equal(spent + item.Cost, k.KnowledgeSpent);
			Assert.Equal(0, k.KnowledgeAvailable);

			// CanEquip: an item on the market, not bought, cannot be equipped; without a suit no other slot takes an item.
			DeadnautAgentGameEntity first = Crew()[0];
			var equipped = first.GetGameModel<DeadnautAgentGameModel>().EquippedItems;
			ArtifactGameModel notBought = k.GetMarketItemsInCategories()[ArtifactTemplateManager.EquipTypes.SUIT].First();
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotSUIT0");
			// Equipping copies the arsenal's item.
			ArtifactGameModel suit = k.GetKnownItems().First(i => i.name == equipped[ArtifactTemplateManager.EquipTypes.SUIT].name);
			ArtifactGameModel rifle = k.GetKnownItems().First(i => i.name == equipped[ArtifactTemplateManager.EquipTypes.PRIMARY].name);
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(notBought);
			Assert.Equal(suit.name, equipped[ArtifactTemplateManager.EquipTypes.SUIT].name);
			GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotPRIMARY0");
			GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotSUIT0");
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotPRIMARY0");
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(rifle);
			Assert.Null(equipped[ArtifactTemplateManager.EquipTypes.PRIMARY]);

			// CanBeDeployed needs a suit and a primary, and says which is missing.
			string reason;
			Assert.False(first.CanBeDeployed(out reason));
			Assert.Equal("Must equip suit and primary item", reason);
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotSUIT0");
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(suit);
			Assert.Equal(suit.name, equipped[ArtifactTemplateManager.EquipTypes.SUIT].name);
			Assert.False(first.CanBeDeployed(out reason));
			Assert.Equal("Must equip primary item", reason);
			GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotPRIMARY0");
			CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(rifle);
			Assert.True(first.CanBeDeployed(out reason));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void TheBoostedAudioSignalDecidesWhetherTheCrewObeys() => GameRun.Isolated(Signals);

		static void Signals()
		{
			NewCampaignAtDestination();
			GameObject dialObject = GameObject.Find("SignalsDial");
			var dial = dialObject.GetComponent<DialWorldControl>();
			var handler = dialObject.GetComponent<SignalsDialInteractionHandler>();
			DeadnautAgentGameEntity first = Crew()[0];
			var strengths = (System.Collections.IDictionary)Player.Scene.Get(Singleton<GlitchManager>.Instance, "signalStrengths");

			// A weak audio signal: boosting video leaves the crew deaf to orders.
			dial.SetDialPosition(1);
			handler.OnInteraction(dial, Left, null);
			EngineLoop.Run(60);
			strengths[GlitchManager.SignalTypes.Audio] = 0.3f;
			Assert.False(GlitchManager.CanDeadnautReceiveOrders(first));

			// Boosting audio, once the boost has built up, brings it over the threshold.
			dial.SetDialPosition(0);
			handler.OnInteraction(dial, Left, null);
			EngineLoop.Run(300);
			strengths[GlitchManager.SignalTypes.Audio] = 0.3f;
			Assert.True(GlitchManager.CanDeadnautReceiveOrders(first));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void LibraryShowsOnlyWhatTheCrewHasLearned() => GameRun.Isolated(Library);

		static void Library()
		{
			CampaignTests.OpenSetUp();
			CampaignTests.StartConfigured();
			DismissPopup();
			// Before the scan the derelict's name is unknown.
			Assert.False(Scanned());
			OpenLibrary(LibraryWorldControl.Categories.Locations);
			var label = GameObject.Find("ShipNameLabel").GetComponent<LabelViewControl>();
			Assert.True(string.IsNullOrEmpty(label.Text));
			GameRun.RunUntil(() => TransitionManager.AtDestination && !TransitionManager.AreTransitionsRunning, 120);
			EngineLoop.Run(10);
			Assert.Equal(CurrentMission.Location.Name, label.Text);

			// Another location of the sector, not yet scanned, stays unknown.
			var dropDown = GameObject.Find("LocationDropDown");
			Player.Scene.Field(dropDown.GetComponent<DropDownButtonViewControl>(), "selectedOption", 1);
			dropDown.GetComponent<LocationDropDown>().ProcessMouseDownInput(Left);
			EngineLoop.Run(10);
			Assert.Equal(1, LibraryWorldControl.ActiveLocationIndex);
			Assert.True(string.IsNullOrEmpty(label.Text));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void CardsSelectAndFlipAndTheMfdSwitchesTabs() => GameRun.Isolated(CardsAndConsole);

		static void CardsAndConsole()
		{
			NewCampaignAtDestination();
			// A left click on a card selects its crew member; a right click flips every card.
			Cards()[3].OnViewControlMouseButtonDown(Left);
			Assert.Same(Crew()[3], UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>());
			Assert.False(CardViewControl.AreCardsFlipped());
			Cards()[3].OnViewControlMouseButtonDown(new UserInterfaceObject.MouseInputState { RightMouseButton = true });
			EngineLoop.Run(30);
			Assert.True(CardViewControl.AreCardsFlipped());

			// Between missions the MFD's location button shows the no-data tab; the mission button brings the mission tab back.
			var mfd = Singleton<MFDWorldControl>.Instance;
			var tabs = (ViewControl[])Player.Scene.Get(mfd, "viewControlTabs");
			GameObject.Find("MFDButtonLocation").GetComponent<ButtonWorldControl>().SendButtonDown();
			EngineLoop.Run(10);
			Assert.Equal(MFDWorldControl.MFDModes.Location, Player.Scene.Get(mfd, "currentMFDMode"));
			Assert.True(tabs[(int)MFDWorldControl.MFDModes.NoData].gameObject.activeSelf);
			Assert.False(tabs[(int)MFDWorldControl.MFDModes.Mission].gameObject.activeSelf);
			GameObject.Find("MFDButtonMission").GetComponent<ButtonWorldControl>().SendButtonDown();
			EngineLoop.Run(10);
			Assert.True(tabs[(int)MFDWorldControl.MFDModes.Mission].gameObject.activeSelf);
			Assert.False(tabs[(int)MFDWorldControl.MFDModes.NoData].gameObject.activeSelf);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void PlotCourseJumpAndScan() => GameRun.Isolated(PlotJumpScan);

		static void PlotJumpScan()
		{
			NewCampaignAtDestination();
			// As the end of a mission leaves it: completed, no course plotted.
			TransitionManager.MarkMissionCompleted();
			Assert.False(TransitionManager.AtDestination);
			// The deploy button turns to the campaign view, where the current mission's waypoint offers the course.
			ClickDeploy();
			Assert.Equal(LibraryWorldControl.Categories.Campaign, Player.Scene.Get(Singleton<LibraryWorldControl>.Instance, "currentCategory"));
			ClickWaypoint(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex);
			GameRun.Click<PlotCourseButton>("PlotCourseButton");
			Assert.True(TransitionManager.IsCoursePlotted);
			Assert.False(GameObject.Find("PlotCourseButton") != null);
			ClickDeploy();
			Assert.True(TransitionManager.InTransit);
			GameRun.RunUntil(() => TransitionManager.PerformingScan, 60);
			Assert.True(TransitionManager.AtDestination);
			// Skipping the scan reveals the location at once.
			Knowledge.Locations[CurrentMission.Location].ForgetAll();
			ClickDeploy();
			Assert.False(TransitionManager.PerformingScan);
			Assert.True(Scanned());
			GameRun.AssertNoErrors();
		}
	}
}
