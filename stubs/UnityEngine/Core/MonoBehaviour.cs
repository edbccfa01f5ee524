// Stand-in for UnityEngine.MonoBehaviour: the base of game scripts — messages, coroutines and Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A script. The engine loop sends it the messages it declares (Awake, OnEnable, Start, Update, LateUpdate,
	/// FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit), found by name through reflection, private ones and
	/// ones declared on base classes included.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool enableSent;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal Action updateCall, lateUpdateCall, fixedUpdateCall;
		internal bool callsResolved;

		internal override void OnEnabledChanged()
		{
			RefreshState();
		}

		/// <summary>Brings Awake/OnEnable/OnDisable up to date with the object's activation and the enabled flag.</summary>
		internal void RefreshState()
		{
			if (isDestroyed || gameObjectRef == null)
				return;
			bool live = gameObjectRef.IsLive;
			if (live && !awoken)
			{
				awoken = true;
				MessageDispatcher.Send(this, "Awake");
				if (isDestroyed)
					return;
				live = gameObjectRef.IsLive;
			}
			bool shouldBeEnabled = live && enabled;
			if (shouldBeEnabled && !enableSent)
			{
				enableSent = true;
				MessageDispatcher.Send(this, "OnEnable");
			}
			else if (!shouldBeEnabled && enableSent)
			{
				enableSent = false;
				MessageDispatcher.Send(this, "OnDisable");
			}
			if (!isDestroyed && !gameObjectRef.IsLive)
				StopAllCoroutines();
		}

		internal void SendDisableForDestroy()
		{
			if (enableSent)
			{
				enableSent = false;
				MessageDispatcher.Send(this, "OnDisable");
			}
		}

		internal override void DestroyComponentNow()
		{
			if (isDestroyed)
				return;
			if (awoken)
				MessageDispatcher.Send(this, "OnDestroy");
			StopAllCoroutines();
			Invoker.CancelAll(this);
			base.DestroyComponentNow();
		}

		// ---- Coroutines --------------------------------------------------------------------------------

		/// <summary>Runs the routine at once up to its first yield, then resumes it from the engine loop.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started: the routine is null");
				return null;
			}
			if (isDestroyed)
				return null;
			if (!gameObjectRef.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			CoroutineScheduler.Start(c);
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (ReferenceEquals(c.routine, routine))
					c.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.Stop();
		}

		/// <summary>Stops coroutines started by method name; none is ever started that way, so nothing stops.</summary>
		public void StopCoroutine(string methodName)
		{
		}

		public void StopAllCoroutines()
		{
			if (coroutines.Count == 0)
				return;
			foreach (Coroutine c in coroutines.ToArray())
				c.Stop();
		}

		// ---- Invoke ------------------------------------------------------------------------------------

		public void Invoke(string methodName, float time)
		{
			Invoker.Add(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invoker.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke(string methodName)
		{
			Invoker.Cancel(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return Invoker.IsInvoking(this, methodName);
		}
	}

	/// <summary>Finds and calls engine messages by name on scripts.</summary>
	internal static class MessageDispatcher
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The most derived parameterless instance method of that name, whatever its access.</summary>
		internal static MethodInfo Find(Type type, string name)
		{
			lock (cache)
			{
				MethodInfo m;
				if (cache.TryGetValue((type, name), out m))
					return m;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m != null && !m.ContainsGenericParameters)
						break;
					m = null;
				}
				cache[(type, name)] = m;
				return m;
			}
		}

		internal static bool Has(MonoBehaviour target, string name)
		{
			return Find(target.GetType(), name) != null;
		}

		/// <summary>Calls the message if declared; exceptions are logged, as the engine does. A returned IEnumerator runs as a coroutine.</summary>
		internal static void Send(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return;
			object result;
			try
			{
				result = m.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !target.isDestroyed)
				target.StartCoroutine(routine);
		}

		/// <summary>A fast delegate for a void message, or null when the script does not declare it.</summary>
		internal static Action MakeCall(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return null;
			if (m.ReturnType == typeof(void))
				return (Action)Delegate.CreateDelegate(typeof(Action), target, m);
			return () => Send(target, name);
		}

		internal static void Call(Action call)
		{
			try
			{
				call();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	/// <summary>Timers behind Invoke and InvokeRepeating (scaled time; they keep running on inactive objects).</summary>
	internal static class Invoker
	{
		internal sealed class Entry
		{
			internal MonoBehaviour owner;
			internal string name;
			internal MethodInfo method;
			internal float due;
			internal float rate;
			internal bool cancelled;
		}

		internal static readonly List<Entry> entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string name, float time, float rate)
		{
			if (owner.isDestroyed)
				return;
			MethodInfo m = name == null ? null : MessageDispatcher.Find(owner.GetType(), name);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			entries.Add(new Entry { owner = owner, name = name, method = m, due = Time.time + time, rate = rate });
		}

		internal static void Cancel(MonoBehaviour owner, string name)
		{
			foreach (Entry e in entries)
				if (e.owner == (object)owner && e.name == name)
					e.cancelled = true;
			entries.RemoveAll(e => e.cancelled);
		}

		internal static void CancelAll(MonoBehaviour owner)
		{
			foreach (Entry e in entries)
				if (e.owner == (object)owner)
					e.cancelled = true;
			entries.RemoveAll(e => e.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			foreach (Entry e in entries)
				if (e.owner == (object)owner && e.name == name && !e.cancelled)
					return true;
			return false;
		}

		/// <summary>Calls every timer that is due, each at most once per frame.</summary>
		internal static void RunDue()
		{
			if (entries.Count == 0)
				return;
			float now = Time.time;
			foreach (Entry e in entries.ToArray())
			{
				if (e.cancelled)
					continue;
				if (e.owner.isDestroyed)
				{
					e.cancelled = true;
					continue;
				}
				if (now < e.due)
					continue;
				if (e.rate < 0f)
					e.cancelled = true;
				else
				{
					e.due += Math.Max(e.rate, 1e-5f);
					if (e.due < now)
						e.due = now;
				}
				try
				{
					e.method.Invoke(e.owner, null);
				}
				catch (TargetInvocationException ex)
				{
					Debug.LogException(ex.InnerException ?? ex);
				}
			}
			entries.RemoveAll(x => x.cancelled);
		}

		internal static void Clear()
		{
			entries.Clear();
		}
	}
}
