/*
 * Resumes a game from the menu: on a left click, and only when the save state reports a game in
 * progress, it enables domain load mode and then enters the universe state.
 */
using UnityEngine;

public class ContineGameMenuButton : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton && RootTemplateManager.Instance.GetSaveGameState() == RootTemplateManager.SaveGameStates.GAME_IN_PROGRESS)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            UniverseGameState.EnableDomainLoadMode();
            GameStateManager.SetGameState<UniverseGameState>();
        }
    }
}
