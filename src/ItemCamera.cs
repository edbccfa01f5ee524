/*
 * Renders its camera once into a square, transparent-backed image and writes it as
 * assetPath/assetName.png. Start disables both the camera and its game object, so nothing is
 * produced until TakeSnapshot is called. TakeSnapshot first recentres an optional anchor in the
 * view. It then renders into a temporary power-of-two render texture, copies that into a Texture2D
 * and restores the previously active render texture before encoding.
 */
using System.IO;
using UnityEngine;

public class ItemCamera : MonoBehaviourBase {

	[SerializeField] 
	[HideInInspector]
	private string assetPath = "";
	[SerializeField] 
	private string assetName = "snapshot";
	[SerializeField] 
	private Transform anchorObject;
	
	private void Start () {
		camera.enabled = false; // disable camera component we don't want it rendering all the time and hitting lag spikes
		gameObject.SetActive(false); // disable gameobject too, JIC - this prevents ItemCamera setup/destroy scripts getting called
	}

	public void TakeSnapshot () {
		var cam = camera;
		cam.ResetAspect();

		if (anchorObject != null) {
			// moving anchor object to the view centre
			var anchorPosition = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
			var anchorPositionTarget = anchorObject.position;
			anchorPositionTarget.x = anchorPosition.x;
			anchorPositionTarget.y = anchorPosition.y;
			anchorObject.position = anchorPositionTarget;
		}
		
		var currentRT = RenderTexture.active;

		// The square side is the next power of two of the larger pixel dimension, so a 800x600
		// camera gives 1024.
		var size = Mathf.NextPowerOfTwo(Mathf.Max(cam.pixelWidth, cam.pixelHeight));

		var rt = RenderTexture.GetTemporary(size, size, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
		rt.filterMode = FilterMode.Trilinear;
		rt.anisoLevel = 9;
		
		RenderTexture.active = rt;
		cam.targetTexture = rt;
		GL.Clear(false, true, Color.clear);
		cam.Render();
		
		var t2d = new Texture2D(size, size, TextureFormat.ARGB32, false);
		t2d.filterMode = FilterMode.Trilinear;
		t2d.anisoLevel = 9;

		// Clears every pixel to transparent before ReadPixels copies the rendered image over it.
		var black = new Color32[t2d.width * t2d.height];
		for (var i = 0; i < black.Length; i++) black[i] = Color.clear;
		
		t2d.SetPixels32(black);
		// The destination offset is half the difference between texture and render sizes; both are
		// `size` here, so it is 0.
		t2d.ReadPixels(new Rect(0, 0, rt.width, rt.height), size / 2 - rt.width / 2, size / 2 - rt.height / 2);
		t2d.Apply();

		cam.targetTexture = null;

		RenderTexture.ReleaseTemporary(rt);
		// Restores the render target captured before rendering so later rendering is not left
		// drawing into the released texture.
		RenderTexture.active = currentRT;
		
		var bytes = t2d.EncodeToPNG();
		File.WriteAllBytes(assetPath + "/" + assetName + ".png", bytes);

		DestroyImmediate(t2d);
	}
}
