using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Hacking on the mission map: a console puts the crew's hacker on the ship's network, where doors, sentinels,
	/// power controllers and network nodes are hacked; the rules of a hack's success and failure.</summary>
	public class HackingTests
	{
		static LocationGameEntity Location => LocationGameEntity.CurrentLocation;

		static IEnumerable<string> States() => Singleton<GameStateManager>.Instance.GetGameStateStack().Select(s => s.GetType().Name);

		static bool Hacking => GameStateManager.IsGameStateActive<MapHackingGameState>();

		static NodeGameEntity.Node<Point> NodeOf(PartitionGameEntity room) => room == null ? null : NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(room);

		/// <summary>
		/// Deploys with the first card's crew member carrying the base hack tool as primary (equipped on the ship's bench),
		/// selects that crew member with key 1 and stands them beside the nearest console on the network. The aliens
		/// aboard are cleared: the map may put some where they would kill the hacker mid-hack.
		/// </summary>
		static DeadnautAgentGameEntity DeployHacker(out ArtifactGameEntity console)
		{
			MapTests.Deploy(() =>
			{
				GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotPRIMARY0");
				GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotPRIMARY0");
				CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItems().First(i => i.name == "Base hack tool"));
			});
			MapTests.DismissHelp();
			MapTests.Press(KeyCode.Alpha1);
			DeadnautAgentGameEntity hacker = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();
			Assert.NotNull(hacker.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK));
			// A clear signal: every order is obeyed.
			GlitchManager.SetSignalOverride(1f);

			console = EntityManager.GetEntitiesOfType<ArtifactGameEntity>()
				.Where(a => a.GetGameModel<ArtifactGameModel>()?.name == "Console" && ((IGameEntityInteractable)a).IsInteractable && NodeOf(a.OccupiedPartition) != null)
				.OrderBy(a => Vector3.Distance(a.transform.position, hacker.transform.position)).First();
			foreach (EnemyAgentGameEntity enemy in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().ToList())
				enemy.Delete();
			Point spot = Location.GetAccessiblePointsAroundPoint(Location.WorldToModelPosition(console.transform.position), false).First();
			hacker.transform.position = Location.ModelToWorldPosition(spot);
			// Once seen, the console shows its tag.
			GameObject tagged = console.gameObject;
			GameRun.RunUntil(() => TagOf(tagged) != null, 5);
			return hacker;
		}

		/// <summary>The console's tag orders the hack; the hacker works the console and the hacking view opens.</summary>
		static void EnterHacking(DeadnautAgentGameEntity hacker, ArtifactGameEntity console)
		{
			Assert.StartsWith("Hack", TagOf(console.gameObject).Text);
			MapTests.Click(TagOf(console.gameObject));
			Assert.Contains(hacker.Activities, a => a is InitiateHackActivity);
			GameRun.RunUntil(() => Hacking, 20);
			Assert.Same(console, MapHackingGameState.HackSource);
			Assert.Same(hacker, MapHackingGameState.HackingDeadnaut);
			EngineLoop.Run(3);
		}

		[Fact]
		public void CrewEnterHackingModeAtAConsoleAndLeaveIt() => GameRun.Isolated(EnterAndLeave);

		static void EnterAndLeave()
		{
			DeadnautAgentGameEntity hacker = DeployHacker(out ArtifactGameEntity console);
			Camera camera = CameraManager.Camera;
			float fov = camera.fieldOfView;
			Quaternion rotation = camera.transform.rotation;
			LocationGameEntity location = Location;

			// The hacking view lies over the map: a top-down camera at half the field of view, the network shown, the map
			// still live beneath it.
			EnterHacking(hacker, console);
			Assert.Equal(new[] { "MapHackingGameState", "MapGameState" }, States().Take(2));
			Assert.Equal(90f, camera.transform.localEulerAngles.x, 3);
			Assert.Equal(fov / 2f, camera.fieldOfView, 3);
			Assert.True(NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>());
			Assert.True(location.gameObject.activeInHierarchy);

			// Esc leaves it: the camera as it was, the same mission (not prepared again).
			MapTests.Press(KeyCode.Escape);
			Assert.Equal("MapGameState", States().First());
			Assert.Equal(fov, camera.fieldOfView, 3);
			Assert.Equal(rotation, camera.transform.rotation);
			Assert.False(NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>());
			Assert.Same(location, Location);

			// The exit button leaves it too.
			EnterHacking(hacker, console);
			GameRun.Click<ExitHackModeButtonButton>("ExitHackModeButton");
			Assert.Equal("MapGameState", States().First());

			// So does the hacker leaving the console.
			EnterHacking(hacker, console);
			Point away = Location.GetAvailableCellsInPartition(Location.StartingPartition).First(p => Vector3.Distance(Location.ModelToWorldPosition(p), console.transform.position) > 1f);
			hacker.transform.position = Location.ModelToWorldPosition(away);
			GameRun.RunUntil(() => !Hacking, 5);
			Assert.Equal("MapGameState", States().First());
			GameRun.AssertNoErrors();
		}

		/// <summary>Parks the watchers off the network, so no hack line is intercepted.</summary>
		static void ParkWatchers()
		{
			foreach (WatcherGameEntity watcher in EntityManager.GetEntitiesOfType<WatcherGameEntity>())
			{
				watcher.Activities.Clear();
				watcher.transform.position = new Vector3(-100f, watcher.transform.position.y, -100f);
			}
		}

		/// <summary>The tag the interface shows on an object.</summary>
		internal static TagViewControl TagOf(GameObject go)
		{
			var tags = (IDictionary)typeof(TagViewControl).GetField("currentTaggedGameObjects", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			return (TagViewControl)tags[go];
		}

		/// <summary>Hovers an entity's tag, as the interface does, so the hack's route from the console is previewed.</summary>
		static void Hover(IGameEntityInteractable target)
		{
			target.OnInteractionMouseOver();
			EngineLoop.Run(3);
		}

		/// <summary>Runs until the hack on the entity is over.</summary>
		static void RunHack(GameEntity target, double seconds = 30)
		{
			Assert.True(NetworkNodeGameEntity.IsGameEntityBeingHacked(target), "no hack on " + target.name);
			GameRun.RunUntil(() => !NetworkNodeGameEntity.IsGameEntityBeingHacked(target), seconds);
		}

		/// <summary>Hovers a network node's tag, which previews the route to it, and clicks it to start the hack.</summary>
		static void HackThroughTag(NetworkNodeGameEntity node)
		{
			TagViewControl tag = TagOf(node.gameObject);
			tag.OnViewControlMouseOver();
			EngineLoop.Run(3);
			tag.OnViewControlMouseButtonDown(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
			tag.OnViewControlMouseExit();
			RunHack(node);
		}

		[Fact]
		public void HackersTakeOverDoorsSentinelsPowerAndNodesOverTheNetwork() => GameRun.Isolated(HackTargets);

		static void HackTargets()
		{
			DeadnautAgentGameEntity hacker = DeployHacker(out ArtifactGameEntity console);
			ParkWatchers();
			EnterHacking(hacker, console);
			NodeGameEntity.Node<Point> source = NodeOf(console.OccupiedPartition);

			// A sealed door elsewhere on the network: hacked open and unlocked, paid from the hacker's reserve.
			DoorGameEntity door = EntityManager.GetEntitiesOfType<DoorGameEntity>()
				.First(d => d.DoorState == DoorGameEntity.DoorStates.Closed && !d.IsDisabled && NodeOf(((IGameEntityHackable)d).OccupiedPartition) is var n && n != null && n != source);
			door.SealDoor();
			Assert.True(door.IsLocked);
			float reserve = hacker.CurrentReserve;
			Hover(door);
			((IGameEntityInteractable)door).ProcessInteractionOption("UNLOCK");
			Assert.True(hacker.CurrentReserve < reserve);

			// A power controller, hacked while the door's hack runs: the chosen change is made to its room's core.
			PowerControllerGameEntity controller = EntityManager.GetEntitiesOfType<PowerControllerGameEntity>()
				.Where(p => NodeOf(((IGameEntityHackable)p).OccupiedPartition) != null).OrderBy(p => NodeOf(((IGameEntityHackable)p).OccupiedPartition) == source).First();
			var power = (IGameEntityInteractable)controller;
			PartitionGameEntity room = Location.GetPartitionForWorldPosition(controller.transform.position);
			int before = Location.GetPowerInCore(room);
			Hover(power);
			string[] options = power.ProcessInteractionOption("power");
			string choice = options.Contains("increase") ? "increase" : "decrease";
			power.ProcessInteractionOption(choice);
			SharedHacksKeepTheirPaceAndShowTheTimeLeft(door, controller);
			GameRun.RunUntil(() => !NetworkNodeGameEntity.IsGameEntityBeingHacked(door) && !NetworkNodeGameEntity.IsGameEntityBeingHacked(controller));
			Assert.False(door.IsLocked);
			GameRun.RunUntil(() => door.DoorState == DoorGameEntity.DoorStates.Open, 10);
			Assert.Equal(choice == "increase", Location.GetPowerInCore(room) > before);
			Assert.NotEqual(before, Location.GetPowerInCore(room));

			// A hostile sentinel is turned to the crew's side.
			SentinelGameEntity sentinel = EntityManager.GetEntitiesOfType<SentinelGameEntity>().FirstOrDefault(s => NodeOf(((IGameEntityHackable)s).OccupiedPartition) is var n && n != null && n != source);
			if (sentinel == null)
			{
				PartitionGameEntity far = Location.Partitions.Values.Where(p => !p.IsCorridor && NodeOf(p) != null && NodeOf(p) != source && p != Location.StartingPartition).First();
				Location.PlaceSentinelAtCursor(Location.GetAvailableCellsInPartition(far).First());
				EngineLoop.Run(5);
				sentinel = EntityManager.GetEntitiesOfType<SentinelGameEntity>().Single(s => ((IGameEntityHackable)s).OccupiedPartition == far);
			}
			Assert.Equal(HackableStates.NOT_FRIENDLY, sentinel.GetGameModel<ArtifactGameModel>().GetHackState());
			Hover(sentinel);
			((IGameEntityInteractable)sentinel).ProcessInteractionOption("Release");
			RunHack(sentinel);
			Assert.Equal(HackableStates.FRIENDLY, sentinel.GetGameModel<ArtifactGameModel>().GetHackState());

			// A network node, through its own tag: firewalled for a while.
			NetworkNodeGameEntity node = EntityManager.GetEntitiesOfType<NetworkNodeGameEntity>()
				.First(x => x.LinkedNode != source && x.LinkedNode.NodeType != NodeGameEntity.Node<Point>.NodeTypes.Connection);
			HackThroughTag(node);
			Assert.True(node.IsFirewalled);
			GameRun.AssertNoErrors();
		}

		/// <summary>
		/// Two hacks at once: the longer makes the same progress a second of game time whatever the frame rate, and the
		/// time left it shows is the progress still to make at that pace.
		/// </summary>
		static void SharedHacksKeepTheirPaceAndShowTheTimeLeft(GameEntity first, GameEntity second)
		{
			Assert.True(NetworkNodeGameEntity.IsGameEntityBeingHacked(first) && NetworkNodeGameEntity.IsGameEntityBeingHacked(second));
			static float Progress(GameEntity hacked) => NetworkNodeGameEntity.GetHackProgressForGameEntity(hacked);
			static float Distance(GameEntity hacked) => Progress(hacked) / NetworkNodeGameEntity.GetHackProgressForGameEntity(hacked, true);
			float step = EngineLoop.FrameStep;
			EngineLoop.Run(2);
			GameEntity longer = Distance(first) - Progress(first) > Distance(second) - Progress(second) ? first : second;
			var paces = new List<float>();
			foreach (float frameStep in new[] { step, step * 2f })
			{
				EngineLoop.FrameStep = frameStep;
				float progress = Progress(longer), time = TimeManager.Time;
				EngineLoop.Run((int)(0.2f / frameStep));
				paces.Add((Progress(longer) - progress) / (TimeManager.Time - time));
			}
			EngineLoop.FrameStep = step;
			EngineLoop.Run(3);
			Assert.True(Progress(longer) < Distance(longer));
			Assert.InRange(paces[1], paces[0] * 0.9f, paces[0] * 1.1f);
			float expected = (Distance(longer) - Progress(longer)) / paces[0];
			Assert.InRange(NetworkNodeGameEntity.GetHackTimeRemaining(longer), expected * 0.8f - 0.1f, expected * 1.2f + 0.1f);
		}

		[Fact]
		public void AHackIsRefusedWithoutAToolOrPowerAndInterceptedByAWatcherUnlessFirewalled() => GameRun.Isolated(HackRules);

		static void HackRules()
		{
			DeadnautAgentGameEntity hacker = DeployHacker(out ArtifactGameEntity console);
			ParkWatchers();

			// With only a crew member without a hack tool selected, the console's order finds no one to hack it.
			MapTests.Press(KeyCode.Alpha2);
			DeadnautAgentGameEntity other = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();
			Assert.Null(other.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK));
			MapTests.Click(TagOf(console.gameObject));
			Assert.DoesNotContain(other.Activities, a => a is InitiateHackActivity || a is MoveActivity);
			MapTests.Press(KeyCode.Alpha1);
			EnterHacking(hacker, console);

			NodeGameEntity.Node<Point> source = NodeOf(console.OccupiedPartition);
			DoorGameEntity door = EntityManager.GetEntitiesOfType<DoorGameEntity>()
				.First(d => d.DoorState == DoorGameEntity.DoorStates.Closed && !d.IsDisabled && NodeOf(((IGameEntityHackable)d).OccupiedPartition) is var n && n != null && n != source);
			door.SealDoor();
			NodeGameEntity.Node<Point> end = NodeOf(((IGameEntityHackable)door).OccupiedPartition);

			// With less power in the hacker's reserve than the hack costs, it is refused and nothing is spent.
			Hover(door);
			float charged = hacker.CurrentReserve;
			Assert.True(charged >= hacker.ActivePower * 3f);
			hacker.CurrentReserve = hacker.ActivePower / 2f;
			((IGameEntityInteractable)door).ProcessInteractionOption("UNLOCK");
			Assert.False(NetworkNodeGameEntity.IsGameEntityBeingHacked(door));
			Assert.Equal(hacker.ActivePower / 2f, hacker.CurrentReserve);
			// With the reserve as it was, there is power for the three hacks below.
			hacker.CurrentReserve = charged;

			// A watcher standing on the route catches the hack line: the hack ends, the door stays sealed, the watcher is roused.
			WatcherGameEntity watcher = EntityManager.GetEntitiesOfType<WatcherGameEntity>().First();
			Vector3 parked = watcher.transform.position;
			watcher.transform.position = new Vector3(end.Position.x, parked.y, end.Position.z);
			float calm = watcher.Aggressiveness;
			Hover(door);
			((IGameEntityInteractable)door).ProcessInteractionOption("UNLOCK");
			RunHack(door);
			Assert.True(watcher.Aggressiveness > calm);
			Assert.True(door.IsLocked);
			Assert.Equal(DoorGameEntity.DoorStates.Closed, door.DoorState);

			// A firewall on the node where the watcher stands shields the line: the next hack gets through.
			watcher.transform.position = parked;
			HackThroughTag(NetworkNodeGameEntity.GetNetworkNodeForNode(end));
			Assert.True(NetworkNodeGameEntity.GetNetworkNodeForNode(end).IsFirewalled);
			watcher.transform.position = new Vector3(end.Position.x, parked.y, end.Position.z);
			Hover(door);
			((IGameEntityInteractable)door).ProcessInteractionOption("UNLOCK");
			RunHack(door);
			Assert.False(door.IsLocked);
			GameRun.AssertNoErrors();
		}
	}

	/// <summary>The help popups reopened on request: F1 aboard the ship, F2 on the mission map; a key dismisses each.</summary>
	public class HelpPopupTests
	{
		static string Top() => Singleton<GameStateManager>.Instance.GetGameStateStack().First().GetType().Name;

		/// <summary>Runs until the popup takes input, then dismisses it with a key.</summary>
		static void Dismiss()
		{
			EngineLoop.Run(40);
			MapTests.Press(KeyCode.Backspace);
			EngineLoop.Run(2);
			Assert.NotEqual("PopupGameState", Top());
		}

		[Fact]
		public void HelpReopensWithF1AboardAndF2OnTheMap() => GameRun.Isolated(Reopen);

		static void Reopen()
		{
			MapTests.Deploy(() =>
			{
				MapTests.Press(KeyCode.F1);
				Assert.Equal("PopupGameState", Top());
				Assert.True(GameObject.Find("QEHelp").activeInHierarchy);
				Dismiss();
				Assert.Equal("MidMissionGameState", Top());
			});
			MapTests.DismissHelp();
			Assert.Null(GameObject.Find("MapHelp"));
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			MapTests.Press(KeyCode.F2);
			Assert.Equal("PopupGameState", Top());
			Assert.True(GameObject.Find("MapHelp").activeInHierarchy);
			Dismiss();
			Assert.Equal("MapGameState", Top());
			GameRun.AssertNoErrors();
		}
	}
}
