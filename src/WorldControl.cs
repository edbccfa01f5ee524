/*
 * Base class for interface objects that, on start, register themselves with UserInterfaceManager
 * for the nine listed game states, then run the subclass hook OnWorldControlStart. The start
 * override is sealed, so subclasses extend startup only through that hook.
 */
using System;
using UnityEngine;

public abstract class WorldControl : UserInterfaceObject
{
    protected override sealed void OnUserInterfaceObjectStart()
    {
        UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(this, new System.Type[]
        {
            typeof(CharacterGenerationGameState),
            typeof(OptionsMenuGameState),
            typeof(MainMenuGameState),
            typeof(EscapeMenuGameState),
            typeof(GameOverGameState),
            typeof(GameWinGameState),
            typeof(StartupGameState),
            typeof(UniverseGameState),
            typeof(PopupGameState)
        });

        // Registration comes first, so subclass setup runs on an already registered object.
        this.OnWorldControlStart();
    }

    protected virtual void OnWorldControlStart() { }
}
