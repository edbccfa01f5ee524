// Stand-in for the engine's player: builds the first scene, runs the frame loop and prints the log.
using System;
using UnityEngine;

namespace Player
{
	/// <summary>Starts the game: `Player [frames]` runs that many frames (600 by default) or until the game quits.</summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
			GameStateManager.OnPostGameStateActivation += state => Console.WriteLine("[state] " + state.GetType().Name);
			Scene.Build();
			int run = EngineLoop.Run(frames);
			EngineLoop.Shutdown();
			Console.WriteLine("[player] " + run + " frames, " + Debug.ErrorCount + " errors logged");
			return 0;
		}
	}
}
