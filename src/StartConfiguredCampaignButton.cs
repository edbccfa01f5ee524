/// <summary>
/// On left click, plays the click sound, hides the campaign configuration panels and enables the
/// new-campaign introduction. It then creates the session database, in retail builds only, and
/// switches to the universe game state.
/// </summary>
public class StartConfiguredCampaignButton : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (!inputState.LeftMouseButton)
        {
            return;
        }

        UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        CampaignConfigurationUI.HideCampaignConfigurationPanels();
        MidMissionGameState.EnableNewCampaignIntroduction();

        if (Game.IsRetail)
        {
            DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, false);
        }

        GameStateManager.SetGameState<UniverseGameState>(true, false);
    }
}
