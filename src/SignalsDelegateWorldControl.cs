/*
 * Drives the three signal gauges and their warning lights. The gauges get their targets from the
 * data delegate under audioSignal, videoSignal and dataSignal, refreshed every quarter second once
 * the universe state has initialised and paused while game over, game win or main menu is active.
 * A separate polling coroutine reads each signal's strength from the glitch manager, but only
 * while a map or map-hacking state is active, and blinks the light of any signal below 0.75.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//data delegate setup!
public class SignalsDelegateWorldControl : WorldControlDataDelegate<SignalsDelegateWorldControl, SignalsDataDelegate> {
	[SerializeField] private GaugeWorldControl audioSignalWorldControl;
	[SerializeField] private GaugeWorldControl videoSignalWorldControl;
	[SerializeField] private GaugeWorldControl dataSignalWorldControl;
	[SerializeField] private LightWorldControl audioSignalWarningLightWorldControl;
	[SerializeField] private LightWorldControl videoSignalWarningLightWorldControl;
	[SerializeField] private LightWorldControl dataSignalWarningLightWorldControl;

	protected override void OnWorldControlDataDelegateStart () {
		StartCoroutine(CheckWarningLights());
	}

	public override void ConfigureDelegate (ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState) {
		updateRate = 0.25f;
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new[] {typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState)};
	}

	public override void OnPostDataDelegateInitialisation () {
		//data value registration!
		DataDelegate.RegisterDataReceiver<float>("audioSignal", audioSignalWorldControl.SetTargetValue);
		DataDelegate.RegisterDataReceiver<float>("videoSignal", videoSignalWorldControl.SetTargetValue);
		DataDelegate.RegisterDataReceiver<float>("dataSignal", dataSignalWorldControl.SetTargetValue);
	}

	//checks each signal type with the glitch manager to see if we need to show a warning light
	private IEnumerator CheckWarningLights() {
		// One cached wait object serves every pass, so polling runs about ten times a second.
		WaitForSeconds wfs = new WaitForSeconds(0.1f);
		while(true) {
			if(GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>()) {
				float dataSig = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data);
				float audioSig = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Audio);
				float videoSig = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Video);

				// A blink is one off-and-back cycle, so starting a new one here whenever the last
				// has ended keeps the light blinking while the signal stays weak. The speed
				// becomes the SmoothDamp smoothing time, so a lower value blinks faster: a signal
				// of 0.4 gives t = 0.5 and speed 0.3, while 0.74 gives t of about 0.93 and speed
				// of about 0.47.
				if(dataSig < 0.75f && !dataSignalWarningLightWorldControl.Blinking) {
					dataSignalWarningLightWorldControl.BlinkLight(Mathf.Lerp(0.1f, 0.5f, dataSig / 0.8f));
				}
				if(audioSig < 0.75f && !audioSignalWarningLightWorldControl.Blinking) {
					audioSignalWarningLightWorldControl.BlinkLight(Mathf.Lerp(0.1f, 0.5f, audioSig / 0.8f));
				}
				if(videoSig < 0.75f && !videoSignalWarningLightWorldControl.Blinking) {
					videoSignalWarningLightWorldControl.BlinkLight(Mathf.Lerp(0.1f, 0.5f, videoSig / 0.8f));
				}
			}
			yield return wfs;
		}
	}
}
