/*
 * Drives a VectrosityECG trace from a health value. A repeating poll compares health with its last
 * value and, on change, derives trace deviation, speed and a red-yellow-green colour from the
 * health ratio, flatlining at zero. Health and maximum arrive as HealthData from a data provider,
 * and ForceCinematicFlatLine fixes the trace as a red flat line.
 */
using UnityEngine;
using Vectrosity;

public class ECGViewControl : ViewControl {
	private VectrosityECG ECG {
		get {
			if(ecgLine == null) { ecgLine = GetComponent<VectrosityECG>(); }
			return ecgLine;
		}
	}
	private VectrosityECG ecgLine;

	public override void OnViewControlStart() {
		// First poll after one second, then every 0.05 s (20 times a second).
		InvokeRepeating("MonitorHealth", 1f, 0.05f);
	}

	public override void OnParentChangedLateUpdate() {
		ECG.UpdateECGPosition();
	}

	protected override void RecalculateViewBounds() {
		Bounds ecgBounds = ECG.GetVectorLineBounds();
		// Enlarges the line bounds by 15% vertically and 5% in depth and centres them on the
		// control.
		ecgBounds.size = new Vector3(ecgBounds.size.x, ecgBounds.size.y * 1.15f, ecgBounds.size.z * 1.05f);
		ecgBounds.center = Vector3.zero;
		viewBounds = ecgBounds;
	}

	protected override void OnViewControlFadingValueChanged(float currentFadeValue) {
		ECG.SetAlpha(currentFadeValue);
	}

	#region Health handling
	private float	previousHealth;
	private float 	health;
	public float Health {
		get { return health; }
		set { health = value; }
	}

	private float	maxHealth;
	public float MaximumHealth {
		get { return maxHealth; }
		set { maxHealth = value; }
	}

	private bool disableVisibilityChecks;
	public void DisableVisibilityChecks() {
		disableVisibilityChecks = true;
	}
	public void EnableVisibilityChecks() {
		disableVisibilityChecks = false;
	}

	private bool isCinematic;

	private void MonitorHealth() {
		if(isCinematic) { return; }
		if(!disableVisibilityChecks) {
			// Health and maximum both zero hides the trace.
			if(health == 0f && maxHealth == 0f) {
				ECG.SetVisibilityState(false);
			} else {
				ECG.SetVisibilityState(true);
			}
		}
		// Only a change refreshes: health 25 of 100 gives ratio 0.25, deviation 0.6375, speed 3.75
		// and a colour halfway from red to yellow.
		if(health != previousHealth) {
			float ratio = Mathf.Clamp(health, 0f, maxHealth) / maxHealth;
			ECG.Deviation = (1f - ratio) * 0.85f;
			ECG.Speed = 1.5f + (1f -ratio) * 3f;
			Color col;
			if(ratio < 0.5f) {
				col = Color.Lerp(Color.red, Color.yellow, ratio * 2f);
			} else {
				col = Color.Lerp(Color.yellow, Color.green, (ratio - 0.5f) * 2f);
			}
			ECG.Color = col;
			if(health == 0f && !ECG.FlatLine) {
				ECG.FlatLine = true;
			} else if(health > 0f && ECG.FlatLine) {
				ECG.FlatLine = false;
			}
			// A flat line overrides the ratio-based speed with 1.
			if(ECG.FlatLine) {
				ECG.Speed = 1f;
			}
			ECG.RefreshECG();
			previousHealth = health;
		}
	}
	#endregion

	#region Data Provider
	public struct HealthData {
		private readonly float health;
		public float Health { get { return health; } }

		private readonly float maximumHealth;
		public float MaximumHealth { get { return maximumHealth; } }

		public HealthData (float current, float maximum) {
			health = current;
			maximumHealth = maximum;
		}
	}

	public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl) {
		worldControl.RegisterViewControlForData<HealthData>(dataName, x => {
			Health = x.Health;
			MaximumHealth = x.MaximumHealth;
		});
	}
	#endregion

	internal void ForceCinematicFlatLine() {
		// From now on MonitorHealth returns immediately, so later health values no longer change
		// the red flat line.
		isCinematic = true;
		ECG.FlatLine = true;
		ECG.Color = Color.red;
		ECG.Speed = 1f;
		ECG.RefreshECG();
	}
}
