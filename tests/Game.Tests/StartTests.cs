using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void BootStartsInTheStartupState()
		{
			GameRun.Start();
			EngineLoop.RunFrame();

			Assert.IsType<StartupGameState>(Singleton<GameStateManager>.Instance.GetGameStateStack().Last());
		}
	}
}
