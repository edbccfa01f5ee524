using System;
using System.Collections;
using UnityEngine;
using System.Linq;

//We also derive from UserInterfaceObject so we're in every menu
public abstract class WorldControlDataDelegate<T,X> : WorldControl, IDataDelegateHandler where T : WorldControl where X : DataDelegate, new() {
	private static T instance;
   private static X dataDelegate;
	private float delegateUpdateRate = 1;
	private Type gameStateInitialiseType;
	private Type[] gameStateSuspendType;
	private bool dataDelegateInitialised;
	private bool dataDelegateSuspended;

	//full setup order of ops:
	//setup instance from in-place user control object in scene using findobjectoftype during first Instance() call or at any point afterwards
	//1 - call user definied configure function for WorldControlDataDelegate, this sets up the update rate and game states our data delegate lives in

	//either:
	//2 - hook into the GameStateManager's post game state initialisation event to catch our desired game state's initialisation, abort here and wait for our desired state step, or if we're already there...
	//3 - call OnWorldControlDataDelegateStart which is used for manually configuring data delegate stuff

	//later on:
	//2a - the game state we want our data delegate to exist in has initialised (or has been resumed), pass control to our data delegate, then check OnPostDataDelegateInitialisation for setting up any post initialisation stuff (a DataDelegate can still do things before the world control even goes live)
	//3a - call the update routine to update the data delegate at the desired rate or wait for a suspend and resume call from the GameStateManager

	// ------------------------------------
	// Abstract methods
	//must be implemented in child classes unless we're going to roll everthing together into one big WorldControl and DataDelegate
	public abstract void ConfigureDelegate(ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState);

	// ------------------------------------
	// Interface extensions
	//accessor/mutator for the world control instance, use typeof(T).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null) to reset for play mode restarts!
	public static T Instance {
		get {
			//give us an instance of data delegate if grabbing a new one around a new load of the unity level when we get called to do so
			if(instance == null) {
				// This runs FindObjectOfType on every access until an object exists, and returns
				// null if there is none.
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance;
		}
	}

   //same as instance except we want any class to have the same behaviour as the world control object to which it delegates the tasks of running
   //(providing an automatic way to initialise and update the tasks it handles)
   protected static X DataDelegate {
      get {
         if (dataDelegate == null)
            dataDelegate = new X();
         return dataDelegate;
      }
   }

	// ------------------------------------
	// UserInterfaceObject methods
	protected sealed override void OnWorldControlStart () {
		//do initial configuration of initialisation and suspension states
		ConfigureDelegate(ref delegateUpdateRate, ref gameStateInitialiseType, ref gameStateSuspendType);

		//we should instantiate and update this data delegate along req'd game state changes
		//suspending and resuming is automatically handled by GameStateManager, butwe do need to ensure the game state exists at the point the configuration is called
		if (gameStateInitialiseType != null) {
			// IsSubclassOf is false for GameState itself, so only derived state types are
			// accepted.
			if (!gameStateInitialiseType.IsSubclassOf (typeof(GameState)))
				throw new Exception("Initialisation game state must be derived from GameState!");
			GameStateManager.OnPostGameStateInitialisation += GameStateManager_OnPostGameStateInitialisation;
			// Resume and suspend are keyed on activation, so suspend types must differ from the
			// initialise type or the resume branch wins.
			GameStateManager.OnPostGameStateActivation += GameStateManager_OnPreGameStateActivation;
		}

		OnWorldControlDataDelegateStart();
	}

	//handle suspend and resume here when the game state changes hands
	private void GameStateManager_OnPreGameStateActivation(GameState gameState) {
		//if our init state has finished and we're back, or we should be resumed due to the gamestate being active, do that
		if(gameState.GetType() == gameStateInitialiseType) {
			// Resume only happens after a real suspend, so activation events before initialisation
			// are ignored.
			if(dataDelegateInitialised && dataDelegateSuspended) {
				dataDelegateSuspended = false;
				DataDelegate.Resume();
			}
		}
		//if our suspend state is coming in, suspend!
		else if(gameStateSuspendType != null && gameStateSuspendType.Contains(gameState.GetType() ) ) {
			if(dataDelegateInitialised && !dataDelegateSuspended) {
				dataDelegateSuspended = true;
				DataDelegate.Suspend();
			}
		}
	}

	/// <summary>
	/// Runs at world control start, before any game state initialisation, so the dictionaries and
	/// coroutines set up here exist before data receivers register.
	/// </summary>
	protected virtual void OnWorldControlDataDelegateStart() {
		//this is here if one needs to register something as a world control instance to do stuff *before* the whole GameStateManager rigamarole
		//a lot of this should be handled by DataDelegate's or DataControl's respective classes to setup their necessary initialisation stuff
		//but if anything *needs* to be done in place this gets called right after the GameState's initalisation if needed
	}

	//setup routine on game state init
	private void GameStateManager_OnPostGameStateInitialisation(GameState gameState) {
		//if we've initialised our data broker for the first time, handle that, then start updating it!
		if(gameState.GetType() == gameStateInitialiseType && !dataDelegateInitialised) {
			//do data delegate and data control initilisation
			DataDelegate.InitialiseDataDelegates ();
			OnPostDataDelegateInitialisation ();
			// One immediate update means controls show data at once instead of after the first
			// wait.
			DataDelegate.Update();

			StartSelfEnablingCoroutine(UpdateDelegate());
			dataDelegateInitialised = true;
		}
	}

	//utility method to setup the data delegate immediately, if its not already initialised
	public void ForceDataDelegateInitialisation() {
		//do data delegate and data control initilisation
		if (!dataDelegateInitialised) {
			DataDelegate.InitialiseDataDelegates ();
			OnPostDataDelegateInitialisation ();
			DataDelegate.Update ();

			StartSelfEnablingCoroutine (UpdateDelegate ());
			dataDelegateInitialised = true;
		}
	}

	// ------------------------------------
	// IDataDelegateHandler methods
	public virtual bool DataDelegateUpdateRequired() {
		return true;                     //defaults to update every enabled call
	}

	public virtual void OnPostDataDelegateInitialisation() {
		//should be overridden if any part of the world control should interact with the data delegate
	}


	// ------------------------------------
	// Coroutines
	//coroutine to handle data updating semi realtime as UpdateRate
	//don't need to suspend as it checks the flag for that anyway
	private IEnumerator UpdateDelegate() {
		//every update we move all data update/retrieve routines
		WaitForSeconds wfs = new WaitForSeconds(delegateUpdateRate);
		while(true) {
			if(!dataDelegateSuspended && DataDelegateUpdateRequired())
				DataDelegate.Update();
			yield return wfs;
		}
	}


	//disable, and suspend our data delegate
	public void SuspendDataDelegate() {
		// These manual calls skip the initialised and current-state checks, so repeated calls
		// reach DataDelegate directly each time.
		dataDelegateSuspended = true;
		DataDelegate.Suspend ();
	}

	//re-enable and resume our data delegate
	public void ResumeDataDelegate() {
		dataDelegateSuspended = false;
		DataDelegate.Resume ();
	}

	//public method to register a specific world control with its given DataDelegate, useful for making scriptable user control objects
	//which move themselves about wherever they need to when activated. Usually called from OnWorldControlDataDelegateStart or
	//OnPostDataDelegateInitialisation
	public virtual void RegisterViewControlForData<Z>(string dataName, Action<Z> dataReceiver) {
		//avoid registering if we're not ready to for whatever reason
      if (DataDelegate != null) {
         DataDelegate.RegisterDataReceiver(dataName, dataReceiver);
      }
	}
}
