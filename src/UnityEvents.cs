/*
 * Republishes Unity's Awake, Start and Update callbacks as static events. It also raises a
 * resolution-changed event whenever the screen size differs from the last recorded one. Awake
 * stores the component as the shared instance that StartAsCoroutine and UpdateEventSubscriber rely
 * on, so coroutines can only be started after it has run. It supplies time values through
 * ITimeProvider. Either Quit or OnApplicationQuit runs a one-time shutdown cleanup of database
 * connections, plus Steam cleanup on Steam builds.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public class UnityEvents : MonoBehaviourBase, ITimeProvider {
	public delegate void GenericUnityEventDelegate ();

	public static event GenericUnityEventDelegate OnAwakeEvent;
	public static event GenericUnityEventDelegate OnStartEvent;
	public static event GenericUnityEventDelegate OnUpdateEvent;
	/// <summary>
	/// Starts with an empty handler so Update can raise it without a null check.
	/// </summary>
	public static event GenericUnityEventDelegate OnResolutionChangedEvent = () => {  };
	public static event GenericUnityEventDelegate OnEditorStoppedEvent;

	private static Vector2 currentResolution;
	private static bool editorPlaying = false, editorStopping = false, applicationPlaying = false;

	private static UnityEvents instance;
	public static UnityEvents Instance { get { return instance; } }

	public static bool IsEditorStopping { get { return editorStopping; } }
	public static bool IsApplicationPlaying { get { return applicationPlaying; } }

	public class UpdateEventSubscriber : IEventSubscriber {
		void IEventSubscriber.Subscribe (System.Action handler) {
			// Wraps the handler in a new lambda, so the caller cannot later remove it from
			// OnUpdateEvent with -=.
			OnUpdateEvent += () => handler();
		}

		public void StartCoroutine (IEnumerator coroutine) {
			UnityEvents.StartAsCoroutine(coroutine);
		}
	}

	public static void StartAsCoroutine (IEnumerator coroutine) {
		instance.StartCoroutine(coroutine);
	}

	private void Awake () {
		//https://forum.unity3d.com/threads/check-current-screen-resolution.147640/
		currentResolution = new Vector2(Screen.width, Screen.height);
		
		instance = this;
		if (OnAwakeEvent != null) OnAwakeEvent();
	}

	private void Start () {
		applicationPlaying = true;
		if (OnStartEvent != null) OnStartEvent();
	}

	private void Update () {
		// check for resolution changes
		if (Screen.width != currentResolution.x || Screen.height != currentResolution.y) {
			currentResolution.x = Screen.width;
			currentResolution.y = Screen.height;
			OnResolutionChangedEvent();
		}
		
		if (OnUpdateEvent != null) OnUpdateEvent();
	}
	
	private void Stopped () {
	}

	float ITimeProvider.GetTime () {
		return Time.time;
	}

	float ITimeProvider.GetDeltaTime () {
		return Time.deltaTime;
	}

	bool ITimeProvider.Paused {
		// True while time is stopped, i.e. timeScale at or below zero.
		get { return Time.timeScale <= 0f; }
	}


	/// <summary>
	/// Shared by Quit and OnApplicationQuit so the cleanup runs at most once, whichever is called
	/// first.
	/// </summary>
	private static bool doneQuitCleanup = false;

	public static void Quit () {
		if (!doneQuitCleanup) {
			doneQuitCleanup = true;
			Singleton<DatabaseManager>.Instance.CleanupConnections();
			if (Game.Build == Game.Builds.Steam) Steam.CleanUp();
		}
		
		// In the Windows editor nothing more happens. Platforms other than the Windows player call
		// Application.Quit, while the Windows player stops all audio under the root object and
		// kills its own process.
		if (Application.platform != RuntimePlatform.WindowsEditor) {
			if (Application.platform != RuntimePlatform.WindowsPlayer) {
				Application.Quit();
				return;
			}

			GameObject.Find("0. Root").GetComponentsInChildren<AudioSource>(true)
				.ForEach(x => x.Stop());

			if (!Application.isEditor) Process.GetCurrentProcess().Kill();
		}
	}

	void OnApplicationQuit () {
		if (!doneQuitCleanup) {
			doneQuitCleanup = true;
			Singleton<DatabaseManager>.Instance.CleanupConnections();
			if (Game.Build == Game.Builds.Steam) Steam.CleanUp();
		}
	}
}
