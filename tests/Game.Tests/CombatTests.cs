using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Enemies and combat on the mission map: an enemy sights, closes on and strikes the crew; the crew's fire
	/// kills an enemy; the rules of hits, damage modifiers, critical effects and the combat stats.</summary>
	public class CombatTests
	{
		/// <summary>A new campaign of the diseased kind (its shambling melee enemies), deployed to its first derelict, with the
		/// map help dismissed.</summary>
		static void Deploy()
		{
			MapTests.Deploy(configure: () => CampaignConfigurationUI.SetCampaign(DebugManager.CampaignConfigs.DISEASED));
			MapTests.DismissHelp();
			Assert.Equal(AgentTemplate.AgentVariants.DISEASED, Enemies.First().GetGameModel<AgentGameModel>().template.baseVariantType);
		}

		static LocationGameEntity Location => LocationGameEntity.CurrentLocation;

		static List<DeadnautAgentGameEntity> Crew => EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();

		static List<EnemyAgentGameEntity> Enemies => EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(e => !e.IsDead).ToList();

		static float Stat(DeadnautAgentGameEntity deadnaut, StatTracker.Stats stat) =>
			DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.GetRawStats()[deadnaut.FullName].agentStats[stat];

		/// <summary>
		/// An enemy steps into the start room on a free cell in sight of the given crew member, about the given number of
		/// cells away and in sight of as many others as can be, leaving the walk it was on.
		/// </summary>
		static EnemyAgentGameEntity BringEnemy(int cells, DeadnautAgentGameEntity toward)
		{
			EnemyAgentGameEntity enemy = Enemies.First();
			List<Point> taken = Crew.Select(c => c.ModelPosition).ToList();
			Func<Point, DeadnautAgentGameEntity, bool> sight = (c, d) =>
			{
				bool blocked;
				return Location.AreWorldPointsVisible(Location.ModelToWorldPosition(c), d.transform.position, out blocked) && !blocked;
			};
			Point cell = Location.GetAvailableCellsInPartition(Location.StartingPartition).Where(c => !taken.Contains(c) && sight(c, toward))
				.OrderBy(c => Math.Abs(MapTests.CellsApart(c, toward.ModelPosition) - cells))
				.ThenByDescending(c => Crew.Count(d => sight(c, d))).First();
			enemy.Activities.RemoveAllActivitiesOfType<MoveActivity>();
			enemy.transform.position = Location.ModelToWorldPosition(cell);
			return enemy;
		}

		/// <summary>Runs frames (game time, a fixed step each) until the condition holds; fails with what the enemy was doing.</summary>
		static void Until(Func<bool> condition, float seconds, EnemyAgentGameEntity enemy)
		{
			for (int frame = 0; frame < seconds / EngineLoop.FrameStep && !condition(); frame++)
				EngineLoop.RunFrame();
			Assert.True(condition(), "not reached in " + seconds + " s of game time; enemy " + enemy.ModelPosition + " health " + enemy.Health + " doing "
				+ string.Join(",", enemy.Activities.Select(a => a.GetType().Name)) + " sees " + string.Join(",", enemy.GetVisibleGameEntities().Select(e => e.GetType().Name))
				+ "; crew " + string.Join(",", Crew.Select(c => c.ModelPosition + ":" + c.Health + ":" + string.Join("/", c.Activities.Select(a => a.GetType().Name)))) + "; records " + Combat.Encounter.Log.Records.Count);
		}

		/// <summary>Totals of damage agree to a hundredth (sums of floats taken in another order).</summary>
		static void Near(float expected, float actual) => Assert.True(Math.Abs(expected - actual) < 0.01f, expected + " != " + actual);

		/// <summary>The crew's reaction buttons: with Shift held the rule goes to the whole squad.</summary>
		static void SquadReaction(int rule)
		{
			Input.SetKey(KeyCode.LeftShift, true);
			Crew[0].SetReactionRule(rule);
			Input.SetKey(KeyCode.LeftShift, false);
		}

		[Fact]
		public void AnEnemySightsClosesOnAndStrikesDownTheCrew() => GameRun.Isolated(EnemyAttacks);

		static void EnemyAttacks()
		{
			Deploy();
			// The squad holds its fire; an enemy comes into the start room out of reach of its claws.
			// It comes in sight of a crew member whose stealth mutations have cut to 10 at most (a squad all of stealth experts
			// it would not make out for minutes; an expert's skill, shown capped at 100, takes a few cuts).
			SquadReaction(0);
			DeadnautAgentGameEntity loud = Crew[0];
			AgentGameModel model = loud.GetGameModel<AgentGameModel>();
			BackstorySkill stealth = model.SkillBonuses.Keys.First(k => k.label == Skills.STEALTH);
			while (model.SkillBonuses[stealth] > 10)
			{
				model.ApplySkillMutation(stealth, 0.1f);
				model.InvalidateSkillBonusCache();
			}
			loud.FlushBonusCache();
			EnemyAgentGameEntity enemy = BringEnemy(3, loud);
			float crewHealth = Crew.Sum(c => c.Health);
			var seen = new HashSet<string>();
			bool sighted = false;
			Func<Combat.Encounter.Log.Record, bool> blow = r => r.AttackerAsAgent == enemy && r.TargetAsAgent is DeadnautAgentGameEntity;

			// It notices the crew by sight (whether or not they have made it out yet), closes in if it must (walking or
			// leaping) and strikes.
			Until(() =>
			{
				seen.UnionWith(enemy.Activities.Select(a => a.GetType().Name));
				sighted |= enemy.GetVisibleGameEntities().Any(e => e is DeadnautAgentGameEntity);
				return Combat.Encounter.Log.Records.Any(blow);
			}, 30, enemy);
			Assert.True(sighted);
			Assert.Contains("AttackActivity", seen);
			var victim = (DeadnautAgentGameEntity)Combat.Encounter.Log.Records.First(blow).TargetAsAgent;
			Assert.True(Crew.Sum(c => c.Health) < crewHealth);
			Assert.True(Stat(victim, StatTracker.Stats.DAMAGE_RECEIVED) > 0);

			// Wounded to its last point, the crew member falls to the next blows, and the death is counted.
			((Combat.ICombatTarget)victim).TakeDamage(victim.Health - 1);
			Until(() => victim.IsDead, 20, enemy);
			Assert.True(Combat.Encounter.Log.Records.Last(r => r.TargetAsAgent == victim).AttackerAsAgent == enemy);
			Assert.Equal(1, Stat(victim, StatTracker.Stats.DEATHS));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void TheCrewShootsDownAnEnemyAndTheKillIsCounted() => GameRun.Isolated(CrewKill);

		static void CrewKill()
		{
			Deploy();
			// A wounded enemy in the start room, a few cells from the squad, which fires on sight; it stays off its patrol,
			// which could take it out of sight before the squad makes it out.
			EnemyAgentGameEntity enemy = BringEnemy(3, Crew[0]);
			enemy.Activities.RemoveAllActivitiesOfType<PatrolActivity>();
			((Combat.ICombatTarget)enemy).TakeDamage(enemy.Health * 0.9f);
			Func<List<Combat.Encounter.Log.Record>> hits = () => Combat.Encounter.Log.Records.Where(r => r.TargetAsAgent == enemy).ToList();
			int landed = 0;
			Until(() =>
			{
				if (enemy.IsDead)
					return true;
				landed = hits().Count;
				return false;
			}, 60, enemy);

			// Shots hit it; the one whose shot killed it has the kill (a death by burns or bad air is nobody's kill).
			Assert.NotEmpty(hits());
			bool shot = hits().Count > landed;
			var killer = hits().Last().AttackerAsAgent as DeadnautAgentGameEntity;
			shot &= killer != null;
			if (shot)
				Assert.Equal(1, Stat(killer, StatTracker.Stats.ENEMIES_KILLED));
			Assert.Equal(shot ? 1 : 0, Crew.Sum(c => Stat(c, StatTracker.Stats.ENEMIES_KILLED)));
			// The squad has all the damage its shots did (on it, or on a turret or another alien they fired on meanwhile).
			Near(Combat.Encounter.Log.Records.Where(r => r.AttackerAsAgent is DeadnautAgentGameEntity).Sum(r => r.Damage), Crew.Sum(c => Stat(c, StatTracker.Stats.DAMAGE_ON_ENEMY)));
			GameRun.AssertNoErrors();
		}

		/// <summary>One strike or shot of the attack from the attacker at the target, on its line, run until it is over;
		/// returns the attacker's hits logged meanwhile.</summary>
		static List<Combat.Encounter.Log.Record> Strike(Combat.Attack attack, Combat.ICombatAttacker attacker, Combat.ICombatTarget target)
		{
			int before = Combat.Encounter.Log.Records.Count;
			var projectile = new Combat.Projectile(attack, attacker, target, attacker.Position, target.Position);
			projectile.Destination = target.Position;
			projectile.UpdateDirection();
			Combat.Projectile.RegisterProjectile(projectile);
			EngineLoop.Run(15);
			return Combat.Encounter.Log.Records.Skip(before).Where(r => r.Attacker == attacker).ToList();
		}

		static float Angle(Vector3 a, Vector3 b) => (float)(Math.Acos(Math.Min(1f, Vector3.Dot(a.normalized, b.normalized))) * 180 / Math.PI);

		[Fact]
		public void HitDamageFollowsTheDifficultyForWhoeverStrikes() => GameRun.Isolated(Damage);

		static void Damage()
		{
			Deploy();
			SquadReaction(0);
			// An enemy beside a crew member, the two trading blows.
			DeadnautAgentGameEntity deadnaut = Crew[0];
			EnemyAgentGameEntity enemy = BringEnemy(1, deadnaut);
			var blade = new Combat.MeleeAttack();
			blade.SetAttackParameters(() => 1f, () => 1f, 0f, () => 1f, () => 0f, 4, true, 1);
			blade.SetAttackPenetrationAndDamage(new Dictionary<ArtifactTemplateManager.DamageMethods, int> { { ArtifactTemplateManager.DamageMethods.MELEE, 4 } },
				new Dictionary<ArtifactTemplateManager.DamageEffects, int> { { ArtifactTemplateManager.DamageEffects.BASE, 3 } });
			var modes = new[] { DomainGameEntity.DifficultyModes.Easy, DomainGameEntity.DifficultyModes.Normal, DomainGameEntity.DifficultyModes.Hard, DomainGameEntity.DifficultyModes.Extreme };
			float[] crewTable = { 1.75f, 1.5f, 1f, 0.5f }, enemyTable = { 0.4f, 0.7f, 1f, 1.5f };
			for (int i = 0; i < modes.Length; i++)
			{
				CampaignConfigurationUI.SetDifficulty(modes[i]);
				// Held by a stun, the enemy stands for the blows.
				enemy.ApplyDebugCrit(ArtifactTemplateManager.DamageCriticals.STUN);
				EngineLoop.Run(2);

				// A crew member's blow on an enemy (a blade of set penetration and damage, against its armour): times the
				// crew's factor, at least 1. (A critical may follow the blow with a second hit.)
				float dealt = Stat(deadnaut, StatTracker.Stats.DAMAGE_ON_ENEMY);
				float expected = Mathf.Max(1, crewTable[i] * Combat.Attack.GetDamageUsingModel(blade.ModelPenetrations, blade.ModelDamageTypes, enemy));
				var hits = Strike(blade, deadnaut, enemy);
				Assert.Same(enemy, hits[0].TargetAsAgent);
				Assert.Equal(expected, hits[0].Damage, 3);
				Near(dealt + hits.Sum(r => r.Damage), Stat(deadnaut, StatTracker.Stats.DAMAGE_ON_ENEMY));

				// An enemy's claw on the crew: times the enemy's factor; the health lost is at least 1.
				float health = deadnaut.Health, received = Stat(deadnaut, StatTracker.Stats.DAMAGE_RECEIVED);
				Combat.Attack claw = ((Combat.ICombatAttacker)enemy).GetCloseCombatAttack();
				expected = Combat.Attack.GetDamageUsingModel(claw.ModelPenetrations, claw.ModelDamageTypes, deadnaut) * enemyTable[i];
				var blows = Strike(claw, enemy, deadnaut);
				Assert.Same(deadnaut, blows[0].TargetAsAgent);
				Assert.Equal(expected, blows[0].Damage, 3);
				Assert.True(health - deadnaut.Health >= 0.999f);
				Near(received + blows.Where(r => r.TargetAsAgent == deadnaut).Sum(r => r.Damage), Stat(deadnaut, StatTracker.Stats.DAMAGE_RECEIVED));
			}
			Assert.Equal(0, Stat(deadnaut, StatTracker.Stats.ENEMIES_KILLED));
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void StrikesAndShotsHitOnlyWhatTheRulesAllow() => GameRun.Isolated(Hits);

		static void Hits()
		{
			Deploy();
			SquadReaction(0);
			List<DeadnautAgentGameEntity> crew = Crew;
			DeadnautAgentGameEntity shooter = crew[0], other = crew[1];
			EnemyAgentGameEntity enemy = BringEnemy(4, shooter);
			enemy.ApplyDebugCrit(ArtifactTemplateManager.DamageCriticals.STUN);
			EngineLoop.Run(2);

			// A claw strike aimed where one crew member stands but meant for another (standing well away) lands on nobody.
			Point aside = Location.GetAvailableCellsInPartition(Location.StartingPartition)
				.OrderByDescending(c => Math.Min(Point.Distance(c, enemy.ModelPosition), Point.Distance(c, shooter.ModelPosition))).First();
			other.transform.position = Location.ModelToWorldPosition(aside);
			var claw = ((Combat.ICombatAttacker)enemy).GetCloseCombatAttack();
			int before = Combat.Encounter.Log.Records.Count;
			var astray = new Combat.Projectile(claw, enemy, other, enemy.transform.position, shooter.transform.position);
			Combat.Projectile.RegisterProjectile(astray);
			EngineLoop.Run(15);
			Assert.DoesNotContain(Combat.Encounter.Log.Records.Skip(before), r => r.AttackerAsAgent == enemy);

			// A shot at the enemy passes through a crew member standing in its line and hits the enemy.
			other.transform.position = Vector3.Lerp(shooter.transform.position, enemy.transform.position, 0.5f);
			var hits = Strike(((Combat.ICombatAttacker)shooter).GetAttack(), shooter, enemy);
			Assert.Same(enemy, hits[0].TargetAsAgent);
			Assert.DoesNotContain(hits, r => r.TargetAsAgent == other);

			// A shot that fails its accuracy roll leaves its line by 4 to 12 degrees; a sure shot keeps it.
			var wild = new Combat.BallisticAttack();
			wild.SetAttackParameters(() => 0f, () => 4f, 10f, () => 1f, () => 0f, 1, false, 1);
			var sure = new Combat.BallisticAttack();
			sure.SetAttackParameters(() => 1f, () => 4f, 10f, () => 1f, () => 0f, 1, false, 1);
			Vector3 line = enemy.transform.position - shooter.transform.position;
			for (int i = 0; i < 20; i++)
			{
				var shot = new Combat.Projectile(wild, shooter, enemy, shooter.transform.position, enemy.transform.position);
				float angle = Angle(line, shot.Destination - shot.Origin);
				Assert.InRange(angle, 3.99f, 12.01f);
				shot = new Combat.Projectile(sure, shooter, enemy, shooter.transform.position, enemy.transform.position);
				Assert.InRange(Angle(line, shot.Destination - shot.Origin), 0f, 0.1f);
			}
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void CriticalEffectsTakeHoldOfAnEnemy() => GameRun.Isolated(Criticals);

		static void Criticals()
		{
			Deploy();
			SquadReaction(0);
			EnemyAgentGameEntity enemy = BringEnemy(4, Crew[0]);

			// A stun stops its first lane (moves and attacks) for 4 s, then frees it with that lane cleared.
			enemy.ApplyDebugCrit(ArtifactTemplateManager.DamageCriticals.STUN);
			EngineLoop.Run(2);
			Assert.Contains(enemy.Activities, a => a is CriticalEffectStunActivity);
			Point held = enemy.ModelPosition;
			int strikes = Combat.Encounter.Log.Records.Count(r => r.AttackerAsAgent == enemy);
			EngineLoop.Run((int)(3.5f / EngineLoop.FrameStep));
			Assert.Equal(held, enemy.ModelPosition);
			Assert.Equal(strikes, Combat.Encounter.Log.Records.Count(r => r.AttackerAsAgent == enemy));
			EngineLoop.Run((int)(1f / EngineLoop.FrameStep));
			Assert.DoesNotContain(enemy.Activities, a => a is CriticalEffectStunActivity);

			// Flames burn it every half second for 5 s.
			float health = enemy.Health;
			enemy.ApplyDebugCrit(ArtifactTemplateManager.DamageCriticals.FLAMING);
			EngineLoop.Run((int)(1.2f / EngineLoop.FrameStep));
			Assert.True(enemy.Health <= health - 15 || enemy.IsDead, health + " -> " + enemy.Health);

			// Panic sends it running to the far side of its room; a slow, a knockback and confusion each take hold.
			enemy.ApplyDebugCrit(ArtifactTemplateManager.DamageCriticals.PANIC, ArtifactTemplateManager.DamageCriticals.SLOW,
				ArtifactTemplateManager.DamageCriticals.KNOCKBACK, ArtifactTemplateManager.DamageCriticals.CONFUSION);
			Assert.Contains(enemy.Activities, a => a is CriticalEffectFleeActivity);
			Assert.Contains(enemy.Activities, a => a is CriticalEffectSlowActivity);
			Assert.Contains(enemy.Activities, a => a is KnockbackEffectActivity);
			Assert.Contains(enemy.Activities, a => a is PreventMovementActivity);
			// Confused, it drops its attack and takes its own kind for enemies.
			var confusion = enemy.Activities.OfType<CriticalEffectConfusionActivity>().Single();
			Assert.True(confusion.IsNowEnemy(Enemies.First(e => e != enemy)));
			Assert.False(confusion.IsNowEnemy(Crew[0]));
			Assert.DoesNotContain(enemy.Activities, a => a is AttackActivity);

			// The chance of a critical hit is the weapon's, less the target's resistance, between 1% and 25%.
			Assert.Equal(0.2f, AgentGameEntity.GetCritChanceVersusResist(0.4f, 0.5f), 3);
			Assert.Equal(0.25f, AgentGameEntity.GetCritChanceVersusResist(0.9f, 0f), 3);
			Assert.Equal(0.01f, AgentGameEntity.GetCritChanceVersusResist(0.3f, 1f), 3);
			GameRun.AssertNoErrors();
		}

		/// <summary>An enemy killed while stunned, its body (pooled) taken by the next of its kind to come aboard: the newcomer
		/// is not held by the old stun but moves or strikes.</summary>
		[Fact]
		public void AnEnemyKilledWhileStunnedLeavesTheNextOneFreeToAct() => GameRun.Isolated(StunnedDeath);

		static void StunnedDeath()
		{
			Deploy();
			SquadReaction(0);
			EnemyAgentGameEntity enemy = BringEnemy(4, Crew[0]);
			enemy.ApplyDebugCrit(ArtifactTemplateManager.DamageCriticals.STUN);
			EngineLoop.Run(2);
			Assert.Contains(enemy.Activities, a => a is CriticalEffectStunActivity);
			Point fell = enemy.ModelPosition;
			((Combat.ICombatTarget)enemy).TakeDamage(10000f);
			Assert.True(enemy.IsDead);

			// Another of its kind comes aboard where it fell, in the same body; within 20 s it moves or strikes.
			var newcomer = new EnemyAgentGameModel(enemy.GetGameModel<AgentGameModel>().template);
			Assert.True(Location.CreateAndPlaceEnemy(fell, newcomer, null, true));
			Assert.Same(enemy, EntityManager.ModelToEntity<EnemyAgentGameEntity>(newcomer));
			Point start = enemy.ModelPosition;
			int records = Combat.Encounter.Log.Records.Count;
			Until(() => enemy.ModelPosition != start || Combat.Encounter.Log.Records.Skip(records).Any(r => r.AttackerAsAgent == enemy), 20, enemy);
			GameRun.AssertNoErrors();
		}
	}
}
