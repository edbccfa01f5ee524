/*
 * Drives a flicker-and-noise shader. It writes either to one Material, when constructed with a
 * non-null one, or to the target's per-material properties otherwise. Each update wraps its writes
 * in Begin and End queue calls. A flicker value wanders between 0.65 and 0.75 every frame, while a
 * fresh noise random value and occasional noise bursts are set every 0.05 seconds. OnStart must
 * run first, because it stores the target the update writes to.
 */
using UnityEngine;

public class NoiseUISpecialEffect : Activity<UserInterfaceObject>
{
	private UserInterfaceObject ui;
	private Material noiseMaterial;
	/// <summary>
	/// True only when a material was supplied; it selects material-wide writes over per-object
	/// properties.
	/// </summary>
	private bool toWholeMaterial;
	
	private float flickerTarget = 1.00f;
	private float flickerCurrent = 1.00f;
	private float flickerSpeed = 0.50f;
	private float noiseStrength = 0.00f;
	private float noiseReduction = 0.75f;
	private float noiseUpdateTime = 0.05f;
	private float nextNoiseUpdateTime = 0.0f;

	public NoiseUISpecialEffect()
	{
	}

	public NoiseUISpecialEffect(Material toMaterial)
	{
		noiseMaterial = toMaterial;
		toWholeMaterial = noiseMaterial != null;
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0;
		startDelay = 0;
	}

	public override void OnStart (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		ui = activityTarget;
		nextNoiseUpdateTime = time + noiseUpdateTime;
	}

	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		ui.BeginMaterialPropertyQueue();
		UpdateShader(deltaTime);
		// Noise is refreshed on a fixed 0.05-second cadence rather than every frame.
		if (time >= nextNoiseUpdateTime) {
			UpdateNoiseShader();
			nextNoiseUpdateTime = time + noiseUpdateTime;
		}
		ui.EndMaterialPropertyQueue();
		
		return false;
	}
	
	private void UpdateShader(float deltaTime)
	{	
		float direction = flickerSpeed;
		float maximumFlicker = 0.75f;
		float minimumFlicker = 0.65f;
		// direction is reset to the positive speed on each call and is made negative only on a
		// frame where a new, lower target is chosen.
		if ((flickerCurrent >= flickerTarget && direction > 0) || (flickerCurrent <= flickerTarget && direction < 0)) {
			flickerTarget = Random.Range(minimumFlicker, maximumFlicker);
			if (flickerTarget > flickerCurrent) {
				direction = flickerSpeed;
			} else {
				direction = -flickerSpeed;
			}
		}
		flickerCurrent = Mathf.Clamp(flickerCurrent + (direction * deltaTime), minimumFlicker, maximumFlicker);
		if (toWholeMaterial) {
			noiseMaterial.SetFloat("_Random", flickerCurrent);
			noiseMaterial.SetFloat("_NoiseStrength", noiseStrength);
		} else {
			ui.ApplyPerMaterialProperty("_Random", flickerCurrent);
			ui.ApplyPerMaterialProperty("_NoiseStrength", noiseStrength);
		}
		// Strength decays toward a floor of 0.05 rather than zero.
		noiseStrength = Mathf.Max(0.05f, noiseStrength - (noiseReduction * deltaTime));
	}
	
	private void UpdateNoiseShader()
	{
		float noiseTerm = Random.Range(0.0f, 1.0f);
		if (toWholeMaterial) {
			noiseMaterial.SetFloat("_NoiseRandom", noiseTerm);
		} else {
			ui.ApplyPerMaterialProperty("_NoiseRandom", noiseTerm);
		}
		// Once strength has decayed to 0.25 or less, a burst of 0.25 to 0.5 is set on nearly every
		// tick (a 99.5% chance), together with a new decay rate of 0.5 to 0.75 per second.
		if (noiseStrength <= 0.25f && Random.Range(0.0f, 1.0f) > 0.005f) {
			noiseStrength = Random.Range(0.25f, 0.5f);
			noiseReduction = Random.Range(0.5f, 0.75f);
		}
	}
}
