using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>What runs on its own on the mission map: the crew's heartbeat (group buffs, stability, chatter), sentinel
	/// turrets, watchers and the chaos manager's flaws; the rules of flaw choice, of the siphon flaw and of trap triggers.</summary>
	public class BehaviourTests
	{
		static LocationGameEntity Location => LocationGameEntity.CurrentLocation;

		static LocationGameModel LocationModel => Location.GetGameModel<LocationGameModel>();

		static List<DeadnautAgentGameEntity> Crew => EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();

		/// <summary>The chatter box's lines, as shown.</summary>
		static string[] Chat => (((ScrollingTextViewControl)Player.Scene.Get(ChatterboxWorldControl.Instance, "scrollingTextControl")).Text ?? "")
			.Split('\n', StringSplitOptions.RemoveEmptyEntries);

		static bool Spoke(DeadnautAgentGameEntity speaker, int afterLine = 0) => Chat.Skip(afterLine).Any(line => line.Contains(speaker.FullName + ":</color></b> "));

		static bool HasGroupBuff(DeadnautAgentGameEntity dn) => dn.GetGameModel<AgentGameModel>().Buffs.Any(b => b is FormationBuff || b is MultiSkillBuff);

		/// <summary>Puts a crew member on a cell, as a walk there would leave them.</summary>
		static void Place(DeadnautAgentGameEntity dn, Point cell) => dn.transform.position = Location.ModelToWorldPosition(cell);

		/// <summary>A free cell of the room farthest from the start room.</summary>
		static Point FarCell()
		{
			Vector3 start = Location.StartingPartition.transform.position;
			PartitionGameEntity far = Location.Partitions.Values.Where(p => !p.IsCorridor && p != Location.StartingPartition && Location.GetAvailableCellsInPartition(p).Any())
				.OrderByDescending(p => Vector3.Distance(p.transform.position, start)).First();
			return Location.GetAvailableCellsInPartition(far).First();
		}

		/// <summary>Gives a crew member a flaw, as the character generator records a chosen one.</summary>
		static void GiveFlaw(DeadnautAgentGameEntity dn, FLAWS flaw) =>
			dn.GetGameModel<AgentGameModel>().BackstoryOptions.First().Value.Add(Singleton<RootTemplateManager>.Instance.backstory.FlawData[flaw]);

		static void DropFlaw(DeadnautAgentGameEntity dn, FLAWS flaw) =>
			dn.GetGameModel<AgentGameModel>().BackstoryOptions.First().Value.Remove(Singleton<RootTemplateManager>.Instance.backstory.FlawData[flaw]);

		/// <summary>Runs frames of a tenth of a second (as a slow machine would) until the condition holds, within a span of
		/// game time: for waits of many game seconds (the chaos manager polls once a game minute, a watcher crosses the ship
		/// slowly).</summary>
		static void RunCoarselyUntil(Func<bool> condition, float gameSeconds)
		{
			float step = EngineLoop.FrameStep;
			EngineLoop.FrameStep = 0.1f;
			try
			{
				for (int frame = 0; frame < gameSeconds * 10 && !condition(); frame++)
					EngineLoop.RunFrame();
			}
			finally
			{
				EngineLoop.FrameStep = step;
			}
			Assert.True(condition(), "condition not reached in " + gameSeconds + " game seconds");
		}

		[Fact]
		public void CrewKeepFormationAndFeelTheirRoomOnTheirOwn() => GameRun.Isolated(CrewOnTheirOwn);

		static void CrewOnTheirOwn()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			List<DeadnautAgentGameEntity> crew = Crew;

			// Together in the start room the squad is one group; a member off alone in another room loses the group's buff
			// at a later beat and feels isolated.
			Assert.All(crew, dn => Assert.True(HasGroupBuff(dn) || crew.Average(c => c.GetStability()) < 0.6f));
			DeadnautAgentGameEntity loner = crew[0];
			Place(loner, FarCell());
			EngineLoop.Run(200);
			Assert.False(HasGroupBuff(loner));
			Assert.Equal(1, loner.GetGameModel<AgentGameModel>().SituationEnvironment[AgentManager.SituationFactors.ISOLATION]);

			// The start room falling apart (integrity 20 or less) moves the stability of those inside by their liking for collapse.
			List<DeadnautAgentGameEntity> inside = crew.Skip(1).ToList();
			var before = inside.ToDictionary(dn => dn, dn => dn.GetStability());
			PartitionGameEntity room = Location.StartingPartition;
			while (room.GetGameModel<PartitionGameModel>().StructuralIntegrity > 20)
				room.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BALLISTIC);
			EngineLoop.Run(15);
			foreach (DeadnautAgentGameEntity dn in inside)
			{
				bool likes = dn.GetGameModel<AgentGameModel>().SituationPreference[AgentManager.SituationFactors.COLLAPSE] == 1;
				float after = dn.GetStability();
				Assert.True(likes ? after >= before[dn] : after < before[dn] || before[dn] == 0f, dn.FullName + " likes collapse " + likes + ": " + before[dn] + " -> " + after);
			}

			GameRun.AssertNoErrors();
		}

		[Fact]
		public void OnlyARoomFallingApartHurtsTheCrewAndSoundsTheAlarm() => GameRun.Isolated(RoomDamage);

		static void RoomDamage()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			PartitionGameEntity room = Location.StartingPartition;
			List<DeadnautAgentGameEntity> inside = Crew.Where(dn => dn.OccupiedPartition == room).ToList();
			List<AudioClip> heard = CameraManager.Camera.GetComponent<AudioSource>().oneShots;
			Func<int> alarms = () => heard.Count(clip => clip.name == "environmentDamageAlarm");

			// Idle in the start room (above 10 integrity) the crew keep their health for half a minute, and no alarm sounds.
			var health = inside.Select(dn => dn.Health).ToList();
			float end = TimeManager.Time + 30;
			RunCoarselyUntil(() => TimeManager.Time >= end, 35);
			Assert.Equal(health, inside.Select(dn => dn.Health));
			Assert.Equal(0, alarms());

			// At 10 or below the room hurts those inside, and the alarm sounds.
			while (room.GetGameModel<PartitionGameModel>().StructuralIntegrity > 10)
				room.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BALLISTIC);
			EngineLoop.Run(90);
			Assert.All(inside, dn => Assert.True(dn.Health < health[inside.IndexOf(dn)]));
			Assert.NotEqual(0, alarms());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void APowerControllerGoingDownMidMissionCutsThePowerToTheDoorsOnItsCircuit() => GameRun.Isolated(PowerDown);

		static void PowerDown()
		{
			// Not the diseased campaign, whose controllers are all down from the start.
			MapTests.Deploy(configure: () => CampaignConfigurationUI.SetCampaign(DebugManager.CampaignConfigs.PORTAL));
			MapTests.DismissHelp();

			// With every controller working, a door on a controller's circuit is powered (its line is drawn, not dead).
			Func<GameEntity, PartitionGameModel> room = e => Location.GetPartitionForWorldPosition(e.transform.position).GetGameModel<PartitionGameModel>();
			var (controller, door) = EntityManager.GetEntitiesOfType<PowerControllerGameEntity>()
				.SelectMany(c => EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(d => !d.IsDisabled), (c, d) => (c, d))
				.First(p => LocationModel.PowerGraph[room(p.c)].Contains(((IGameEntityHackable)p.d).OccupiedPartition.GetGameModel<PartitionGameModel>()));
			EngineLoop.Run(15);
			Assert.NotEqual(-1f, ((IGameEntityPowered)door).CurrentPowerLevel);

			// The controller breaks down (as the diseased campaign takes them down): within a moment the door's room reads
			// as power-damaged and the door loses its power.
			controller.GetGameModel<ArtifactGameModel>().SetSystemFunctional(false);
			EngineLoop.Run(15);
			Assert.Equal(-1f, ((IGameEntityPowered)door).CurrentPowerLevel);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void ASentinelFiresOnTheCrewInItsSightAndTheyFightBack() => GameRun.Isolated(Sentinel);

		static void Sentinel()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();

			// A turret is set up among the squad in the start room, as mission events place them: on an empty cell from which
			// most of the squad are in sight and range (furniture blocks sight), the farthest such from the aliens.
			List<DeadnautAgentGameEntity> crew = Crew;
			var enemies = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Select(e => e.transform.position).ToList();
			Func<Point, int> inSight = c => crew.Count(dn => Vector3.Distance(dn.transform.position, Location.ModelToWorldPosition(c)) <= 2f
				&& Location.AreWorldPointsVisible(Location.ModelToWorldPosition(c), dn.transform.position, out bool diagonal) && !diagonal);
			Point cell = Location.GetAvailableCellsInPartition(Location.StartingPartition)
				.Where(c => !LocationModel.ArtifactPositions.ContainsKey(c) && crew.All(dn => Vector3.Distance(dn.transform.position, Location.ModelToWorldPosition(c)) > 0.1f))
				.OrderByDescending(inSight)
				.ThenByDescending(c => enemies.Select(e => Vector3.Distance(e, Location.ModelToWorldPosition(c))).DefaultIfEmpty(99f).Min()).First();
			var model = new ArtifactGameModel();
			model.FromTemplate(Singleton<RootTemplateManager>.Instance.artifacts.templatesWithFurnitureAndCombatProperties().First());
			LocationModel.PlaceArtifact(cell, model);
			var sentinel = EntityManager.GetNewGameEntityForWorld<SentinelGameEntity>(Location.EntityAnchor.transform, Location.ModelToWorldPosition(cell), model);
			var turret = (Combat.ICombatTarget)sentinel;
			int lines = Chat.Length;

			// It picks a crew member in its sight and range as its target and hits them; they shoot back on their own
			// and one calls the contact.
			bool targeted = false;
			Func<bool> hit = () => Combat.Encounter.Log.Records.Any(r => r.Attacker == (Combat.ICombatAttacker)sentinel && crew.Contains(r.Target as DeadnautAgentGameEntity) && r.Damage > 0);
			Func<bool> back = () => Combat.Encounter.Log.Records.Any(r => crew.Contains(r.Attacker as DeadnautAgentGameEntity) && r.Target == turret);
			for (int i = 0; i < 450 && !(targeted && hit() && back()); i++)
			{
				EngineLoop.RunFrame();
				targeted |= crew.Contains(sentinel.Activities?.GetPerformingActivity<SentinelScanActivity>()?.CurrentTarget as DeadnautAgentGameEntity);
			}
			Assert.True(targeted && hit() && back(), $"targeted {targeted} hit {hit()} shot back {back()}: "
				+ string.Join(";", Combat.Encounter.Log.Records.Select(r => (r.Attacker as MonoBehaviour)?.name + ">" + (r.Target as MonoBehaviour)?.name)));
			Assert.Contains(Chat.Skip(lines), line => line.Contains("Contact!"));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void AWatcherPatrolsAndDampensTheSignalInTheSquadsRoom() => GameRun.Isolated(Watcher);

		static void Watcher()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			WatcherGameEntity watcher = EntityManager.GetEntitiesOfType<WatcherGameEntity>().First();

			// On patrol it travels the network from room to room.
			Vector3 from = watcher.transform.position;
			PartitionGameEntity room = Location.StartingPartition;
			RunCoarselyUntil(() => Vector3.Distance(watcher.transform.position, from) > 1f && Location.GetPartitionForWorldPosition(watcher.transform.position) != room, 60);

			// Heading for the squad's room (a patrol stop), it dampens that room's main signal when it arrives.
			GlitchManager.SignalTypes signal = room.PrimarySignal == PlacesTemplateManager.SignalFactors.AUDIO ? GlitchManager.SignalTypes.Audio
				: room.PrimarySignal == PlacesTemplateManager.SignalFactors.DATA ? GlitchManager.SignalTypes.Data : GlitchManager.SignalTypes.Video;
			float before = GlitchManager.GetSignalStrength(signal);
			watcher.Activities.Add(new WatcherMoveActivity(room), 0, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
			RunCoarselyUntil(() => GlitchManager.GetSignalStrength(signal) < before - 0.1f, 60);
			Assert.Same(room, Location.GetPartitionForWorldPosition(watcher.transform.position));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void ASelectivelyDeafCrewMemberIgnoresOrdersUntilTheFlawPasses() => GameRun.Isolated(Deafness);

		static void Deafness()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			MapTests.Press(KeyCode.Alpha1);
			DeadnautAgentGameEntity deaf = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();
			AgentGameModel model = deaf.GetGameModel<AgentGameModel>();
			int lines = Chat.Length;

			// The only flaw in the squad is picked by the chaos manager's next poll: the crew member goes deaf and says so.
			GiveFlaw(deaf, FLAWS.SELECTIVE_DEAFNESS);
			RunCoarselyUntil(() => model.Buffs.Any(b => b is DeafBuff), 75);
			Assert.Contains(deaf.Activities, a => a is FlawSelectiveDeafnessActivity);
			Assert.True(Spoke(deaf, lines));

			// An order to move is not heard.
			PartitionGameEntity room = Location.StartingPartition;
			Point target = Location.GetAvailableCellsInPartition(room).Last();
			var activities = deaf.Activities.ToList();
			MapTests.RightClick(room, Location.ModelToWorldPosition(target));
			Assert.Equal(activities, deaf.Activities.ToList());

			// After 20 to 25 s the deafness ends at a heartbeat and the same order is obeyed.
			RunCoarselyUntil(() => !model.Buffs.Any(b => b is DeafBuff) && !deaf.Activities.Any(a => a is FlawSelectiveDeafnessActivity), 30);
			MapTests.RightClick(room, Location.ModelToWorldPosition(target));
			Assert.Contains(deaf.Activities, a => a is MoveActivity);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void ChaosFlawsFavourTheLessUsedSiphonsNeedNoWitnessesAndTrapsFireOnce() => GameRun.Isolated(ChaosRules);

		static void ChaosRules()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			List<DeadnautAgentGameEntity> crew = Crew;
			// The squad carries the flaws only while the chaos manager is called here, so that its own poll between frames
			// finds none to trigger.
			var flaws = new[] { (crew[0], FLAWS.SIPHON), (crew[1], FLAWS.SUSPICION) };
			Action<System.Action> withFlaws = body =>
			{
				foreach (var (dn, flaw) in flaws)
					GiveFlaw(dn, flaw);
				try
				{
					body();
				}
				finally
				{
					foreach (var (dn, flaw) in flaws)
						DropFlaw(dn, flaw);
				}
			};
			Type chaos = typeof(ChaosManager);
			chaos.GetMethod("Initialise").Invoke(null, null);
			MethodInfo choose = chaos.GetMethod("ChooseNextFlaw", BindingFlags.NonPublic | BindingFlags.Static);
			Func<float> suspicionShare = () => Enumerable.Range(0, 4000).Count(_ => (FLAWS?)choose.Invoke(null, null) == FLAWS.SUSPICION) / 4000f;

			// A siphon with others looking on is called off; one of them remarks on it.
			KnowledgeManager knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
			knowledge.ReceiveIncidentalKnowledge(4000);
			int siphoned = knowledge.Siphoned, lines = Chat.Length;
			EngineLoop.Run(5);
			withFlaws(() => Assert.False(ChaosManager.TriggerFlaw(FLAWS.SIPHON)));
			Assert.Equal(siphoned, knowledge.Siphoned);
			EngineLoop.Run(5);
			Assert.Contains(crew.Skip(1), dn => Spoke(dn, lines));

			// Alone it takes 5% of the available knowledge at most (half that at least), capped at 500; but not in the
			// moment after the chaos manager starts on a location.
			Place(crew[0], FarCell());
			EngineLoop.Run(5);
			chaos.GetMethod("Initialise").Invoke(null, null);
			withFlaws(() => Assert.False(ChaosManager.TriggerFlaw(FLAWS.SIPHON)));
			Assert.Equal(siphoned, knowledge.Siphoned);
			EngineLoop.Run(5);
			int available = knowledge.KnowledgeAvailable;
			withFlaws(() => Assert.True(ChaosManager.TriggerFlaw(FLAWS.SIPHON)));
			int taken = knowledge.Siphoned - siphoned;
			Assert.InRange(taken, (int)(Mathf.Min(500f, available * 0.05f) * 0.5f), (int)Mathf.Min(500f, available * 0.05f));

			// A flaw that triggers is counted and closes the window again: one siphon leaves the two flaws even (no weight
			// drops below 1), three make the siphon a quarter as likely, and once no one carries it, it is never picked.
			withFlaws(() => Assert.InRange(suspicionShare(), 0.45f, 0.55f));
			withFlaws(() => Assert.False(ChaosManager.TriggerFlaw(FLAWS.SIPHON)));
			for (int i = 0; i < 2; i++)
			{
				EngineLoop.Run(5);
				withFlaws(() => Assert.True(ChaosManager.TriggerFlaw(FLAWS.SIPHON)));
			}
			withFlaws(() =>
			{
				Assert.InRange(suspicionShare(), 0.70f, 0.80f);
				DropFlaw(crew[0], FLAWS.SIPHON);
				Assert.Equal(1f, suspicionShare());
			});

			// A trap set for the start (negative minutes) fires at the next chaos check and is used up: a lockdown closes
			// every door, even one hacked open; one set at minute 0 never fires.
			List<TrapTrigger> traps = LocationModel.CampaignMission.TrapTriggers;
			var never = new TrapTrigger(0, TRAPS.POWER_DRAIN);
			traps.Add(new TrapTrigger(-1, TRAPS.LOCKDOWN));
			traps.Add(never);
			Location.GetDoorsAtPoints().Values.First().SetHackState(HackableStates.OPEN);
			ChaosManager.TryTrigger(CHAOS_TYPES.TRAP);
			Assert.Equal(new[] { never }, traps);
			Assert.All(Location.GetDoorsAtPoints().Values, door => Assert.Equal(HackableStates.CLOSED, door.GetHackState()));
			traps.Clear();
			EngineLoop.Run(5);
			GameRun.AssertNoErrors();
		}
	}
}
