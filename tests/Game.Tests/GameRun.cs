using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Starts the game through the Player's scene, with its persistent data in a fresh folder.</summary>
	public static class GameRun
	{
		/// <summary>
		/// Runs a static test body in a fresh load of the game, the engine stand-in and the Player, as a new start of the
		/// program would: the game keeps static state across its one scene, so each run gets its own copy.
		/// </summary>
		public static void Isolated(System.Action body)
		{
			Run(body.Method, null);
		}

		/// <summary>The same, for a body that takes a string from the previous run and hands one on (the data folder).</summary>
		public static string Isolated(Func<string, string> body, string argument = null)
		{
			return (string)Run(body.Method, new object[] { argument });
		}

		static object Run(MethodInfo body, object[] arguments)
		{
			var context = new ProgramContext();
			Assembly tests = context.LoadFromAssemblyPath(typeof(GameRun).Assembly.Location);
			MethodInfo method = tests.GetType(body.DeclaringType.FullName)
				.GetMethod(body.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				return method.Invoke(null, arguments);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				return null;
			}
			finally
			{
				tests.GetType(typeof(GameRun).FullName).GetMethod(nameof(Stop), BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			}
		}

		/// <summary>Loads the program's own assemblies anew; the framework, the test framework and the database driver are shared.</summary>
		sealed class ProgramContext : AssemblyLoadContext
		{
			static readonly string[] Own = { "Game.Tests", "Player", "Assembly-CSharp", "UnityEngine", "Plugins" };

			protected override Assembly Load(AssemblyName name)
			{
				if (Array.IndexOf(Own, name.Name) < 0)
					return null;
				return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
			}
		}

		public static string Start(string data = null)
		{
			if (data == null)
			{
				data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(data);
			}
			Debug.Quiet = true;
			// The game finds its own assembly among those loaded; a test process holds one copy per run, so it is shown this run's.
			typeof(ReflectionUtilities).GetField("gameAssembly", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, typeof(GameState).Assembly);
			Player.Scene.Build(data);
			return data;
		}

		/// <summary>Starts the game and runs frames until the main menu is up.</summary>
		public static string StartToMainMenu(string data = null)
		{
			data = Start(data);
			RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			return data;
		}

		/// <summary>
		/// Runs frames until the condition holds; fails after the time limit (work on the game's worker threads, such as
		/// loading the templates, takes time rather than frames).
		/// </summary>
		public static void RunUntil(Func<bool> condition, double seconds = 30)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (int frame = 0; !condition() && clock.Elapsed.TotalSeconds < seconds; frame++)
			{
				EngineLoop.RunFrame();
				if (frame > 100)
					System.Threading.Thread.Sleep(1);
			}
			Assert.True(condition(), "condition not reached in " + seconds + " s");
		}

		/// <summary>Ends the run as quitting the program does, so its connections and worker threads stop.</summary>
		static void Stop()
		{
			EngineLoop.Shutdown();
		}

		/// <summary>The errors logged in this run, with their first lines, so a failure says what went wrong.</summary>
		static readonly List<string> Errors = new List<string>();

		public static void WatchErrors()
		{
			Errors.Clear();
			Debug.Logged += (type, message) =>
			{
				if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
					Errors.Add(string.Join("\n", message.Split('\n').Take(4)));
			};
		}

		public static void AssertNoErrors()
		{
			Assert.True(Debug.ErrorCount == 0, Debug.ErrorCount + " errors:\n" + string.Join("\n----\n", Errors.Distinct().Take(5)));
		}

		/// <summary>A left click on the named object's handler, as the interface manager delivers it.</summary>
		public static void Click<T>(string name) where T : ViewControlInputHandler
		{
			GameObject.Find(name).GetComponent<T>().ProcessMouseDownInput(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
		}
	}
}
