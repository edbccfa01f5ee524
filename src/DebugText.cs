/*
 * Shows a frame-rate readout and the game version on a TextMeshPro text, and removes itself in
 * builds other than Debug, Test and TechDemo. Start enables the renderer. A coroutine then
 * repositions the text every half second, while Update averages per-frame rates and rewrites the
 * text once per updateInterval.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class DebugText : MonoBehaviourBase {
	public float updateInterval = 0.5f;

	private float accum;
	private int frames;
	private float timeleft;
	private TextMeshPro textMesh;

	private void Start () {
		if (Game.Build != Game.Builds.Debug && Game.Build != Game.Builds.Test && Game.Build != Game.Builds.TechDemo) {
			Destroy(this);
			
			return;
		}
		
		renderer.enabled = true;
		
		timeleft = updateInterval;
		
		textMesh = GetComponent<TextMeshPro>();

		DoUpdateTextPosition();
		StartCoroutine(UpdateTextPosition());
	}

	private IEnumerator UpdateTextPosition () {
		var wfs = new WaitForSeconds(0.5f);

		while (true) {
			DoUpdateTextPosition();
			yield return wfs;
		}
	}

	private void DoUpdateTextPosition () {
		// Only moves the text when the world camera's field of view is exactly 30; otherwise the
		// text keeps its current position.
		if (CameraManager.WorldCamera.fieldOfView == 30) {
			var newPos = CameraManager.WorldCamera.ViewportToWorldPoint(new Vector3(0.99f, 0.01f, transform.localPosition.z));
			transform.position = newPos;
		}
	}
	
	private void Update () {
		timeleft -= Time.deltaTime;
		accum += Time.timeScale / Time.deltaTime;
		frames++;
		
		// Interval ended - update GUI text and start new interval
		if (timeleft <= 0.0) {
			// Averages the per-frame rates, each scaled by timeScale, so frames of 0.02s and 0.03s
			// at timeScale 1 give (50 + 33.3) / 2 ≈ 41.7 fps.
			var fps = accum / frames;
			textMesh.text = string.Format("{0:F1} fps\n{1}", fps, Game.Version);
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
