/*
 * On activation waits ten seconds and then switches to the main menu state; initialisation does
 * nothing.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class CheckTestGameState : GameState
{
	public override void OnInitialisation()
	{
	}

	public override void OnPostGameStateActivation()
	{
        UnityEvents.StartAsCoroutine(Continue());
	}

	private IEnumerator Continue()
	{
		yield return new WaitForSeconds(10.0f);
		GameStateManager.SetGameState<MainMenuGameState>(false, false);
	}
}
