/*
 * Makes the start button a two-click confirmation while a campaign is in progress: the first click
 * relabels it and opens a 2.5-second window. A second click inside that window recreates the
 * session database and resets the main menu buttons. With no campaign in progress, a click opens
 * campaign configuration instead.
 */
using System.Collections;
using UnityEngine;

public class StartGameMenuButton : ViewControlInputHandler
{
    /// <summary>
    /// True from when the checker coroutine starts until its 2.5 seconds end.
    /// </summary>
    private bool abandonTriggered;
    /// <summary>
    /// Set by a confirmed abandon so that the ending window does not restore the label.
    /// </summary>
    private bool stopChecker;

    private IEnumerator AbandonChecker()
    {
        abandonTriggered = true;
        yield return new WaitForSeconds(2.5f);
        abandonTriggered = false;

        if (!stopChecker)
        {
            GetComponent<ButtonViewControl>().SetText("Abandon Campaign");
        }
    }

    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

            if (Singleton<RootTemplateManager>.Instance.GetSaveGameState() == RootTemplateManager.SaveGameStates.GAME_IN_PROGRESS)
            {
                if (!abandonTriggered)
                {
                    GetComponent<ButtonViewControl>().SetText("ARE YOU SURE?");
                    stopChecker = false;
                    UnityEvents.StartAsCoroutine(AbandonChecker());
                }
                else
                {
                    DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, false);
                    stopChecker = true;
                    GameStateManager.GetActiveGameState<MainMenuGameState>().ResetButtonsAfterCampaignAbandon();
                }
            }
            else
            {
                CampaignConfigurationUI.ShowCampaignConfigurationPanels();
            }
        }
    }
}
