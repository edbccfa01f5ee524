using UnityEngine;
using System.Collections;

/// <summary>
/// A panel light whose shader "_Lerp" is animated between 0 (off) and 1 (on), with an optional base
/// object driven up to baseLerpScale instead of 1.
/// </summary>
public class LightWorldControl : WorldControl {
	[SerializeField] private GameObject lightBase;
	[SerializeField][Range(0f, 1f)] private float baseLerpScale = 0.5f;
	[SerializeField] private bool startsOn; // : 0 - off, 1 - on
	private bool isLightOn; // : 0 - off, 1 - on

	private float flickerIntensity; // : 1 - totally unstable, 0 - totally stable
	
	private bool blinking;
	private bool animating;
	
	private float lerpTarget;
	private float lerpSpeed = 0.5f;

	private bool overrideState;
	private float overrideTarget;
	private float overrideLerp;
	private bool flickering;

	// ------------------------------------
	// Interface extensions
   public float FlickerIntensity {
      get { return flickerIntensity; }
      set { flickerIntensity = Mathf.Clamp01(value); }
   }

   public bool IsOn {
      get { return isLightOn; }
   }

	// ------------------------------------
	// MonoBehaviour methods
	protected override void OnWorldControlStart () {
		UpdateLightState();
		StartSelfEnablingCoroutine(DoFlicker() );
	}

	//update our light states if we changed them in the inspector when not in play mode
	//only way to update our lights in the editor when "starts on" changes
	protected override void OnUserInterfaceObjectValidate () {
		if(Application.isPlaying)
			return;
		UpdateLightState();
	}

	// ------------------------------------
	// Interface
	public void TurnLightOn(float speed) {
		// A blink owns isLightOn until it finishes, so on/off requests during a blink are dropped
		// rather than queued.
		if (blinking)
			return;


		// Calling again while a change is running retargets that animation instead of starting a
		// second coroutine on the same lerp.
		if (!animating && isLightOn)
			return;

		isLightOn = true;

		if (animating) {
			lerpTarget = 1f;
			lerpSpeed = speed;
		}
		else {
			animating = true;
			StartCoroutine(AnimateLightStateChange(true, speed));
		}
	}

	public void TurnLightOff(float speed) {
		if (blinking)
			return;

		if (!animating && !isLightOn)
			return;

		isLightOn = false;

		if (animating) {
			lerpTarget = 0f;
			lerpSpeed = speed;
		}
		else {
			animating = true;
			StartCoroutine(AnimateLightStateChange(false, speed));
		}
	}

	public bool Blinking {
		get { return blinking; }
	}

	public void BlinkLight(float speed) {
		if (blinking)
			return;
		StartCoroutine(AnimateLightBlink(speed));
	}

	// ------------------------------------
	// Utility functions

	private void UpdateLightState() {
		// isLightOn starts false, so a light with startsOn false is never written here and keeps
		// whatever "_Lerp" its material already has.
		if (isLightOn == startsOn) //if editor start setting doesn't matter, don't change shit
			return;

		isLightOn = startsOn;
		if (isLightOn) {
			ApplyPerMaterialProperty("_Lerp", 1f);
			if (lightBase != null) {
				MaterialPropertyBlock block = new MaterialPropertyBlock();
				block.AddFloat("_Lerp", baseLerpScale);
				// Setting a property block on the base renderer avoids creating a per-object
				// material copy in the editor.
				lightBase.renderer.SetPropertyBlock(block);
			}
		}
		else {
			ApplyPerMaterialProperty("_Lerp", 0f);
			if(lightBase != null) {
				MaterialPropertyBlock block = new MaterialPropertyBlock();
				block.AddFloat("_Lerp", 0f);
				lightBase.renderer.SetPropertyBlock(block);
			}
		}
	}

	/// <summary>
	/// Drops any flicker override and sends the running animation back toward the light's real
	/// state at the given speed.
	/// </summary>
	public void ResetLight(float speed)	{
		overrideState = false;
		flickering = false;

		if (isLightOn)
			lerpTarget = 1f;
		else
			lerpTarget = 0f;

		lerpSpeed = speed;
	}

	// ------------------------------------
	// Coroutines

	IEnumerator DoFlicker() {
		float previousOverrideTarget = 0f;

		while(true) {
			// Flicker only starts between animations, since it reuses the same animating flag and
			// lerp fields as normal state changes.
			if (!animating && !blinking) //no flickering while changing state or blinking
			{
				if (flickerIntensity > 0f || flickering) //if we have a flicker intensity or we're forcing a flicker
				{
					float dist = 0.25f;
					overrideState = true;
					// Flicker alternates two halves: dip away from the real state, then return
					// from where the dip ended. For example, with the light on it goes 1 to
					// 0.5625, then 0.5625 back to 1.
					if(!flickering) {
						flickering = true;

						//light is on!
						if (isLightOn) {
							overrideLerp = 1f;
							overrideTarget = 1f - (dist * 1.75f);
						}
						//light is off!
						else {
							overrideLerp = 0f;
							overrideTarget = 0f + (dist);
						}

						previousOverrideTarget = overrideTarget;
					}
					else {
						flickering = false;
						if (isLightOn)
							overrideTarget = 1f;
						else
							overrideTarget = 0f;
						overrideLerp = previousOverrideTarget;
					}
					animating = true;

					// Higher intensity gives a slower MoveTowards rate, from 1.5 per second at
					// intensity 0 to 0.5 per second at intensity 1, so the dips last longer.
					StartCoroutine(AnimateLightStateChange(true, 1.5f - flickerIntensity));
				}
			}
			yield return null;
		}
	}
	IEnumerator AnimateLightBlink(float speed) {
		blinking = true;
		while(animating) yield return null; //wait for any running change or flicker to finish
		// A blink flips the light and then flips it back, so isLightOn ends where it started.
		isLightOn = !isLightOn;

		animating = true;
		StartCoroutine(AnimateLightStateChange(isLightOn, speed));

		while(animating) yield return null; //wait for the switch to finish

		isLightOn = !isLightOn;

		animating = true;
		StartCoroutine(AnimateLightStateChange(isLightOn, speed));

		while(animating) yield return null; //wait for the switch back to finish

		blinking = false;
	}

	IEnumerator AnimateLightStateChange(bool newState, float speed) {
		animating = true;

		// Normal transitions always start from the fully on or fully off end, not from the current
		// brightness, so an interrupted change can jump.
		float lerp = 0f;
		float velocity = 0f;

		MaterialPropertyBlock propertyBlock = null;
		Renderer lightBaseRenderer = null;

		if (lightBase != null && lightBase.renderer != null) {
			lightBaseRenderer = lightBase.renderer;
			propertyBlock = new MaterialPropertyBlock();
		}

		//configure for non-overriding animation handling
		if (!overrideState) {
			lerpTarget = 1f;
			lerpSpeed = speed;

			if (!newState) {
				lerpTarget = 0f;
				lerp = 1f;
			}
		}
		//we have an override and we're flickering
		else {
			lerpTarget = overrideTarget;
			lerp = overrideLerp;
			lerpSpeed = speed;
		}

		do {
			//lerp doing subtle flicker
			if (overrideState) {
				// Flicker uses MoveTowards so it reaches the target exactly and the break below
				// can fire. SmoothDamp only gets close, which is why the loop tolerance is 0.05.
				lerp = Mathf.MoveTowards (lerp, lerpTarget, lerpSpeed * Time.deltaTime);
			}
			//lerp normally
			else {
				lerp = Mathf.SmoothDamp (lerp, lerpTarget, ref velocity, lerpSpeed);
			}

			ApplyPerMaterialProperty("_Lerp", lerp);

			//update base material
			if(lightBaseRenderer != null) {
				propertyBlock.Clear();
				propertyBlock.AddFloat("_Lerp", Mathf.Lerp(0f, baseLerpScale, lerp));
				lightBaseRenderer.SetPropertyBlock(propertyBlock);
			}
			yield return null;

			if (overrideState && lerp == lerpTarget)
				break;
		} while(Mathf.Abs(lerpTarget - lerp) > 0.05f);

		// Clearing overrideState here also cancels a flicker override if a normal change happened
		// to end the loop.
		animating = false;
		overrideState = false;
	}

	protected override void OnUserInterfaceDisable() {
		base.OnUserInterfaceDisable();
		// Deactivating the object ends its coroutines, so a running change, flicker or blink is gone.
		if (!gameObject.activeInHierarchy) {
			animating = false;
			blinking = false;
			overrideState = false;
		}
	}
}
