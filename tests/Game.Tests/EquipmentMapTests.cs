using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Deadnauts.Missions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Active equipment on the mission map: ping, lure, repulsor, mine, the manual blast shot, stims, fields and
	/// the preferred target; and the rules of power, cooldowns and one stim at a time.</summary>
	public class EquipmentMapTests
	{
		static LocationGameEntity Location => LocationGameEntity.CurrentLocation;

		static List<DeadnautAgentGameEntity> Crew => EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();

		/// <summary>
		/// Deploys with the first card's crew member carrying the named item from the arsenal as primary, equipped on the
		/// ship's bench, and selects that crew member on the map with key 1.
		/// </summary>
		static DeadnautAgentGameEntity DeployWith(string primary)
		{
			MapTests.Deploy(() =>
			{
				GameRun.Click<ChangeEquipmentSlotButton>("UnequipSlotPRIMARY0");
				GameRun.Click<ChangeEquipmentSlotButton>("EquipSlotPRIMARY0");
				CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItems().First(i => i.name == primary));
			});
			MapTests.DismissHelp();
			MapTests.Press(KeyCode.Alpha1);
			DeadnautAgentGameEntity selected = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();
			Assert.Equal(primary, selected.GetGameModel<DeadnautAgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY].name);
			return selected;
		}

		/// <summary>
		/// The mouse over the virtual screen where the game camera shows the world position, as the engine reports it to
		/// the screen's handler; a frame lets the map's cursor follow.
		/// </summary>
		static void PointAt(Vector3 world)
		{
			Vector3 viewport = CameraManager.Camera.WorldToViewportPoint(world);
			Input.SetMousePosition(CameraManager.WorldCamera.ViewportToScreenPoint(new Vector3(viewport.x, viewport.y, 0f)));
			typeof(ScreenMouseHandler).GetMethod("OnMouseOver", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(CameraManager.CameraMousePositionProvider, null);
			EngineLoop.Run(2);
		}

		/// <summary>Holds Ctrl for a frame: the selected crew member's equipment arms its interaction mode.</summary>
		static void Arm()
		{
			Input.SetKey(KeyCode.LeftControl, true);
			EngineLoop.RunFrame();
		}

		/// <summary>A left click, then Ctrl released.</summary>
		static void Fire()
		{
			Input.SetMouseButton(0, true);
			EngineLoop.RunFrame();
			Input.SetMouseButton(0, false);
			EngineLoop.RunFrame();
			Input.SetKey(KeyCode.LeftControl, false);
			EngineLoop.RunFrame();
		}

		/// <summary>The entities under everything else on a cell.</summary>
		static readonly HashSet<Type> Ground = new HashSet<Type> { typeof(PartitionGameEntity), typeof(LocationGameEntity) };

		/// <summary>A free cell of the start room in the crew member's sight, the farthest within the reach given.</summary>
		static Vector3 FreeSpot(DeadnautAgentGameEntity user, float reach)
		{
			return Location.GetAvailableCellsInPartition(Location.StartingPartition)
				.Select(c => Location.ModelToWorldPosition(c))
				.Where(w => Vector3.Distance(w, user.transform.position) <= reach && Vector3.Distance(w, user.transform.position) > 0.2f)
				.Where(w => Location.AreWorldPointsVisible(user.transform.position, w, out bool diagonal) && !diagonal)
				.Where(w => Location.GetGameEntityAtPosition(Location.WorldToModelPosition(w), Ground) == null)
				.OrderByDescending(w => Vector3.Distance(w, user.transform.position)).First();
		}

		static float Stat(DeadnautAgentGameEntity agent, StatTracker.Stats stat)
		{
			var agents = (System.Collections.IDictionary)Player.Scene.Get(DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker, "agents");
			var stats = (Dictionary<StatTracker.Stats, float>)Player.Scene.Get(agents[agent.GetGameModel<AgentGameModel>().FullName], "agentStats");
			return stats[stat];
		}

		[Fact]
		public void APingFromTheActiveSensorIsCountedAndPaidForUntilThePowerRunsOut() => GameRun.Isolated(Ping);

		static void Ping()
		{
			DeadnautAgentGameEntity pinger = DeployWith("Base active sensor");
			Vector3 spot = FreeSpot(pinger, 0.5f);
			PointAt(spot);
			Arm();
			Assert.True(GameEntityInteractionsRenderer.IsInteractionModeActive<PingInteractionMode>());
			float reserve = pinger.CurrentReserve;
			Fire();
			Assert.False(GameEntityInteractionsRenderer.IsInteractionModeActive());
			Assert.Equal(1f, Stat(pinger, StatTracker.Stats.SENSOR_PINGS));
			Assert.True(pinger.CurrentReserve < reserve, "no power spent");

			// With the reserve spent the sensor does not arm.
			while (pinger.UsePower(1f, false))
				continue;
			Arm();
			Assert.False(GameEntityInteractionsRenderer.IsInteractionModeActive());
			Fire();
			Assert.Equal(1f, Stat(pinger, StatTracker.Stats.SENSOR_PINGS));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void ALureFromTheProjectorAppearsAtTheCursor() => GameRun.Isolated(Lure);

		static void Lure()
		{
			DeadnautAgentGameEntity lurer = DeployWith("Base projector");
			Vector3 spot = FreeSpot(lurer, 0.6f);
			PointAt(spot);
			// The middle button arms the mode as it goes down and fires it as it comes up.
			Input.SetMouseButton(2, true);
			EngineLoop.RunFrame();
			Assert.True(GameEntityInteractionsRenderer.IsInteractionModeActive<LureInteractionMode>());
			float reserve = lurer.CurrentReserve;
			Input.SetMouseButton(2, false);
			EngineLoop.RunFrame();
			LureAgentGameEntity lure = EntityManager.GetEntitiesOfType<LureAgentGameEntity>().Single();
			Assert.True(Vector3.Distance(new Vector3(lure.transform.position.x, 0f, lure.transform.position.z), new Vector3(spot.x, 0f, spot.z)) < 0.3f, "lure at " + lure.transform.position + ", aimed at " + spot);
			Assert.True(lurer.CurrentReserve < reserve, "no power spent");
			GameRun.AssertNoErrors();
		}

		/// <summary>An enemy of the derelict brought beside the crew member, a cell away in the direction given.</summary>
		static EnemyAgentGameEntity EnemyBeside(DeadnautAgentGameEntity user, out Vector3 at)
		{
			EnemyAgentGameEntity enemy = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First(e => !e.IsDead);
			at = FreeSpot(user, 0.45f);
			enemy.transform.position = at;
			return enemy;
		}

		[Fact]
		public void TheRepulsorPushesBackAndStunsAnEnemyInItsWave() => GameRun.Isolated(Repulse);

		static void Repulse()
		{
			DeadnautAgentGameEntity user = DeployWith("Base repulsor");
			Vector3 at;
			EnemyAgentGameEntity enemy = EnemyBeside(user, out at);
			PointAt(at);
			Arm();
			Assert.True(GameEntityInteractionsRenderer.IsInteractionModeActive<RepulsorInteractionMode>());
			Fire();
			// The wave reaches it within a second of game time.
			for (int i = 0; i < 60 && !enemy.Activities.IsPerformingActivity<PreventMovementActivity>(); i++)
				EngineLoop.RunFrame();
			Assert.True(enemy.Activities.IsPerformingActivity<PreventMovementActivity>(), "not stunned");
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void AMineIsPlacedAtTheCursorOnePerCrewMember() => GameRun.Isolated(Mine);

		static void Mine()
		{
			DeadnautAgentGameEntity miner = DeployWith("Proximity mine");
			ArtifactGameModel mine = miner.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
			Vector3 spot = FreeSpot(miner, 0.45f);
			PointAt(spot);
			Arm();
			Assert.True(GameEntityInteractionsRenderer.IsInteractionModeActive<PlaceMineInteractionMode>());
			float reserve = miner.CurrentReserve;
			Fire();
			MineGameEntity placed = EntityManager.GetEntitiesOfType<MineGameEntity>().Single();
			Assert.True(Vector3.Distance(placed.transform.position, new Vector3(spot.x, 0f, spot.z)) < 0.3f, "mine at " + placed.transform.position + ", aimed at " + spot);
			Assert.Equal(reserve - mine.GetPowerUseActive(), miner.CurrentReserve, 0);

			// While that mine lies there the crew member places no other.
			PointAt(Location.ModelToWorldPosition(Location.WorldToModelPosition(miner.transform.position)));
			Arm();
			Assert.False(GameEntityInteractionsRenderer.IsInteractionModeActive());
			Fire();
			Assert.Single(EntityManager.GetEntitiesOfType<MineGameEntity>());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void TheLauncherFiresABlastShotAtTheCursorThenCoolsDown() => GameRun.Isolated(Blast);

		static void Blast()
		{
			DeadnautAgentGameEntity shooter = DeployWith("Light launcher");
			ArtifactGameModel launcher = shooter.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
			Vector3 at;
			EnemyAgentGameEntity enemy = EnemyBeside(shooter, out at);
			float health = enemy.Health;
			PointAt(at);
			Arm();
			Assert.True(GameEntityInteractionsRenderer.IsInteractionModeActive<ManualRangeAttackInteractionMode>());
			float reserve = shooter.CurrentReserve;
			Fire();
			Assert.Equal(reserve - launcher.GetPowerUseActive(), shooter.CurrentReserve, 0);

			// At once the launcher is not ready again.
			Arm();
			Assert.False(GameEntityInteractionsRenderer.IsInteractionModeActive());
			Fire();
			// The charge bursts on it within a second of game time.
			for (int i = 0; i < 60 && enemy.Health >= health; i++)
				EngineLoop.RunFrame();
			Assert.True(enemy.Health < health, "no blast damage");
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void TheStimKeyStimulatesTheSelectedCrewOneStimAtATime() => GameRun.Isolated(Stims);

		static void Stims()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			MapTests.Press(KeyCode.Alpha1);
			DeadnautAgentGameEntity user = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Single();
			AgentGameModel model = user.GetGameModel<AgentGameModel>();
			ArtifactGameModel stim = model.EquippedStimItems[0];
			var boost = stim.GetStimulantBonuses().First();
			int before = model.GetVAWG(boost.Key);
			MapTests.Press(KeyCode.LeftBracket);
			Assert.Single(model.Buffs.OfType<StimBuff>());
			Assert.True(model.GetVAWG(boost.Key) > before, boost.Key + " not raised");

			// A second stim is refused while the first works.
			BuffData first = model.Buffs.OfType<StimBuff>().Single();
			MapTests.Press(KeyCode.LeftBracket);
			Assert.Same(first, model.Buffs.OfType<StimBuff>().Single());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void AFieldIsCastOnTheClickedCrewMateAndCancelledOnOneself() => GameRun.Isolated(Field);

		static void Field()
		{
			DeadnautAgentGameEntity caster = DeployWith("Base field");
			// A crew mate stands on a free cell beside the caster, in sight.
			DeadnautAgentGameEntity mate = Crew.First(c => c != caster);
			mate.transform.position = FreeSpot(caster, 0.45f);
			EngineLoop.Run(2);
			CtrlClickOn(mate);
			Assert.True(caster.Activities.IsPerformingActivity<CastFieldsActivity>());
			GameRun.RunUntil(() => Player.Scene.Get(mate, "fieldThrownBy") == caster, 5);

			// A click on the caster's own cell cancels the fields, which fade away.
			CtrlClickOn(caster);
			GameRun.RunUntil(() => Player.Scene.Get(mate, "fieldThrownBy") == null, 5);
			GameRun.AssertNoErrors();
		}

		static void CtrlClickOn(AgentGameEntity agent)
		{
			PointAt(Location.ModelToWorldPosition(agent.ModelPosition));
			Arm();
			Fire();
		}

		[Fact]
		public void ARightClickOnASeenCombatTargetTogglesItAsThePreferredTarget() => GameRun.Isolated(Preferred);

		static void Preferred()
		{
			MapTests.Deploy();
			MapTests.DismissHelp();
			MapTests.Press(KeyCode.BackQuote);
			// A shut door the crew can see is a combat target; the first entity on its cell. The map decides whether the
			// crew sees a door from the start room and whether it stands open (an open door is no target), so a crew member
			// steps beside the nearest door when none is in sight, and the door is sealed shut.
			DoorGameEntity door = EntityManager.GetEntitiesOfType<DoorGameEntity>()
				.Where(d => Location.GetGameEntityAtPosition(Location.WorldToModelPosition(d.transform.position), Ground) == d)
				.Where(d => ((Combat.ICombatTarget)d).IsValidTarget || d.CanDoorBeClosed())
				.OrderByDescending(d => d.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible)
				.ThenByDescending(d => ((Combat.ICombatTarget)d).IsValidTarget)
				.ThenBy(d => Vector3.Distance(d.transform.position, Crew[0].transform.position)).First();
			if (door.GetVisibilityToEntityType<DeadnautAgentGameEntity>() != GameEntity.GameEntityVisibilityStates.Visible)
				Crew[0].transform.position = Location.ModelToWorldPosition(Location.GetAccessiblePointsAroundPoint(Location.WorldToModelPosition(door.transform.position), false).First());
			door.SealDoor();
			GameRun.RunUntil(() => ((Combat.ICombatTarget)door).IsValidTarget && door.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible, 10);
			PointAt(Location.ModelToWorldPosition(Location.WorldToModelPosition(door.transform.position)));
			RightClick();
			Assert.All(Crew, c => Assert.Same(door, c.Activities.GetPerformingActivity<RememberPreferredCombatTargetActivity>()?.PreferredTarget));
			// A second right click on it forgets it.
			RightClick();
			Assert.DoesNotContain(Crew, c => c.Activities.IsPerformingActivity<RememberPreferredCombatTargetActivity>());
			GameRun.AssertNoErrors();
		}

		static void RightClick()
		{
			Input.SetMouseButton(1, true);
			EngineLoop.RunFrame();
			Input.SetMouseButton(1, false);
			EngineLoop.RunFrame();
		}
	}
}
