/*
 * Keeps the boost lights and GlitchManager's boosted signal in step with the signals dial. The
 * first instance started stores its dial in a static field. This lets other handlers call the
 * static UpdateBoostLights.
 */
using UnityEngine;

public class SignalsDialInteractionHandler : WorldControlInteractionScript
{
	[SerializeField]
	private LightWorldControl[] boostLights;

	private static DialWorldControl signalsDial;

	public override void OnStart()
	{
		if (signalsDial == null)
		{
			signalsDial = this.GetComponent<DialWorldControl>();
		}
		UpdateBoostLights();
	}

	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (inputState.LeftMouseButton || inputState.RightMouseButton)
		{
			UpdateBoostLights();
		}
	}

	public static void UpdateBoostLights()
	{
		DialWorldControl dial = signalsDial;
		if (dial != null)
		{

			int dialPos = dial.CurrentDialPosition;
			// Uses the lights of the handler on the stored dial's object, whichever instance or
			// class makes the call.
			LightWorldControl[] boostLights = dial.GetComponent<SignalsDialInteractionHandler>().boostLights;
			for (int i = 0; i < boostLights.Length; i++)
			{
				LightWorldControl currLight = boostLights[i];
				// Only the light at the dial index is lit. Positions 0, 1 and 2 boost Audio, Video
				// and Data; any other position leaves the boosted signal unchanged.
				if (i == dialPos)
				{
					currLight.TurnLightOn(0.1f);
				}
				else
				{
					currLight.TurnLightOff(0.1f);
				}
			}

			if (dialPos == 0)
			{
				GlitchManager.SetBoostedSignal(GlitchManager.SignalTypes.Audio);
			}
			else if (dialPos == 1)
			{
				GlitchManager.SetBoostedSignal(GlitchManager.SignalTypes.Video);
			}
			else if (dialPos == 2)
			{
				GlitchManager.SetBoostedSignal(GlitchManager.SignalTypes.Data);
			}
		}
	}
}
