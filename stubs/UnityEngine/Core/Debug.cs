// Stand-in for UnityEngine.Debug: log messages to the console, counting warnings and errors for the host and tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Kinds of log message.</summary>
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	/// <summary>
	/// Logging. Messages go to Console.Out (unless Quiet). Errors and exceptions are counted, and every message is
	/// raised through Logged, so the host and tests can see what the game reported.
	/// </summary>
	public static class Debug
	{
		static readonly object gate = new object();
		static int errorCount, warningCount;

		/// <summary>Raised for every message, after it is printed.</summary>
		public static event Action<LogType, string> Logged;

		/// <summary>When true, nothing is printed (messages are still counted and raised).</summary>
		public static bool Quiet { get; set; }

		/// <summary>Errors and exceptions logged since the start or the last EngineLoop.Reset.</summary>
		public static int ErrorCount { get { return errorCount; } }

		public static int WarningCount { get { return warningCount; } }

		/// <summary>Exceptions logged (by the engine loop catching them, or by LogException) since the last reset.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static void Log(object message)
		{
			Write(LogType.Log, ToText(message));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, ToText(message));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, ToText(message));
		}

		internal static void LogException(Exception exception)
		{
			lock (gate) Exceptions.Add(exception);
			Write(LogType.Exception, exception.ToString());
		}

		/// <summary>Draws nothing: there is no scene view.</summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		static string ToText(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static void Write(LogType type, string text)
		{
			Action<LogType, string> handler;
			lock (gate)
			{
				if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
					errorCount++;
				else if (type == LogType.Warning)
					warningCount++;
				if (!Quiet)
				{
					string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
					Console.Out.WriteLine(prefix + text);
				}
				handler = Logged;
			}
			if (handler != null)
				handler(type, text);
		}

		internal static void ResetCounters()
		{
			lock (gate)
			{
				errorCount = 0;
				warningCount = 0;
				Exceptions.Clear();
			}
		}
	}
}
