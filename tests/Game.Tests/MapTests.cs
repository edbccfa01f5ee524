using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The mission map: the location prepared on deployment, crew selection and orders, doors, clues, power;
	/// hull integrity; the rules of paths, orders and door locks.</summary>
	public class MapTests
	{
		/// <summary>A new campaign, deployed to its first derelict: runs until the map is up and the deployment is over. The
		/// optional steps run aboard the ship before the deploy button is clicked, and on the set-up panels before the
		/// campaign starts.</summary>
		internal static void Deploy(System.Action aboard = null, System.Action configure = null)
		{
			CampaignTests.OpenSetUp();
			configure?.Invoke();
			CampaignTests.StartConfigured();
			// The new campaign's introduction is dismissed; the ship arrives and scans, then the deploy button sends the crew.
			if (GameStateManager.IsGameStateActive<PopupGameState>())
			{
				GameRun.RunUntil(() => !TransitionManager.IsTransitionRunning("blursat"));
				EngineLoop.Run(20);
				Press(KeyCode.Backspace);
			}
			GameRun.RunUntil(() => TransitionManager.AtDestination && !TransitionManager.AreTransitionsRunning, 120);
			aboard?.Invoke();
			GameRun.Click<DeployDeadnautsButton>("DeployDeadnautsButton");
			Assert.True(TransitionManager.DoingDeployment);
			for (int i = 0; i < 3000 && !(OnMap() && !TransitionManager.DoingDeployment); i++)
				EngineLoop.RunFrame();
			GameRun.AssertNoErrors();
			Assert.True(OnMap(), "not on the map: " + string.Join(",", Singleton<GameStateManager>.Instance.GetGameStateStack().Select(s => s.GetType().Name)) + " deploying " + TransitionManager.DoingDeployment + " stage " + TransitionManager.DeploymentStage);
			EngineLoop.Run(30);
		}

		/// <summary>The map is up, maybe under its help popup.</summary>
		static bool OnMap() => Singleton<GameStateManager>.Instance.GetGameStateStack().SkipWhile(s => s is PopupGameState).FirstOrDefault() is MapGameState;

		static LocationGameEntity Location => LocationGameEntity.CurrentLocation;

		static List<DeadnautAgentGameEntity> Crew => EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();

		/// <summary>A key pressed for one frame and released the next, as the engine delivers it.</summary>
		internal static void Press(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineLoop.RunFrame();
			Input.SetKey(key, false);
			EngineLoop.RunFrame();
		}

		/// <summary>Dismisses the first-visit map help with a key press once it takes input.</summary>
		internal static void DismissHelp()
		{
			EngineLoop.Run(30);
			Press(KeyCode.Backspace);
			EngineLoop.Run(2);
			Assert.True(GameStateManager.IsGameStateActive<MapGameState>());
		}

		/// <summary>A right click on a room at a world position, delivered to its interface object's mouse handler.</summary>
		internal static void RightClick(PartitionGameEntity room, Vector3 world)
		{
			var state = new UserInterfaceObject.MouseInputState { RightMouseButton = true, WorldInputPosition = world };
			typeof(PartitionUserInterfaceObject).GetMethod("OnUserInterfaceObjectMouseButtonDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(room.GetComponent<PartitionUserInterfaceObject>(), new object[] { state });
		}

		/// <summary>A left click on a tag, as the tag receives it; returns the option tags it opens.</summary>
		internal static List<TagViewControl> Click(TagViewControl tag)
		{
			tag.OnViewControlMouseButtonDown(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
			return ((List<TagViewControl>)Player.Scene.Get(tag, "childTags"))?.ToList();
		}

		[Fact]
		public void DeploymentPreparesTheMissionMap() => GameRun.Isolated(Prepare);

		static void Prepare()
		{
			Deploy();
			Assert.True(LocationGameEntity.IsLocationLoaded);
			var partitions = Location.Partitions.Values.ToList();
			Assert.Contains(partitions, p => p.IsCorridor);
			Assert.Contains(partitions, p => !p.IsCorridor);
			Assert.NotEmpty(EntityManager.GetEntitiesOfType<DoorGameEntity>());
			Assert.NotEmpty(EntityManager.GetEntitiesOfType<ArtifactGameEntity>());
			Assert.NotEmpty(EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>());
			Assert.NotEmpty(EntityManager.GetEntitiesOfType<WatcherGameEntity>());

			// The crew stand in the start room, the only room explored; a hatch waits there.
			Assert.Equal(5, Crew.Count);
			Assert.All(Crew, c => Assert.Same(Location.StartingPartition, c.OccupiedPartition));
			Assert.Equal(PartitionGameEntity.ExplorationStates.Explored, Location.StartingPartition.ExplorationState);
			Assert.Contains(Location.StartingPartition.GetEntitiesInPartition(typeof(ArtifactGameEntity)), a => a.name.StartsWith("Hatch"));

			// The first visit shows the map help over the map; a key dismisses it, and it does not come back.
			Assert.Equal("PopupGameState", Singleton<GameStateManager>.Instance.GetGameStateStack().First().GetType().Name);
			Assert.True(GameObject.Find("MapHelp").activeInHierarchy);
			DismissHelp();
			Assert.Equal(1, PlayerPrefs.GetInt("ShowMapHelp", 0));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void SelectedCrewMoveToTheClickedCell() => GameRun.Isolated(MoveOrder);

		static void MoveOrder()
		{
			Deploy();
			DismissHelp();

			// Key 1 selects the first card's crew member alone.
			Press(KeyCode.Alpha1);
			var selected = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
			Assert.Single(selected);
			DeadnautAgentGameEntity mover = selected[0];

			// A right click on a free cell of the start room, as the room's interface object receives it.
			PartitionGameEntity room = Location.StartingPartition;
			Point from = Location.WorldToModelPosition(mover.transform.position);
			Point target = Location.GetAvailableCellsInPartition(room).OrderByDescending(c => Math.Abs(c.X - from.X) + Math.Abs(c.Y - from.Y)).First();
			Vector3 world = Location.ModelToWorldPosition(target);
			RightClick(room, world);
			Assert.True(mover.Activities.Any(a => a is MoveActivity), "no move order");

			GameRun.RunUntil(() => Location.WorldToModelPosition(mover.transform.position) == target, 60);
			GameRun.AssertNoErrors();
		}


		[Fact]
		public void CrewOpenAndCloseADoorCountingDownItsLock() => GameRun.Isolated(Doors);

		static void Doors()
		{
			Deploy();
			DismissHelp();
			// ` selects the whole squad.
			Press(KeyCode.BackQuote);
			Assert.Equal(5, UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Count);

			// A door of the start room, sealed shut, with the crew at least two cells from it: once seen, its tag offers to unlock it.
			DoorGameEntity door = EntityManager.GetEntitiesOfType<DoorGameEntity>().First(d => !d.IsDisabled && d.ConnectedPartitions.Contains(Location.StartingPartition));
			door.SealDoor();
			StepAwayFrom(door);
			GameRun.RunUntil(() => HackingTests.TagOf(door.gameObject)?.Text == "UNLOCK", 5);
			TagViewControl tag = HackingTests.TagOf(door.gameObject);

			// Below the audio signal threshold the order clicked on the tag is not obeyed; at the threshold it is.
			GlitchManager.SetSignalOverride(GlitchManager.IgnoreOrdersSignalThreshold - 0.01f);
			Click(tag);
			Assert.DoesNotContain(Crew, c => c.Activities.Any(a => a is OpenDoorActivity || a is MoveActivity));
			GlitchManager.SetSignalOverride(GlitchManager.IgnoreOrdersSignalThreshold);
			Click(tag);
			DeadnautAgentGameEntity opener = Crew.Single(c => c.Activities.Any(a => a is OpenDoorActivity));

			// The opener walks to the door; the sealed door is unlocked there by a countdown in game time before it opens.
			Assert.Equal(DoorGameEntity.DoorStates.Closed, door.DoorState);
			float last = float.MaxValue;
			bool counted = false;
			GameRun.RunUntil(() =>
			{
				if (door.IsBeingManuallyHacked)
				{
					Assert.True(Beside(opener, door), "unlocking from " + opener.ModelPosition);
					Assert.True(door.UnlockTime <= last);
					counted |= door.UnlockTime < last && last != float.MaxValue;
					last = door.UnlockTime;
				}
				return door.DoorState == DoorGameEntity.DoorStates.Open;
			}, 60);
			Assert.True(counted, "no unlock countdown");
			Assert.False(door.IsLocked);

			// The open door's tag offers to close it; clicked with the crew away from it, the closer walks back before it swings.
			GlitchManager.SetSignalOverride();
			StepAwayFrom(door);
			GameRun.RunUntil(() => tag.Text == "CLOSE", 5);
			Click(tag);
			DeadnautAgentGameEntity closer = Crew.Single(c => c.Activities.Any(a => a is CloseDoorActivity));
			GameRun.RunUntil(() =>
			{
				bool swinging = door.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating || door.DoorState == DoorGameEntity.DoorStates.Closed;
				Assert.True(!swinging || Beside(closer, door), "closing from " + closer.ModelPosition);
				return door.DoorState == DoorGameEntity.DoorStates.Closed;
			}, 60);
			GameRun.AssertNoErrors();
		}

		/// <summary>How many cells apart two cells are, a diagonal step counting as one.</summary>
		internal static int CellsApart(Point a, Point b) => Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));

		/// <summary>A crew member in a cell next to the door's.</summary>
		static bool Beside(DeadnautAgentGameEntity crew, DoorGameEntity door) => CellsApart(crew.ModelPosition, Location.WorldToModelPosition(door.transform.position)) <= 1;

		/// <summary>Each crew member alone is ordered to a cell of the start room: the first two cells from the door, in sight
		/// of its cell on that side, the others at least three cells away and apart; the test waits until everyone stands
		/// there still and the door is seen, then selects the squad again.</summary>
		static void StepAwayFrom(DoorGameEntity door)
		{
			Point at = Location.WorldToModelPosition(door.transform.position);
			Point inside = Location.WorldToModelPosition(door.GetPointsVisibleFrom().Skip(1).First(v => Location.GetPartitionForWorldPosition(v) == Location.StartingPartition));
			var cells = Location.GetAvailableCellsInPartition(Location.StartingPartition).ToList();
			bool diagonal = false;
			var targets = new List<Point> { cells.First(c => CellsApart(c, at) == 2 && Location.AreModelPointsVisible(c, inside, out diagonal) && !diagonal) };
			foreach (Point cell in cells.Where(c => CellsApart(c, at) >= 3).OrderByDescending(c => CellsApart(c, at)))
				if (targets.Count < 5 && targets.All(t => CellsApart(t, cell) >= 2))
					targets.Add(cell);
			for (int i = 0; i < 5; i++)
			{
				Press(KeyCode.Alpha1 + i);
				RightClick(Location.StartingPartition, Location.ModelToWorldPosition(targets[i]));
			}
			GameRun.RunUntil(() => Crew.All(c => CellsApart(c.ModelPosition, at) >= 2 && !c.Activities.Any(a => a is MoveActivity)) && door.Visibility == GameEntity.GameEntityVisibilityStates.Visible, 30);
			Press(KeyCode.BackQuote);
		}

		[Fact]
		public void PathsGoAroundBlockedCells() => GameRun.Isolated(Paths);

		static void Paths()
		{
			// A 5 by 5 grid with a wall down column 2 from the top, open only at the bottom row.
			var grid = new bool[5, 5];
			for (int x = 0; x < 5; x++)
				for (int y = 0; y < 5; y++)
					grid[x, y] = !(x == 2 && y < 4);
			var finder = new PathFinder { CollisionGrid = grid };
			List<Point> path = finder.CreatePath(new Point(0, 0), new Point(4, 0), false).ToList();
			// From the start the shortest way round, cutting no corner: four steps to the open row, two along it, four to the end.
			Assert.Equal(new Point(0, 0), path.First());
			Assert.Equal(new Point(4, 0), path.Last());
			Assert.Equal(11, path.Count);
			Assert.DoesNotContain(path, p => !grid[p.X, p.Y]);
			Assert.Contains(new Point(2, 4), path);
			for (int i = 1; i < path.Count; i++)
				Assert.True(Math.Abs(path[i].X - path[i - 1].X) <= 1 && Math.Abs(path[i].Y - path[i - 1].Y) <= 1, "path jumps");

			// A cell blocked for this search only (another agent standing in the gap) leaves no way through.
			var taken = new HashSet<Point> { new Point(2, 4) };
			Assert.Empty(finder.CreatePath(new Point(0, 0), new Point(4, 0), false, taken));
		}

		/// <summary>Every route between two rooms goes from room to connected room to the target, and costs no more than the
		/// cheapest route a plain search over the same connections finds, a step costing the distance between the rooms' centres
		/// times 100, truncated, as the route search counts it. The layout is drawn at random and is often a tree, with one way
		/// between any two rooms; missions are deployed afresh until one has a loop.</summary>
		[Fact]
		public void RoutesBetweenRoomsFollowTheirConnectionsAndAreTheCheapest() => OnAMapThatServes(Routes, 30);

		/// <summary>Runs the body on freshly deployed missions until one has a map that serves it (the body returns non-null).</summary>
		static void OnAMapThatServes(Func<string, string> body, int tries)
		{
			string served = null;
			for (int i = 0; i < tries && served == null; i++)
				served = GameRun.Isolated(body);
			Assert.NotNull(served);
		}

		static string Routes(string unused)
		{
			Deploy();
			var rooms = Location.Partitions.Values.ToList();
			if (rooms.Sum(r => r.GetGameModel<PartitionGameModel>().connections.Count) / 2 < rooms.Count)
				return null;
			Func<PartitionGameModel, PartitionGameModel, int> step = (a, b) => (int)(Vector2.Distance(a.centrePoint, b.centrePoint) * 100);
			foreach (PartitionGameEntity from in rooms)
			{
				var cost = new Dictionary<PartitionGameModel, int> { [from.GetGameModel<PartitionGameModel>()] = 0 };
				var done = new HashSet<PartitionGameModel>();
				for (var m = cost.Keys.First(); m != null; m = cost.Where(c => !done.Contains(c.Key)).OrderBy(c => c.Value).FirstOrDefault().Key)
				{
					done.Add(m);
					foreach (PartitionGameModel n in m.connections.Where(n => !cost.ContainsKey(n) || cost[m] + step(m, n) < cost[n]))
						cost[n] = cost[m] + step(m, n);
				}
				foreach (PartitionGameEntity to in rooms.Where(r => r != from && cost.ContainsKey(r.GetGameModel<PartitionGameModel>())))
				{
					var route = Location.GetPartitionsBetweenPartitions(from, to).Select(p => p.GetGameModel<PartitionGameModel>()).ToList();
					Assert.Same(to.GetGameModel<PartitionGameModel>(), route.Last());
					int total = 0;
					for (int i = 1; i < route.Count; i++)
					{
						Assert.Contains(route[i], route[i - 1].connections);
						total += step(route[i - 1], route[i]);
					}
					Assert.True(total <= cost[route.Last()], "route " + from.name + " to " + to.name + " costs " + total + ", the cheapest " + cost[route.Last()]);
				}
			}
			GameRun.AssertNoErrors();
			return "looped";
		}

		/// <summary>A door links just the room and the corridor it stands between, so when it is blown apart those two are laid
		/// open and shaken, and the room at the corridor's far end is left unexplored and whole. The layout is drawn at random;
		/// missions are deployed afresh until a door opens on a corridor of two cells or more leading to an unexplored room.</summary>
		[Fact]
		public void ABlownDoorRevealsAndDamagesOnlyTheRoomAndCorridorItJoins() => OnAMapThatServes(BlownDoor, 5);

		static string BlownDoor(string unused)
		{
			Deploy();
			var doors = from door in EntityManager.GetEntitiesOfType<DoorGameEntity>()
						let corridor = Location.GetPartitionForWorldPosition(door.transform.position)
						where corridor != null && corridor.IsCorridor && Math.Max(corridor.GetGameModel<PartitionGameModel>().w, corridor.GetGameModel<PartitionGameModel>().h) >= 2
						let room = door.GetPointsVisibleFrom().Select(Location.GetPartitionForWorldPosition).FirstOrDefault(p => p != null && !p.IsCorridor)
						let far = corridor.GetGameModel<PartitionGameModel>().connections.Select(m => Location.PartitionsByModel[m])
							.FirstOrDefault(p => p != room && !p.IsCorridor && p.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored)
						where room != null && far != null
						select (door, corridor, room, far);
			if (!doors.Any())
				return null;
			var (blown, hall, near, beyond) = doors.First();
			Assert.True(blown.ConnectedPartitions.SetEquals(new[] { near, hall }), "the door links " + string.Join(", ", blown.ConnectedPartitions.Select(p => p.name)));

			// Blasted to nothing, as a shot does: its own room is revealed and shaken, the far room is not touched.
			int integrity = beyond.GetGameModel<PartitionGameModel>().StructuralIntegrity;
			((Combat.ICombatTarget)blown).TakeDamage(100);
			Assert.Equal(PartitionGameEntity.ExplorationStates.Explored, near.ExplorationState);
			Assert.Equal(PartitionGameEntity.ExplorationStates.Unexplored, beyond.ExplorationState);
			Assert.Equal(integrity, beyond.GetGameModel<PartitionGameModel>().StructuralIntegrity);
			GameRun.AssertNoErrors();
			return "found";
		}

		[Fact]
		public void EveryReachableCorridorJoinsAPowerCore()
		{
			// A room, then a run of four corridors; the far two lie beyond the room's reach and come first in the layout.
			var location = new LocationGameModel();
			var room = new PartitionGameModel { partitionForm = new PartitionForm() };
			var corridors = Enumerable.Range(0, 4).Select(i => new PartitionGameModel { partitionForm = new PartitionForm { IsJoiningPartition = true } }).ToList();
			var chain = new[] { room }.Concat(corridors).ToList();
			for (int i = 1; i < chain.Count; i++)
			{
				chain[i].connections.Add(chain[i - 1]);
				chain[i - 1].connections.Add(chain[i]);
			}
			foreach (var partition in new[] { corridors[3], corridors[2], room, corridors[0], corridors[1] })
				location.Partitions.Add(partition);

			var grid = LocationBuilder.GraphGenerator.BuildPowerGrid(location);
			Assert.All(chain, p => Assert.Contains(grid, core => core.Value.Contains(p)));
		}

		[Fact]
		public void HullDamageSoundsTheAlarmAtTwentyAndDestroysTheShipAtTen() => GameRun.Isolated(Hull);

		static void Hull()
		{
			Deploy();
			DismissHelp();
			var model = Location.GetGameModel<LocationGameModel>();
			var rooms = Location.Partitions.Values.Where(p => !p.IsCorridor).ToList();
			var alarm = Singleton<UserInterfaceManager>.Instance;

			// Blasts wear the rooms down; above 20 on average no alarm sounds.
			while (model.AverageStructuralIntegrity > 24)
				foreach (PartitionGameEntity room in rooms)
					room.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
			EngineLoop.Run(15);
			Assert.False((bool)Player.Scene.Get(alarm, "playStuctureAlarm"));

			// At 20 or below the alarm sounds, and the mission goes on.
			while (model.AverageStructuralIntegrity > 20)
				rooms.First(r => r.GetGameModel<PartitionGameModel>().StructuralIntegrity > 1).DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BALLISTIC);
			Assert.True(model.AverageStructuralIntegrity > 10);
			EngineLoop.Run(15);
			Assert.True((bool)Player.Scene.Get(alarm, "playStuctureAlarm"));
			Assert.True(GameStateManager.IsGameStateActive<MapGameState>());

			// At 10 or below the ship breaks up and the game is over.
			while (model.AverageStructuralIntegrity > 10)
				foreach (PartitionGameEntity room in rooms)
					room.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<GameOverGameState>(), 60);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void CrewInvestigateAClue() => GameRun.Isolated(Clue);

		static void Clue()
		{
			Deploy();
			DismissHelp();
			Press(KeyCode.Alpha1);
			DeadnautAgentGameEntity searcher = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();

			// An artifact holding clues, with the selected crew member standing beside it (past any closed door).
			ArtifactGameEntity artifact = EntityManager.GetEntitiesOfType<ArtifactGameEntity>()
				.Where(a => a.GetGameModel<ArtifactGameModel>()?.GetClues().Count > 0 && ((IGameEntityInteractable)a).UpdateInteractionText() != null)
				.OrderBy(a => Vector3.Distance(a.transform.position, searcher.transform.position)).First();
			Point spot = Location.GetAccessiblePointsAroundPoint(Location.WorldToModelPosition(artifact.transform.position), false).First();
			searcher.transform.position = Location.ModelToWorldPosition(spot);

			// Once seen, the artifact shows its tag, and the order is clicked on it.
			GameRun.RunUntil(() => HackingTests.TagOf(artifact.gameObject) != null, 5);
			Click(HackingTests.TagOf(artifact.gameObject));
			Assert.Contains(searcher.Activities, a => a is InvestigateClueActivity);
			Assert.False((bool)Player.Scene.Get(artifact, "investigated"));

			// The crew member searches it: the clues are tried and the artifact is done with.
			GameRun.RunUntil(() => (bool)Player.Scene.Get(artifact, "investigated"), 60);
			Assert.DoesNotContain(searcher.Activities, a => a is InvestigateClueActivity);
			GameRun.AssertNoErrors();
		}

		/// <summary>The aliens and sentinels in a room.</summary>
		static IEnumerable<GameEntity> Enemies(PartitionGameEntity room) => EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Cast<GameEntity>()
			.Concat(EntityManager.GetEntitiesOfType<SentinelGameEntity>()).Where(e => Location.GetPartitionForWorldPosition(e.transform.position) == room);

		[Fact]
		public void CrewChangeARoomsPowerAtItsController() => GameRun.Isolated(Power);

		static void Power()
		{
			// Not the diseased campaign, whose controllers are all down and offer only a repair.
			Deploy(configure: () => CampaignConfigurationUI.SetCampaign(DebugManager.CampaignConfigs.PORTAL));
			DismissHelp();
			Press(KeyCode.Alpha1);
			DeadnautAgentGameEntity engineer = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();

			// The crew member stands beside a power controller, its room cleared of enemies (the map often puts aliens there,
			// and a fight breaks off the order); its tag offers the power options.
			PowerControllerGameEntity controller = EntityManager.GetEntitiesOfType<PowerControllerGameEntity>()
				.OrderBy(c => Enemies(Location.GetPartitionForWorldPosition(c.transform.position)).Count()).First();
			foreach (GameEntity enemy in Enemies(Location.GetPartitionForWorldPosition(controller.transform.position)).ToList())
				enemy.Delete();
			Point spot = Location.GetAccessiblePointsAroundPoint(Location.WorldToModelPosition(controller.transform.position), false).First();
			engineer.transform.position = Location.ModelToWorldPosition(spot);
			GameRun.RunUntil(() => HackingTests.TagOf(controller.gameObject) != null, 5);
			List<TagViewControl> options = Click(HackingTests.TagOf(controller.gameObject));
			TagViewControl choice = options.Find(o => o.Text == "increase") ?? options.Find(o => o.Text == "decrease");
			Assert.NotNull(choice);

			// The option clicked walks there and changes the power in the room's core, up or down by the choice.
			PartitionGameEntity room = Location.GetPartitionForWorldPosition(controller.transform.position);
			int before = Location.GetPowerInCore(room);
			bool increase = choice.Text == "increase";
			Click(choice);
			GameRun.RunUntil(() => Location.GetPowerInCore(room) != before, 60);
			Assert.Equal(increase, Location.GetPowerInCore(room) > before);
			GameRun.AssertNoErrors();
		}
	}
}
