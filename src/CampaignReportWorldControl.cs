/*
 * Fills the campaign report's MVP portrait from a data delegate. UpdateDataDelegate clears the
 * delegate's end-game data, resumes it, forces its initialisation and updates it. It then loads
 * the returned MVP texture into the portrait control, or the default character portrait when none
 * comes back.
 */
using System;
using UnityEngine;

public class CampaignReportWorldControl : WorldControlDataDelegate<CampaignReportWorldControl, CampaignReportDataDelegate>
{
    [SerializeField]
    PortraitViewControl mvpPortrait;

    protected override void OnWorldControlDataDelegateStart()
    {
    }

    public override void ConfigureDelegate(ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState)
    {
        // Update rate of 5, no game state to wait for before initialising, and suspension while in
        // the main menu game state.
        updateRate = 5f;
        initialiseAfterGameState = null;
        suspendOnGameState = new Type[] { typeof(MainMenuGameState) };
    }

    public override void OnPostDataDelegateInitialisation()
    {
    }

    public static void SetMVP()
    {
        DataDelegate.SetMVP();
    }

    public static void UpdateDataDelegate()
    {
        DataDelegate.ClearEndGameData();
        DataDelegate.Resume();

        Instance.ForceDataDelegateInitialisation();

        DataDelegate.Update();

        Vector4 editData = Vector4.zero;

        Texture2D tex = DataDelegate.GetMVPPortrait(out editData);

        // Edit data is applied only with a returned texture; the default portrait is loaded
        // without it.
        if (tex == null)
        {
            Instance.mvpPortrait.LoadImage(CharacterGenerationWorldControl.DefaultPortrait);
        }
        else
        {
            Instance.mvpPortrait.LoadImage(tex);
            Instance.mvpPortrait.SetImageEditData(editData);
        }
    }
}
