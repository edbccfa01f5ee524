using System;
using UnityEngine;

/// <summary>
/// A menu-only delegate. suspendOnGameState is null, so it is never suspended by game state
/// changes.
/// </summary>
public class OptionsMenuWorldControl : WorldControlDataDelegate<OptionsMenuWorldControl, OptionsMenuDataDelegate> {

	protected override void OnWorldControlDataDelegateStart () {
	}

	public override void ConfigureDelegate (ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState) {
		updateRate = 0.5f;
		initialiseAfterGameState = typeof(MainMenuGameState);
		// A null suspend list is handled by the base class, which checks for null before Contains.
		suspendOnGameState = null;
	}

	public override void OnPostDataDelegateInitialisation () {
	}

	//nothing to update for once, this thing is really really simple... not much changes
}
