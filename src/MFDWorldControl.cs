using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class MFDWorldControl : WorldControlDataDelegate<MFDWorldControl, MFDDataDelegate> {
	/// <summary>
	/// The numeric values index viewControlTabs. Index 4 (NoData) is the placeholder tab shown for
	/// non-mission modes between missions, on the equip screen.
	/// </summary>
	public enum MFDModes { None = -1, Mission = 0, Location, Security, Power, NoData } //manually keep this lined up with button ordering
	[SerializeField] private ViewControl[] viewControlTabs;
	[SerializeField] private DistortionOverlayWorldControl mfdDistortionOverlay;
	[SerializeField] private MFDModes currentMFDMode = MFDModes.Location;

	[SerializeField] private ViewControl preMissionTab;
	[SerializeField] private ViewControl onMissionTab;
	[SerializeField] private ButtonViewControl deployButton;
	[SerializeField] private ButtonViewControl equipButton;
	[SerializeField] private ButtonViewControl extractButton;

	bool settingMode;

	public static void FlashExtractButton() {
		Instance.extractButton.FlashButton();
	}

	public static void FlashDeployButton(float duration = -1f) {
		Instance.deployButton.FlashButton(duration);
	}

	public static void FlashEquipButton(float duration = -1f) {
		Instance.equipButton.FlashButton(duration);
	}

	public static void ResetMFD() {
		SetActiveMFDMode(MFDWorldControl.MFDModes.Mission, true);
		SetOnMissionTabState(false);
		Instance.equipButton.gameObject.SetActive(true);
		Instance.deployButton.gameObject.SetActive(true);
	}

	public static void SetActiveMFDMode (MFDWorldControl.MFDModes mode, bool updateViaButton = false) {
		//don't register any mode changes while setting... sorry, you need to push it in by hand
		if(Instance.settingMode)
			return;

		//if we're updating through the buttons themselves we need to simulate the button down!
		if (updateViaButton) {
			foreach(ButtonWorldControl button in ButtonWorldControl.GetButtonGroup("mfdButtons")) {
				if (button.GetComponent<MFDButtonInteractionHandler> ().MFDMode == mode) {
					button.SendButtonDown();
					break;
				}
			}
			//done! invoking SetActiveMFDMode again and again would be very very bad
		}
		else
			Instance.StartCoroutine(Instance.SetMFDModeAfterDelay(mode));
	}

	public static void SetOnMissionTabState(bool enabled) {
		Instance.onMissionTab.gameObject.SetActive(enabled);
		Instance.preMissionTab.gameObject.SetActive(!enabled);

		// Mission mode is left alone because its tab is valid both before and during a mission.
		if (enabled && Instance.currentMFDMode != MFDModes.Mission) {
			Instance.viewControlTabs[4].gameObject.SetActive(false);
			Instance.viewControlTabs[(int)Instance.currentMFDMode].gameObject.SetActive(true);
		}
		else if (!enabled && Instance.currentMFDMode != MFDModes.Mission) {
			Instance.viewControlTabs[4].gameObject.SetActive(true);
			Instance.viewControlTabs[(int)Instance.currentMFDMode].gameObject.SetActive(false);
		}
	}

	private IEnumerator SetMFDModeAfterDelay (MFDModes mode) {
		settingMode = true;

		// When the requested mode is already current, nothing happens and there is no overlay
		// spike.
		if (mode != currentMFDMode) {
			//only on a change in modes is there a delay before switching
			yield return new WaitForSeconds (0.1f);

			int actualMode = (int)mode;
			// Between missions, on the equip screen, only the Mission tab shows real data; every
			// other mode shows the NoData tab while currentMFDMode still records the requested mode.
			if (GameStateManager.IsGameStateActive<MidMissionGameState>() && mode != MFDModes.Mission)
				actualMode = 4;

			//hide any MFD we already have active!
			for(int x = 0; x < viewControlTabs.Length; x++) {
				if(x != actualMode)
					viewControlTabs[x].gameObject.SetActive(false);
			}

			viewControlTabs[actualMode].gameObject.SetActive(true);
			currentMFDMode = mode;
			mfdDistortionOverlay.DoQuickSpike();

			// Pushes fresh data right away so the newly shown tab does not wait for the next 0.2
			// second tick.
			DataDelegate.Update();
		}
		settingMode = false;
	}

	public override void ConfigureDelegate (ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState) {
		updateRate = 0.2f;
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new[] {typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState)};
	}
}
