using UnityEngine;

public class InitialiseGame : MonoBehaviourBase {
	// Use this for initialization
	void Awake () {
		// Awake runs before any Start, so the startup state is set before other objects start.
		GameStateManager.SetGameState<StartupGameState>(true);
	}
}
