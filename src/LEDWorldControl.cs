using UnityEngine;
using System.Collections;

/// <summary>
/// An indicator light. The internal lerp value ranges from 0 (on) through 1 (off). This also vends functions to turn
/// the light on or off. 
/// </summary>
[RequireComponent(typeof(BoxCollider), typeof(Rigidbody))]
public class LEDWorldControl : WorldControl {

	[SerializeField]
	[HideInInspector]
	bool isOn;

	float lerpTarget;

	public bool IsOn
	{
		// Reads lerpValue, not isOn, so it stays false until a fade to on has fully finished.
		get { return lerpValue == 0; }
	}

	[SerializeField]
	bool startsOn;

	// Internal lerp value.
	float lerpValue = 1;

	bool animating;

	/// <summary>
	/// Turn off this LED.
	/// </summary>
	public void TurnOff()
	{
		lerpTarget = 1;

		if(lerpValue == lerpTarget)
			return;

		// Coroutines cannot run outside play mode or on an inactive object, so those cases jump
		// straight to the end value.
		if(Application.isPlaying && gameObject.activeInHierarchy)
		{
			if(!animating)
			{
				animating = true;
				StartCoroutine(AnimateLED());
			}
		}
		else
		{
			ApplyPerMaterialProperty("_Lerp", 1f);
			lerpValue = 1f;
		}
	}

	/// <summary>
	/// Turn on this LED.
	/// </summary>
	public void TurnOn()
	{
		lerpTarget = 0;

		if(lerpValue == lerpTarget)
			return;

		if(Application.isPlaying && gameObject.activeInHierarchy)
		{
			if(!animating)
			{
				animating = true;
				StartCoroutine(AnimateLED());
			}
		}
		else
		{
			ApplyPerMaterialProperty("_Lerp", 0f);
			lerpValue = 0f;
		}
	}

	protected override void OnUserInterfaceObjectValidate()
	{
		// The editor-only path sets up the physics body and applies startsOn instantly.
		if(!Application.isPlaying)
		{
			if(rigidbody != null)
			{
				rigidbody.isKinematic = true;
				rigidbody.useGravity = false;
			}

			if(startsOn)
				TurnOn();
			else
				TurnOff();
		}
	}

	/// <summary>
	/// Animate the LED toward its target at a slightly random speed.
	/// </summary>
	/// <returns>IEnumerator</returns>
	IEnumerator AnimateLED()
	{
		// At 8 to 10 units per second, a full 0 to 1 fade takes about 0.1 to 0.125 seconds.
		float speed = Random.Range(8f, 10f);

		// Loops until lerpValue equals lerpTarget exactly; MoveTowards clamps at the target, so
		// this ends. A target changed mid-run is picked up here, so only one coroutine is needed.
		while(lerpValue != lerpTarget)
		{
			lerpValue = Mathf.MoveTowards(lerpValue, lerpTarget, speed * Time.deltaTime);
			ApplyPerMaterialProperty("_Lerp", lerpValue);
			yield return null;
		}

		animating = false;
	}	

	protected override void OnUserInterfaceDisable()
	{
		base.OnUserInterfaceDisable();
		// Deactivating the object ends its coroutines, so the running fade is gone.
		if(!gameObject.activeInHierarchy)
			animating = false;
	}
}
