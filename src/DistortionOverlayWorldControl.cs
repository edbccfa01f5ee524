/*
 * Drives a screen-style distortion overlay by pushing shader properties to its material: noise,
 * random offsets, distortion spikes, scanlines, overlay size and a power level. Two endless
 * coroutines begin at world-control start. One refreshes the material every 0.07 seconds and the
 * other decays the spike value. The glitch system feeds it through IGlitchableObject, setting
 * noise from signal strength and triggering spikes, though an alternate callback can supply the
 * strength instead. Power changes fade _PowerLevel in a coroutine and toggle the box collider. A
 * static method powers every overlay in the scene on or off together.
 */
using UnityEngine;
using System.Collections;
using System;

public class DistortionOverlayWorldControl : WorldControl, GlitchManager.IGlitchableObject
{
	#region Inspector
	[SerializeField]
	private Vector2 overlaySize = Vector2.one;

	[SerializeField]
	private Mesh baseMesh;

	/// <summary>
	/// Amount of noise to pass to the distortion overlay.
	/// </summary>
	[SerializeField, Range(0, 1)]
	private float noiseStrength = 0.25f;

	/// <summary>
	/// Should the image overlay draw the beam into the image.
	/// </summary>
	[SerializeField]
	private bool enableBeam;

	/// <summary>
	/// Number of scanlines to display.
	/// Only valid if usePerObjectMaterialVariables is TRUE.
	/// </summary>
	[SerializeField, Range(0, 4096)]
	private int scanlineCount = 2048;

	/// <summary>
	/// Should each instance push a unique per-object set of variables to the material, or
	/// should it rely on the global variables pushed out by the power management system.
	/// </summary>
	[SerializeField]
	private bool usePerObjectMaterialVariables;

	/// <summary>
	/// This overlay image responds to one of the three core signal strength types of
	/// Audio, Video and Data.
	/// </summary>
	[SerializeField]
	private GlitchManager.SignalTypes attachedToSignl = GlitchManager.SignalTypes.Data;

	/// <summary>
	/// Current power state of this overlay.  If FALSE, it will not display.
	/// Image will turn on using the <see cref="PowerUpDisplay"/> method and 
	/// turn off using <see cref="PowerDownDisplay"/>.
	/// </summary>
	private bool isPoweredOn = true;

	/// <summary>
	/// Should the system use a different ScanlineMode that models the one
	/// used by the Eschaton station.
	/// </summary>
	[SerializeField]
	private bool alternateScanlineMode;

	/// <summary>
	/// Should this Overlay start out in the disabled state.
	/// </summary>
	[SerializeField]
	private bool startOff;
	#endregion

	#region Alternate source for signal strength input
	/// <summary>
	/// When set, this callback's value replaces the strength passed by the glitch system, whatever
	/// signal type is reported.
	/// </summary>
	private Func<float> signalSource = null;

	/// <summary>
	/// Provide a callback to get the strength of the image overlay.   This allows some
	/// scenarios where the signal attenuation model is not being used.
	/// </summary>
	public void SetAlternateSignalSource(Func<float> signal)
	{
		this.signalSource = signal;
	}
	#endregion

	#region External triggering
	/// <summary>
	/// Filled by a scene search only while null or empty, so the first search result is reused on
	/// later calls.
	/// </summary>
	private static DistortionOverlayWorldControl[] allDistortionControls;

	/// <summary>
	/// Turns distortion overlays on or off.
	/// </summary>
	public static void SetDistortionOverlayState(bool state, float speed)
	{
		if (allDistortionControls == null || allDistortionControls.Length == 0)
		{
			allDistortionControls = FindObjectsOfType<DistortionOverlayWorldControl>();
		}

		// Each overlay returns early if it is already in the requested state.
		for (int i = 0; i < allDistortionControls.Length; i++)
		{
			if (state)
				allDistortionControls[i].PowerUpDisplay(speed);
			else
				allDistortionControls[i].PowerDownDisplay(speed);
		}
	}
	#endregion

	#region Properties passed to shader
	/// <summary>
	/// When true, DoGlitchSpike ignores incoming spikes.
	/// </summary>
	public bool DisableSignalSpiking { get; set; }

	/// <summary>
	/// Spike intensity from 0 to 1: set to 1 by an accepted glitch spike, decayed by
	/// DecaySignalSpike, and used by UpdateDistortion to scale the distortion.
	/// </summary>
	private float spikeSignalValue;

	public float NoiseStrength
	{
		get
		{
			return this.noiseStrength;
		}
		set
		{
			// Clamped to 0..1, so for example 1.3 is stored as 1.
			this.noiseStrength = Mathf.Clamp01(value);
		}
	}
	#endregion

	#region MonoBehaviour methods
	protected override void OnWorldControlStart()
	{
		// Both coroutines loop forever for the life of the object.
		StartSelfEnablingCoroutine(UpdateDistortion());
		StartSelfEnablingCoroutine(DecaySignalSpike());
		// Starting off sets only the flag and the power level; the collider is left as it was
		// authored.
		if (this.startOff)
		{
			this.isPoweredOn = false;
			ApplyPerMaterialProperty("_PowerLevel", 0.0f);
		}
	}

	protected override void OnUserInterfaceDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		// Drawn in local space, so the wire box follows the transform's position, rotation and
		// scale.
		Gizmos.matrix = transform.localToWorldMatrix;
		Vector3 size = new Vector3(overlaySize.x, overlaySize.y, 0.01f);
		Gizmos.DrawWireCube(Vector3.zero, size);
	}
	#endregion

	#region Power state
	/// <summary>
	/// poweringUp and poweringDown give the direction TogglePowerState moves in. changingPowerState
	/// marks a running fade so a second one is not started.
	/// </summary>
	private bool poweringUp;
	private bool poweringDown;
	private bool changingPowerState;

	public void PowerUpDisplay(float speed)
	{
		if (this.isPoweredOn)
		{
			return;
		}

		this.poweringUp = true;
		this.poweringDown = false;

		if (!this.changingPowerState)
		{
			// Coroutines cannot run on an inactive object, so the end state is applied at once
			// instead of faded.
			if (!this.gameObject.activeInHierarchy)
			{
				ApplyPerMaterialProperty("_PowerLevel", 1.0f);
				// The collider is disabled while powered on and enabled while off, matching what
				// TogglePowerState does at the end of a fade.
				this.GetComponent<BoxCollider>().enabled = false;
				this.poweringUp = false;
				this.poweringDown = false;
				this.isPoweredOn = true;
			}
			else
			{
				this.changingPowerState = true;
				// Registers a running transition that reports finished once changingPowerState
				// returns to false.
				TransitionManager.AddRunningTransitionEffect("powerScreen", () => !this.changingPowerState);
				StartCoroutine(TogglePowerState(speed));
			}
		}
	}

	public void PowerDownDisplay(float speed)
	{
		if (!this.isPoweredOn)
		{
			return;
		}

		this.poweringUp = false;
		this.poweringDown = true;

		if (!this.changingPowerState)
		{
			if (!this.gameObject.activeInHierarchy)
			{
				ApplyPerMaterialProperty("_PowerLevel", 0.0f);
				this.GetComponent<BoxCollider>().enabled = true;
				this.poweringUp = false;
				this.poweringDown = false;
				this.isPoweredOn = false;
			}
			else
			{
				this.changingPowerState = true;
				TransitionManager.AddRunningTransitionEffect("powerScreen", () => !this.changingPowerState);
				StartCoroutine(TogglePowerState(speed));
			}
		}
	}

	/// <summary>
	/// Fades _PowerLevel at 0.5 × speed per second, stepping every 0.01 seconds. For example, speed
	/// 2 gives 1 unit per second, about one second for a full fade. The collider and isPoweredOn
	/// change only when the fade reaches its end.
	/// </summary>
	private IEnumerator TogglePowerState(float speed)
	{
		WaitForSeconds wfs = new WaitForSeconds(0.01f);
		float power = 1.0f;

		// Starts from 1 when currently powered on (fading down) and from 0 when off (fading up).
		if (!this.isPoweredOn)
		{
			power = 0.0f;
		}

		// A random delay of 0.05 to 0.15 seconds before fading begins, drawn separately for each
		// overlay.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.15f));

		float updateDegrade = 0.5f * speed;

		while (true)
		{
			bool modifyComplete = false;
			if (this.poweringUp)
			{
				power += updateDegrade * Time.deltaTime;
				modifyComplete = power >= 1.0f;
			}
			else if (this.poweringDown)
			{
				power -= updateDegrade * Time.deltaTime;
				modifyComplete = power <= 0.0f;
			}

			// Clamped after the completion check, so an overshoot such as 1.02 is written as 1.
			power = Mathf.Clamp01(power);
			ApplyPerMaterialProperty("_PowerLevel", power);

			if (modifyComplete)
			{
				if (this.poweringUp)
				{
					this.GetComponent<BoxCollider>().enabled = false;
					this.isPoweredOn = true;
				}
				else if (this.poweringDown)
				{
					this.GetComponent<BoxCollider>().enabled = true;
					this.isPoweredOn = false;
				}
				break;
			}

			yield return wfs;
		}

		// Clearing changingPowerState also lets the registered transition effect report
		// completion.
		this.poweringUp = false;
		this.poweringDown = false;
		this.changingPowerState = false;
	}
	#endregion

	#region Spiking
	/// <summary>
	/// Runs only when no glitch spike is active, meaning the spike value is exactly 0.
	/// </summary>
	public void DoQuickSpike()
	{
		if (this.spikeSignalValue == 0)
		{
			StartCoroutine(QuickSpike());
		}
	}

	/// <summary>
	/// Writes fixed low, high and horizontal distortion and fades vertical speed from 4 to 0 at 8
	/// per second, about 0.125 seconds, then zeroes all four. UpdateDistortion rewrites these same
	/// properties every 0.07 seconds.
	/// </summary>
	private IEnumerator QuickSpike()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.01f);
		float spiking = 1.0f;
		while (true)
		{
			ApplyPerMaterialProperty("_DistortionLow", 2.0f);
			ApplyPerMaterialProperty("_DistortionHigh", 3.0f);
			ApplyPerMaterialProperty("_DistortionHorizontalSpeed", 3.0f);
			ApplyPerMaterialProperty("_DistortionVerticalSpeed", Mathf.Lerp(0, 4, spiking));

			// Tested after writing, so the pass where spiking reaches 0 writes the final values
			// and then resets everything.
			if (spiking == 0)
			{
				ApplyPerMaterialProperty("_DistortionLow", 0.0f);
				ApplyPerMaterialProperty("_DistortionHigh", 0.0f);
				ApplyPerMaterialProperty("_DistortionHorizontalSpeed", 0.0f);
				ApplyPerMaterialProperty("_DistortionVerticalSpeed", 0.0f);
				break;
			}

			spiking = Mathf.Max(0.0f, spiking - 8.0f * TimeManager.DeltaTime);
			yield return wfs;
		}
	}
	#endregion

	#region Update loops
	/// <summary>
	/// Rebuilds the mesh as a scaled copy of baseMesh so inspector size changes reshape the
	/// overlay, destroying the previous mesh first.
	/// </summary>
	protected override void OnUserInterfaceObjectValidate()
	{
		MeshFilter filter = this.GetComponent<MeshFilter>();
		Mesh oldMesh = filter.sharedMesh;
		if (oldMesh != null)
		{
			GameObject.DestroyImmediate(oldMesh);
		}

		oldMesh = GameObject.Instantiate(this.baseMesh);
		MeshUtilities.ScaleMesh(ref oldMesh, null, new Vector3(overlaySize.x, overlaySize.y, 1));
		filter.sharedMesh = oldMesh;

		if (alternateScanlineMode)
		{
			// The keyword is set on the shared material, so it applies to every renderer that uses
			// that material.
			this.Renderer.sharedMaterial.EnableKeyword("ALT_SCANLINES");
		}
		else
		{
			this.Renderer.sharedMaterial.DisableKeyword("ALT_SCANLINES");
		}

		// Packs the full size in xy and the half size in zw; a 2 × 1 overlay gives (2, 1, 1, 0.5).
		ApplyPerMaterialProperty("_OverlaySize", new Vector4(overlaySize.x, overlaySize.y, overlaySize.x / 2.0f, overlaySize.y / 2.0f));
		if (usePerObjectMaterialVariables)
		{
			ApplyPerMaterialProperty("_ScanlineCount", this.scanlineCount);
		}
	}

	/// <summary>
	/// The spike falls by 0.25 per second, so a full spike lasts four seconds. CanSpike becomes
	/// true again at 0.1, after 3.6 seconds.
	/// </summary>
	private IEnumerator DecaySignalSpike()
	{
		while (true)
		{
			if (this.spikeSignalValue > 0)
			{
				spikeSignalValue = Mathf.Max(0.0f, spikeSignalValue - 0.25f * TimeManager.DeltaTime);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Each refresh is grouped between BeginMaterialPropertyQueue and EndMaterialPropertyQueue.
	/// </summary>
	private IEnumerator UpdateDistortion()
	{
		while (true)
		{
			// Update material values on the unity material
			Vector4 rand = new Vector4(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0, 0);
			BeginMaterialPropertyQueue();

			ApplyPerMaterialProperty("_Random", rand);
			ApplyPerMaterialProperty("_Noise", noiseStrength);

			// Distortion scales linearly with the spike; at 0.5 it gives low 1.5, high 2,
			// horizontal 2.5 and vertical 1.75.
			if (spikeSignalValue > 0) {
				ApplyPerMaterialProperty("_DistortionLow", Mathf.Lerp(0, 3, spikeSignalValue));
				ApplyPerMaterialProperty("_DistortionHigh", Mathf.Lerp(0, 4, spikeSignalValue));
				ApplyPerMaterialProperty("_DistortionHorizontalSpeed", Mathf.Lerp(0, 5, spikeSignalValue));
				ApplyPerMaterialProperty("_DistortionVerticalSpeed", Mathf.Lerp(0, 3.5f, spikeSignalValue));
			}
			else
			{
				ApplyPerMaterialProperty("_DistortionLow", 0.0f);
				ApplyPerMaterialProperty("_DistortionHigh", 0.0f);
				ApplyPerMaterialProperty("_DistortionHorizontalSpeed", 0.0f);
				ApplyPerMaterialProperty("_DistortionVerticalSpeed", 0.0f);
			}
			
			if (usePerObjectMaterialVariables)
			{
				ApplyPerMaterialProperty("_ScanlineCount", this.scanlineCount);
			}

			// _BeamIntensity is written only when the beam is disabled; otherwise this class
			// leaves it untouched.
			if (!this.enableBeam)
			{
				ApplyPerMaterialProperty("_BeamIntensity", 0.0f);
			}

			ApplyPerMaterialProperty("_OverlaySize", new Vector4(overlaySize.x, overlaySize.y, overlaySize.x / 2.0f, overlaySize.y / 2.0f));
			EndMaterialPropertyQueue();

			yield return new WaitForSeconds(0.07f);
		}
	}
	#endregion

	#region IGlitchable
	/// <summary>
	/// Noise is 1 minus the strength, clamped to 0.1..0.75. Strength 0.6 gives 0.4, and strength 1
	/// gives 0.1. The 0.1 set while powered off is replaced whenever a later branch applies.
	/// </summary>
	void GlitchManager.IGlitchableObject.UpdatePassiveSignalStrengthTarget(GlitchManager.SignalTypes signal, float strength)
	{
		if (!this.isPoweredOn)
		{
			this.noiseStrength = 0.1f;
		}

		if (this.signalSource != null)
		{
			this.noiseStrength = Mathf.Clamp((1.0f - signalSource()), 0.1f, 0.75f);
		}
		else
		{
			// Without a callback, only reports for the attached signal type change the noise.
			if (signal == attachedToSignl)
			{
				this.noiseStrength = Mathf.Clamp((1.0f - strength), 0.1f, 0.75f);
			}
		}
	}

	bool GlitchManager.IGlitchableObject.IsValid
	{
		get { return true; }
	}

	/// <summary>
	/// A spike is accepted only while powered on, with spiking enabled, and for the attached
	/// signal. It resets the spike value to 1.
	/// </summary>
	void GlitchManager.IGlitchableObject.DoGlitchSpike(GlitchManager.SignalTypes signal)
	{
		if (!this.isPoweredOn)
		{
			return;
		}

		if (this.DisableSignalSpiking)
		{
			return;
		}

		if (signal == attachedToSignl)
		{
			spikeSignalValue = 1.0f;
		}
	}

	/// <summary>
	/// Ready for a new spike once the previous one has decayed to 0.1 or below.
	/// </summary>
	bool GlitchManager.IGlitchableObject.CanSpike
	{
		get { return this.spikeSignalValue <= 0.1f; }
	}
	#endregion
}
