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

		/// <summary>A free cell of the start room, the farthest from the crew member within the reach given.</summary>
		static Vector3 FreeSpot(DeadnautAgentGameEntity user, float reach)
		{
			Point from = Location.WorldToModelPosition(user.transform.position);
			return Location.GetAvailableCellsInPartition(Location.StartingPartition)
				.Select(c => Location.ModelToWorldPosition(c))
				.Where(w => Vector3.Distance(w, user.transform.position) <= reach && Vector3.Distance(w, user.transform.position) > 0.2f)
				.OrderByDescending(w => Vector3.Distance(w, user.transform.position)).First();
		}

		static float Stat(DeadnautAgentGameEntity agent, StatTracker.Stats stat)
		{
			var agents = (System.Collections.IDictionary)Player.Scene.Get(DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker, "agents");
			var stats = (Dictionary<StatTracker.Stats, float>)Player.Scene.Get(agents[agent.GetGameModel<AgentGameModel>().FullName], "agentStats");
			return stats[stat];
		}

		[Fact]
		public void APingFromTheActiveSensorSweepsTheCursorSpot() => GameRun.Isolated(Ping);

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
			GameRun.AssertNoErrors();
		}
	}
}
