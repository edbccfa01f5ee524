using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesTests
	{
		[Fact]
		public void PointsAddScaleMeasureAndKeyByValue()
		{
			Point a = new Point(2, 3);
			Point b = new Point(5, 7);

			Assert.Equal(new Point(7, 10), a + b);
			Assert.Equal(new Point(-3, -4), a - b);
			Assert.Equal(new Point(4, 6), a * 2);
			Assert.Equal(5f, Point.Distance(a, b), 4);
			Assert.True(a == new Point(2, 3));
			Assert.True(a != b);
			Assert.Contains(new Point(2, 3), new HashSet<Point> { a, b });
			Assert.DoesNotContain(new Point(3, 2), new HashSet<Point> { a, b });
		}

		[Fact]
		public void PathFinderGoesStraightAcrossAnOpenDeck()
		{
			bool[,] grid = new bool[9, 9];
			for (int x = 0; x < 9; x++)
				for (int y = 0; y < 9; y++)
					grid[x, y] = true;
			PathFinder finder = new PathFinder { CollisionGrid = grid };

			List<Point> path = finder.CreatePath(new Point(0, 4), new Point(8, 4), false).ToList();

			Assert.Equal(Enumerable.Range(0, 9).Select(x => new Point(x, 4)), path);
		}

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
			Assert.False(mission.GoalAchieved());
			// A room once entered stays entered after the crew moves on.
			location.Agents[deadnaut] = new Point(8, 1);
			Assert.True(mission.GoalAchieved());
			Assert.False(mission.IsComplete);
		}
	}
}
