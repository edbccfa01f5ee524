using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Starts the game through the Player's scene, with its persistent data in a fresh folder.</summary>
	public static class GameRun
	{
		public static string Start()
		{
			string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			Player.Scene.Build(data);
			return data;
		}

		/// <summary>Runs frames until the condition holds; fails after the limit.</summary>
		public static void RunUntil(Func<bool> condition, int limit = 600)
		{
			for (int i = 0; i < limit && !condition(); i++)
				EngineLoop.RunFrame();
			Assert.True(condition(), "condition not reached in " + limit + " frames");
		}
	}
}
