/*
 * Draws a scrolling EEG-style trace with Vectrosity. One coroutine eases the amplitude toward
 * alternating positive and negative targets each frame; another, every 0.03 s, shifts the stored
 * samples left, inserts the current amplitude at the right edge and rebuilds the spline, which is
 * drawn in late update. A float data provider sets stability, which scales swing speed and size,
 * and a negative value hides the line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class EEGViewControl : ViewControl {
	[SerializeField]
	private Color							Colour = Color.cyan;

	[SerializeField]
	[Range(-1f, 1f)]
	private float							currentAmplitude;

	[SerializeField]
	private int								precision = 64;

	[SerializeField]
	private Material						lineMaterial;
	
	[SerializeField]
	private Vector3							sizeModifier;

	private Vector3							startingDrawingOffset;
	private int								pointCount = 0;
	private bool							isDisabled = false;

	private float							stability = 1f;
	public float Stability {
		get { return stability; }
		// Stored clamped to 0–1, but a negative input also disables the line: -1 gives stability 0
		// and hidden, while any value from 0 up re-enables it.
		set { stability = Mathf.Clamp01(value); isDisabled = (value < 0f); }
	}

	private VectorLine						eegLine;
	private Vector3[]						eegPoints;

	public override void OnViewControlStart() {
		if(!Application.isPlaying) { return; }

		RecalculateViewBounds();
		// New samples enter at the right edge, half the view width from centre.
		startingDrawingOffset = new Vector3(ViewBounds.extents.x, 0f, 0f);
		RefreshEEGLine();
		StartSelfEnablingCoroutine(CalculateEEGLine());
		StartSelfEnablingCoroutine(SimulateEEG()); 
	}

	private IEnumerator SimulateEEG() {
		float startingTarget = 0.6f;
		float target = startingTarget;
		float velocity = 0f;
		
		while(true) {
			// Smoothing takes 0.18–0.28 s scaled by stability (floored at BaseViewSizeIncrement),
			// so lower stability swings faster.
			float seconds = UnityEngine.Random.Range(0.18f, 0.28f) * Mathf.Max(BaseViewSizeIncrement, stability);
			currentAmplitude = Mathf.SmoothDamp(currentAmplitude, target, ref velocity, seconds);
			// Near the target, the base target flips sign, gains up to ±0.15 jitter and shrinks by
			// up to 25%; at stability 0 after +0.6 the next target lies between -0.5625 and
			// -0.3375.
			if(Mathf.Abs(currentAmplitude - target) <= BaseViewSizeIncrement) { 
				startingTarget = -startingTarget;
				target = startingTarget + UnityEngine.Random.Range(-0.15f, 0.15f);
				target *= Mathf.Lerp(0.75f, 1f, Stability);
			}
			yield return null;
		}
	}

	private IEnumerator CalculateEEGLine() {
		WaitForSeconds wfs = new WaitForSeconds(0.03f);
		while(true) {
			if(eegLine != null) {
				if(isDisabled) {
					eegLine.active = false;
				} else {
					eegLine.active = true;
					RefreshEEGLine();
				} 
			}
			yield return wfs;
		}
	}

	protected override void RecalculateViewBounds() {
		base.RecalculateViewBounds();
		viewBounds.size += sizeModifier;
	}

	private void RefreshEEGLine() {
		if(eegLine == null) {
			eegPoints = new Vector3[precision];
			// The line holds precision + 1 points, matching the precision segments requested from
			// MakeSpline below.
			eegLine = new VectorLine("EEG", new Vector3[precision + 1], Instantiate(lineMaterial), 6f);
			eegLine.maxWeldDistance = 0.75f;
			eegLine.layer = gameObject.layer;
			eegLine.renderCamera = CameraManager.WorldCamera;
			Vector3 rot = startingDrawingOffset;
			float step = ViewBounds.size.x / eegPoints.Length;
			for(int i = 0; i < eegPoints.Length; i++) {
				eegPoints[i] = rot;
				rot.x -= step;
			}

			for(int i = 0; i < eegLine.points3.Length; i++) {
				// Vertex colours ramp the red channel from 0 toward 1 along the line.
				float r = (float)i / eegLine.points3.Length;
				eegLine.SetColor(new Color(r, 0f, 0f), i);
			}

			eegLine.material.SetColor("_Color", Colour);
			eegLine.AttachToVectorLineHolder();
		}

		float moveStep = ViewBounds.size.x / eegPoints.Length;
		// Moves each sample one slot toward the left and one step further left; pointCount never
		// exceeds precision - 1, so index i stays inside the array.
		for(int i = pointCount; i > 0; i--) {
			Vector3 newPos = eegPoints[i - 1];
			newPos.x -= moveStep;
			eegPoints[i] = newPos;
		}

		// Amplitude -1..1 maps from the bottom to the top of the bounds; 0.5 gives ratio 0.75,
		// three quarters of the way up.
		float ratio = (currentAmplitude + 1f) * 0.5f;
		eegPoints[0] = startingDrawingOffset;
		eegPoints[0].y = Mathf.Lerp(-ViewBounds.extents.y, ViewBounds.extents.y, (ratio));
		if(pointCount < precision - 1) { pointCount++; }

		eegLine.MakeSpline(eegPoints, precision, false);
		// Drawing stops at the filled samples, so the trace grows from the right until the buffer
		// is full.
		eegLine.drawEnd = pointCount;
	}

	#region EEG line update
	private void UpdateEEGPosition() {
		if(eegLine != null && eegLine.points3.Length > 0) {
			Vector3 pos = transform.position;
			// Keeps the vector object on the control's position and rotation when its parent
			// moves.
			eegLine.vectorObject.transform.position = pos;
			eegLine.vectorObject.transform.rotation = transform.rotation;
		}
	}
	#endregion

	public override void OnViewControlLateUpdate() {
		if(eegLine != null && !isDisabled) {
			eegLine.Draw3D(RenderingCamera, false);
		}
	}
	
	public override void OnParentChangedLateUpdate() {
		UpdateEEGPosition();
	}

	public override void OnViewControlDrawGizmos() {
		Gizmos.color = Color.blue;
		Vector3 gizmosPos = new Vector3(ViewBounds.extents.x, 0f, 0f);
		Gizmos.DrawSphere(gizmosPos, 0.01f);
	}

	public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl) {
		worldControl.RegisterViewControlForData<float>(dataName, x => Stability = x);
	}

	public override void OnViewControlEnable() {
		if(eegLine != null && !isDisabled) {
			eegLine.active = true;
		}
	}

	public override void OnViewControlDisable() {
		if(eegLine != null) {
			eegLine.active = false;
		}
	}
}
