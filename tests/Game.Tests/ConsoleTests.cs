using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The ship's console and panels between missions: the library's threats, crew manifests and tabs, the
	/// crew cards' alert and character panels, the map overlays, the direct signal buttons and the map navigation.</summary>
	public class ConsoleTests
	{
		static KnowledgeManager Knowledge => ShipTests.Knowledge;

		/// <summary>A click on an interface object as the engine delivers it: the button goes down with the pointer over it.</summary>
		static void ClickOn(UserInterfaceObject target, int button = 0)
		{
			Input.SetMouseButton(button, true);
			target.ProcessOnMouseOver(Input.mousePosition);
			EngineLoop.RunFrame();
			Input.SetMouseButton(button, false);
			EngineLoop.RunFrame();
		}

		static void ClickOn(string name, int button = 0) => ClickOn(GameObject.Find(name).GetComponent<UserInterfaceObject>(), button);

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
			Assert.Equal(new object[] { author.Knowledge, body.Knowledge }.OrderBy(m => m.GetHashCode()), list.ControlsToObjects.Values.OrderBy(m => m.GetHashCode()));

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
	}
}
