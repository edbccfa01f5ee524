using System;
using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The derelict's own features on the mission map: a captured crew member rescued, portals that teleport and
	/// spawn enemies, ghosts of dead crew, the relics that raise their enemies again.</summary>
	public class MapFeaturesTests
	{
		static LocationGameEntity Location => LocationGameEntity.CurrentLocation;

		static List<DeadnautAgentGameEntity> Crew => EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();

		/// <summary>A new campaign of the given kind, deployed to its first derelict, the map help dismissed.</summary>
		static void Deploy(DebugManager.CampaignConfigs kind)
		{
			MapTests.Deploy(configure: () => CampaignConfigurationUI.SetCampaign(kind));
			MapTests.DismissHelp();
			GameRun.AssertNoErrors();
		}

		/// <summary>A crew member set down on a free cell beside a model point.</summary>
		static void StandBeside(DeadnautAgentGameEntity crew, Point point)
		{
			Point spot = Location.GetAccessiblePointsAroundPoint(point, false, true).First();
			crew.transform.position = Location.ModelToWorldPosition(spot);
		}

		/// <summary>Runs until the condition holds, at most the given seconds of game time, in frames of a tenth of a
		/// second (a slow machine's rate) so long waits of the game's own clocks take fewer frames.</summary>
		static void Wait(Func<bool> condition, float seconds)
		{
			float step = EngineLoop.FrameStep;
			EngineLoop.FrameStep = 0.1f;
			try
			{
				for (float t = 0; t < seconds && !condition(); t += EngineLoop.FrameStep)
					EngineLoop.RunFrame();
			}
			finally
			{
				EngineLoop.FrameStep = step;
			}
			Assert.True(condition(), "condition not reached in " + seconds + " s of game time");
		}

		[Fact]
		public void ATeammateRescuesTheCapturedCrewMember() => GameRun.Isolated(Rescue);

		static void Rescue()
		{
			Deploy(DebugManager.CampaignConfigs.ENHANCED);
			var model = Location.GetGameModel<LocationGameModel>();

			// A crew member falls to the enhanced; with no prison aboard they are not taken.
			DeadnautAgentGameEntity victim = Crew[1];
			var victimModel = victim.GetGameModel<DeadnautAgentGameModel>();
			((ICombatTarget)victim).TakeDamage(10000f);
			Assert.True(victimModel.IsDead);
			Assert.Equal(4, Crew.Count);
			if (!Location.GetPrisonRooms().Any())
				for (int i = 0; i < 100; i++)
					Assert.False(Location.TryCaptureDeadnaut(victim));

			// A small room away from the crew, explored, its doors sealed, is a prison: taken alive, they wait there.
			// (Which doors stand open depends on the map and the crew's first moves, so the doors are sealed here.)
			PartitionGameModel prison = model.PartitionsKnowableAccessibleRoomsOnly.FirstOrDefault(p => p.StructuralIntegrity > 20
				&& (p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CELL || p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
				&& MissionBuilder.GetDoorsInAndAroundPartition(model, p).Count == p.connections.Count
				&& !Crew.Any(c => c.OccupiedPartition == Location.PartitionsByModel[p]));
			Assert.NotNull(prison);
			foreach (ArtifactGameModel door in MissionBuilder.GetDoorsInAndAroundPartition(model, prison))
				EntityManager.ModelToEntity<DoorGameEntity>(door).SealDoor();
			Location.PartitionsByModel[prison].SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
			for (int i = 0; i < 500 && EntityManager.GetSingleEntityOfType<CapturedDeadnautAgentGameEntity>() == null; i++)
				Location.TryCaptureDeadnaut(victim);
			CapturedDeadnautAgentGameEntity captured = EntityManager.GetSingleEntityOfType<CapturedDeadnautAgentGameEntity>();
			Assert.NotNull(captured);
			Assert.Contains(prison, Location.GetPrisonRooms());
			Assert.Contains(Location.GetPartitionForWorldPosition(captured.transform.position).GetGameModel<PartitionGameModel>(), Location.GetPrisonRooms());
			Assert.Equal(victimModel.SecondName, captured.CapturedCharacterName);

			// A teammate reaches them: the captured crew member is back in the squad, weakened, on their card.
			StandBeside(Crew[0], Location.WorldToModelPosition(captured.transform.position));
			GameRun.RunUntil(() => Crew.Count == 5, 30);
			DeadnautAgentGameEntity freed = Crew.Single(c => c.GetGameModel<DeadnautAgentGameModel>() == victimModel);
			Assert.False(victimModel.IsDead);
			Assert.Null(EntityManager.GetSingleEntityOfType<CapturedDeadnautAgentGameEntity>());
			Assert.Same(freed.gameObject, CardViewControl.GetCardViewControlForDeadnautModel(victimModel).DockedGameObject);
			EngineLoop.Run(5);
			Assert.Equal(0.5f, freed.HealthAsPercentage, 2);

			// One capture per derelict.
			DeadnautAgentGameEntity second = Crew.First(c => c != freed);
			((ICombatTarget)second).TakeDamage(10000f);
			for (int i = 0; i < 100; i++)
				Assert.False(Location.TryCaptureDeadnaut(second));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void APortalTeleportsTheCrewMemberOnIt() => GameRun.Isolated(Teleport);

		static void Teleport()
		{
			Deploy(DebugManager.CampaignConfigs.PORTAL);
			// The portal nearest the start room; the rooms around it, its own among them (any of them may be the landing
			// room), are explored and cleared of enemies.
			PortalGameEntity portal = EntityManager.GetEntitiesOfType<PortalGameEntity>()
				.OrderBy(p => Vector3.Distance(p.transform.position, Location.StartingPartition.transform.position)).First();
			var near = Location.Partitions.Values.Where(p => !p.IsCorridor && p.IsAccessible
				&& Vector3.Distance(p.transform.position, portal.transform.position) <= 8f).ToList();
			foreach (PartitionGameEntity room in near)
				room.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
			foreach (EnemyAgentGameEntity enemy in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(e => near.Contains(e.OccupiedPartition)).ToList())
				enemy.Delete();

			// A crew member steps on it; within moments they leap from it in one frame (no walk) and stand in an explored room.
			DeadnautAgentGameEntity traveller = Crew[0];
			traveller.transform.position = portal.transform.position;
			Vector3 was = traveller.transform.position;
			bool leapt = false;
			GameRun.RunUntil(() =>
			{
				leapt |= Vector3.Distance(traveller.transform.position, was) > 0.5f;
				was = traveller.transform.position;
				return leapt;
			}, 30);
			EngineLoop.Run(15);
			PartitionGameEntity landed = traveller.OccupiedPartition;
			Assert.Contains(landed, near);
			Assert.Equal(PartitionGameEntity.ExplorationStates.Explored, landed.ExplorationState);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void TheSpawnerSendsEnemiesThroughThePortals() => GameRun.Isolated(Spawn);

		static void Spawn()
		{
			Deploy(DebugManager.CampaignConfigs.PORTAL);
			var model = Location.GetGameModel<LocationGameModel>();
			Assert.Single(EntityManager.GetEntitiesOfType<EnemySpawnerGameEntity>());
			List<Point> spawners = Location.GetEnemySpawnersAtPoints().Keys.ToList();

			// Above one enemy per room the portals stay quiet.
			var aboard = model.Enemies.Keys.ToList();
			Assert.True(aboard.Count > model.PartitionsKnowableAccessibleRoomsOnly.Count);
			EngineLoop.Run(150);
			Assert.Empty(model.Enemies.Keys.Except(aboard));

			// With the enemies dead, new ones come out beside the portals.
			foreach (EnemyAgentGameEntity enemy in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().ToList())
				((ICombatTarget)enemy).TakeDamage(10000f);
			Assert.Empty(model.Enemies);
			GameRun.RunUntil(() => model.Enemies.Count > 0, 20);
			Point at = model.Enemies.Values.Single();
			Assert.True(spawners.Any(s => MapTests.CellsApart(s, at) == 1), at + " not beside " + string.Join(",", spawners));

			// A portal shot down leaves the derelict and no longer spawns.
			PortalGameEntity portal = EntityManager.GetEntitiesOfType<PortalGameEntity>().First();
			var portalModel = portal.GetGameModel<ArtifactGameModel>();
			for (int i = 0; i < 50 && ((ICombatTarget)portal).IsValidTarget; i++)
				((ICombatTarget)portal).TakeDamage(1f);
			Assert.False(((ICombatTarget)portal).IsValidTarget);
			Assert.DoesNotContain(portalModel, Location.GetEnemySpawnersAtPoints().Values);
			Assert.DoesNotContain(portal, EntityManager.GetEntitiesOfType<PortalGameEntity>());
			GameRun.AssertNoErrors();
		}

		/// <summary>A relic with an enemy aboard: one of its enemies falls and within a minute stands again beside it.</summary>
		static MysteriousArtifactGameEntity RaisesItsFallenEnemy()
		{
			var model = Location.GetGameModel<LocationGameModel>();
			MysteriousArtifactGameEntity relic = EntityManager.GetEntitiesOfType<MysteriousArtifactGameEntity>()
				.First(r => r.GetGameModel<ArtifactGameModel>().GetControlledEnemies().Any(e => model.Enemies.ContainsKey(e)));
			Point relicAt = Location.WorldToModelPosition(relic.transform.position);
			EnemyAgentGameModel bound = relic.GetGameModel<ArtifactGameModel>().GetControlledEnemies().First(e => model.Enemies.ContainsKey(e));
			((ICombatTarget)EntityManager.ModelToEntity<EnemyAgentGameEntity>(bound)).TakeDamage(10000f);
			Assert.True(bound.IsDead);
			Assert.False(model.Enemies.ContainsKey(bound));
			Wait(() => model.Enemies.ContainsKey(bound), 62);
			Assert.False(bound.IsDead);
			Point at = model.Enemies[bound];
			Assert.True(MapTests.CellsApart(relicAt, at) == 1, at + " not beside " + relicAt);
			Assert.NotNull(EntityManager.ModelToEntity<EnemyAgentGameEntity>(bound));
			return relic;
		}

		[Fact]
		public void ARelicRaisesItsFallenEnemyUntilShotDown() => GameRun.Isolated(Relic);

		static void Relic()
		{
			Deploy(DebugManager.CampaignConfigs.SPECTRE);
			MysteriousArtifactGameEntity relic = RaisesItsFallenEnemy();
			var relicModel = relic.GetGameModel<ArtifactGameModel>();

			// Shot down, the relic leaves the derelict and raises no one.
			for (int i = 0; i < 50 && ((ICombatTarget)relic).IsValidTarget; i++)
				((ICombatTarget)relic).TakeDamage(1f);
			Assert.False(((ICombatTarget)relic).IsValidTarget);
			Assert.DoesNotContain(relicModel, Location.GetMysteriousArtifactsAtPoints().Values);
			Assert.DoesNotContain(relic, EntityManager.GetEntitiesOfType<MysteriousArtifactGameEntity>());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void ARelicOfALaterMissionRaisesOnlyItsOwnEnemies() => GameRun.Isolated(RelicLater);

		static void RelicLater()
		{
			// The relics' enemies fall in the first mission, which ends by extraction; the next mission is deployed to.
			Deploy(DebugManager.CampaignConfigs.SPECTRE);
			var first = Location.GetGameModel<LocationGameModel>();
			var fallen = EntityManager.GetEntitiesOfType<MysteriousArtifactGameEntity>()
				.SelectMany(r => r.GetGameModel<ArtifactGameModel>().GetControlledEnemies()).Where(e => first.Enemies.ContainsKey(e)).ToList();
			Assert.NotEmpty(fallen);
			foreach (var enemy in fallen)
				((ICombatTarget)EntityManager.ModelToEntity<EnemyAgentGameEntity>(enemy)).TakeDamage(10000f);
			MissionEndTests.ExtractFromMap();
			MissionEndTests.ToMap();

			// There a relic raises its own fallen enemy; the first mission's stay down.
			RaisesItsFallenEnemy();
			GameRun.AssertNoErrors();
			Assert.All(fallen, e => Assert.True(e.IsDead));
		}

		[Fact]
		public void TheGhostOfADeadCrewMemberFollowsTheCrew() => GameRun.Isolated(Ghost);

		static void Ghost()
		{
			Deploy(DebugManager.CampaignConfigs.SPECTRE);
			Assert.Empty(EntityManager.GetEntitiesOfType<GhostAgentGameEntity>());

			// A crew member dies; the derelict's preparation gives each dead crew member a ghost in a room away from the start.
			DeadnautAgentGameEntity lost = Crew[1];
			DeadnautAgentGameModel dead = lost.GetGameModel<DeadnautAgentGameModel>();
			((ICombatTarget)lost).TakeDamage(10000f);
			Assert.Contains(dead, DomainGameEntity.CurrentDomain.KnowledgeManager.GetDeadDeanauts());
			GhostAgentGameEntity.AddGhostsToLocation(Location);
			GhostAgentGameEntity ghost = EntityManager.GetEntitiesOfType<GhostAgentGameEntity>().Single();
			Assert.Equal(dead.SecondName, ghost.DeadCharacterName);
			PartitionGameEntity haunt = Location.GetPartitionForWorldPosition(ghost.transform.position);
			Assert.NotSame(Location.StartingPartition, haunt);
			Assert.False(haunt.IsCorridor);
			EngineLoop.Run(30);
			Assert.Null(ghost.Activities.GetPerformingActivity<FollowActivity>());

			// A crew member comes upon it: from then on it follows them (the derelict's enemies gone, so none strikes them down).
			foreach (EnemyAgentGameEntity enemy in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().ToList())
				enemy.Delete();
			DeadnautAgentGameEntity seer = Crew[0];
			StandBeside(seer, Location.WorldToModelPosition(ghost.transform.position));
			GameRun.RunUntil(() => ghost.Activities.GetPerformingActivity<FollowActivity>() != null, 20);
			Point far = Location.GetAvailableCellsInPartition(haunt).OrderByDescending(c => Vector3.Distance(Location.ModelToWorldPosition(c), ghost.transform.position)).First();
			seer.transform.position = Location.ModelToWorldPosition(far);
			float apart = Vector3.Distance(seer.transform.position, ghost.transform.position);
			GameRun.RunUntil(() => Vector3.Distance(seer.transform.position, ghost.transform.position) < apart / 2, 20);
			GameRun.AssertNoErrors();
		}
	}
}
