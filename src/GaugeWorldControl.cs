/*
 * Moves a needle or slider toward a target value by rotating or translating the transform.
 * SetTargetValue clamps the target and draws a slightly random smoothing time. Each update eases
 * CurrentValue toward the target with SmoothDamp and redraws. Clicks go to the interaction handler
 * on the same object only once the gauge has settled.
 */
using UnityEngine;

public class GaugeWorldControl : WorldControl
{
	[SerializeField]
	private float lowAngle;

	[SerializeField] 
	private float highAngle = 90.0f;

	[SerializeField, Range(1,2)]
	private float overloadCap = 1.0f;

	[SerializeField, Range(0, 1.5f)]
	private float currentValue;

	[SerializeField]
	private float adjustmentSpeed = 1.0f;
	/// <summary>
	/// SmoothDamp time, redrawn as 0.9 to 1.1 × adjustmentSpeed on every SetTargetValue call.
	/// </summary>
	private float updateTime = 1.0f;

	[SerializeField]
	private Vector3 rotationVector;

	[SerializeField]
	private bool translate;

	[SerializeField]
	private Vector3 translateOrigin;

	[SerializeField]
	private bool setOriginAsCurrent;

	[SerializeField]
	private bool disableLogic;

	[SerializeField]
	private WorldControlInteractionScript interactionHandler;

	private float targetValue = 0.0f;
	private float velocity;

	public float CurrentValue
	{
		get
		{
			return currentValue;
		}
	}

	protected override void OnUserInterfaceObjectValidate()
	{
		if (setOriginAsCurrent)
		{
			setOriginAsCurrent = false;
			// One-shot inspector toggle: captures the current local position as the translation
			// origin, then resets itself.
			this.translateOrigin = this.transform.localPosition;
		}

		UpdateGauge();
	}

	protected override void OnWorldControlStart()
	{
		this.interactionHandler = this.GetComponent<WorldControlInteractionScript>();
	}

	protected override void OnUserInterfaceObjectUpdate()
	{
		if (currentValue != targetValue)
		{
			// Snaps within 0.005 so the value reaches the target exactly, which the equality
			// checks in this class depend on.
			if (Mathf.Abs(currentValue - targetValue) <= 0.005F)
			{
				currentValue = targetValue;
			}
			else
			{
				currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref velocity, updateTime);
			}
			UpdateGauge();
		}
	}

	private void UpdateGauge()
	{
		if (disableLogic)
		{
			return;
		}

		if (translate)
		{
			// In translate mode, lowAngle and highAngle act as distances along rotationVector on
			// either side of the origin.
			Vector3 lowPos = translateOrigin - (rotationVector * lowAngle);
			Vector3 highPos = translateOrigin + (rotationVector * highAngle);
			transform.localPosition = Vector3.Lerp(lowPos, highPos, currentValue);
		}
		else
		{
			float angle = Mathf.Lerp(lowAngle, highAngle, currentValue);
			// Above 1, the angle grows into the overload band. With highAngle 90, overloadCap 1.5
			// and value 1.25, the base angle is 90 and the code adds Lerp(0, 45, 0.5) = 22.5,
			// giving 112.5.
			if (currentValue > 1.0f)
			{
				float upperOverloadRange = overloadCap - 1.0f;
				angle += Mathf.Lerp(0.0f, highAngle * upperOverloadRange, (currentValue - 1.0f) / upperOverloadRange);
			}

			transform.localEulerAngles = rotationVector * angle;
		}
	}

	public void SetTargetValue(float target)
	{
		target = Mathf.Clamp(target, 0.0f, overloadCap);
		updateTime = UnityEngine.Random.Range(0.9f, 1.1f) * adjustmentSpeed;
		targetValue = target;
	}

	protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
	{
		// Clicks are ignored while the gauge is still moving.
		if (currentValue != targetValue)
		{
			return;
		}

		if (interactionHandler != null)
			interactionHandler.OnInteraction(this, inputState, null);
	}
}
