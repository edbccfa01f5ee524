// Stand-in for UnityEngine.YieldInstruction, WaitForSeconds, WaitForEndOfFrame and Coroutine, with the scheduler that resumes coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Base of the values a coroutine yields to wait on something.</summary>
	public class YieldInstruction
	{
	}

	/// <summary>Resumes the coroutine after the given number of seconds of scaled time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>Resumes the coroutine at the end of the current frame.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// A running coroutine. Yielding one from another coroutine waits for it to finish. A yielded IEnumerator runs
	/// nested, at once, and the outer routine resumes when it ends.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Other }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Wait wait;
		internal int yieldFrame;
		internal float resumeTime;
		internal Coroutine waitingOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal void Stop()
		{
			if (done)
				return;
			done = true;
			owner.coroutines.Remove(this);
		}
	}

	/// <summary>Runs coroutines up to their next yield and resumes them when what they wait on has happened.</summary>
	internal static class CoroutineScheduler
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static void Start(Coroutine c)
		{
			running.Add(c);
			Advance(c);
		}

		/// <summary>Moves the coroutine on until it yields something to wait for, or ends.</summary>
		static void Advance(Coroutine c)
		{
			c.wait = Coroutine.Wait.None;
			c.waitingOn = null;
			int guard = 0;
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.Stop();
					return;
				}
				if (c.done)
					return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						c.Stop();
						return;
					}
					continue;
				}
				object y = top.Current;
				c.yieldFrame = Time.frameCount;
				if (y == null)
				{
					c.wait = Coroutine.Wait.NextFrame;
					return;
				}
				if (y is WaitForSeconds ws)
				{
					c.wait = Coroutine.Wait.Seconds;
					c.resumeTime = Time.time + ws.seconds;
					return;
				}
				if (y is WaitForEndOfFrame)
				{
					c.wait = Coroutine.Wait.EndOfFrame;
					return;
				}
				if (y is Coroutine other)
				{
					if (other.done)
						continue;
					c.wait = Coroutine.Wait.Other;
					c.waitingOn = other;
					return;
				}
				if (y is IEnumerator inner)
				{
					if (++guard > 10000)
					{
						Debug.LogError("Coroutine nesting too deep");
						c.Stop();
						return;
					}
					c.stack.Push(inner);
					continue;
				}
				// Anything else waits one frame, as the engine does.
				c.wait = Coroutine.Wait.NextFrame;
				return;
			}
		}

		static bool IsReady(Coroutine c)
		{
			switch (c.wait)
			{
				case Coroutine.Wait.NextFrame:
					return Time.frameCount > c.yieldFrame;
				case Coroutine.Wait.Seconds:
					return Time.frameCount > c.yieldFrame && Time.time >= c.resumeTime;
				case Coroutine.Wait.Other:
					return c.waitingOn == null || c.waitingOn.done;
				default:
					return false;
			}
		}

		/// <summary>Resumes coroutines waiting on a frame, on time or on another coroutine (the phase after Update).</summary>
		internal static void RunUpdatePhase()
		{
			Prune();
			foreach (Coroutine c in running.ToArray())
				if (!c.done && c.wait != Coroutine.Wait.EndOfFrame && IsReady(c))
					Advance(c);
			Prune();
		}

		/// <summary>Resumes coroutines waiting for the end of the frame.</summary>
		internal static void RunEndOfFramePhase()
		{
			foreach (Coroutine c in running.ToArray())
				if (!c.done && c.wait == Coroutine.Wait.EndOfFrame && c.yieldFrame <= Time.frameCount)
					Advance(c);
			Prune();
		}

		static void Prune()
		{
			running.RemoveAll(c => c.done || c.owner.isDestroyed);
		}

		internal static void Clear()
		{
			running.Clear();
		}
	}
}
