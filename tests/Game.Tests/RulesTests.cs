/*
 * Checks that an enter-rooms mission reports its goal achieved only once a crew member has stood
 * in both listed rooms, and that achieving the goal does not by itself complete the mission.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesTests
	{
		[Fact]
		public void MissionIsAchievedOnlyWhenEveryGoalIsMet()
		{
			LocationGameModel location = new LocationGameModel();
			PartitionGameModel bridge = new PartitionGameModel();
			PartitionGameModel hold = new PartitionGameModel();
			location.PointsToPartitions[new Point(1, 1)] = bridge;
			location.PointsToPartitions[new Point(8, 1)] = hold;
			DeadnautAgentGameModel deadnaut = new DeadnautAgentGameModel();
			Mission mission = new Mission { Location = location };
			mission.EnterRooms.Add(bridge);
			mission.EnterRooms.Add(hold);

			Assert.Equal(MissionGoalTypes.ENTER_ROOMS, mission.GetPrimaryMissionTitle());
			location.Agents[deadnaut] = new Point(1, 1);
			// Only the bridge has been entered so far, so one goal room is still missing.
			Assert.False(mission.GoalAchieved());
			// A room once entered stays entered after the crew moves on.
			location.Agents[deadnaut] = new Point(8, 1);
			Assert.True(mission.GoalAchieved());
			// Achieving the goal and completing the mission are separate states.
			Assert.False(mission.IsComplete);
		}
	}
}
