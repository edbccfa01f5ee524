/*
 * Builds and draws an ECG-style trace with Vectrosity. Awake picks a rendering camera and defines
 * four waveform intervals, then builds the line. Each interval has a start and length given as
 * fractions of one beat, plus control points scaled by its amplitude. BuildECGLine lays the
 * intervals out for each beat across Width and smooths them into a spline of Segments times Beats
 * segments. It then pushes length, speed and colour into the line's material. Update draws the
 * line once; RefreshECG rebuilds and redraws it, and the setters adjust the material directly.
 */
using UnityEngine;

using Vectrosity;

using System.Collections.Generic;
using System.Linq;

public class VectrosityECG : MonoBehaviourBase
{
	/// <summary>
	/// Spline segments per beat; the line holds Segments times Beats plus one points.
	/// </summary>
	public float Segments = 256;
	/// <summary>
	/// Total trace width in layout units before the 0.005 scaling; height is also derived from it
	/// as Width/3 times HeightModifier.
	/// </summary>
	public float Width = 256;
	[Range(0.5f, 1.5f)]
	public float HeightModifier = 1.0f;
	[Range(0.1f, 1.0f)]
	public float BeatWidth = 1.0f;
	[Range(1, 10)]
	public int Beats = 1;
	public float Speed = 1;
	/// <summary>
	/// Scales only the amplitude of the interval named QRS complex.
	/// </summary>
	public float QRSModifier = 1;
	public Color Color = Color.green;
	public Material ECGMaterial;
	public bool FlatLine;
	public bool ShowBorder;

	Camera renderingCamera;
	float height = 85f;

	Vector3 startingPosition;

	private struct IntervalProfile
	{
		public string Name;
		public float Start;
		public float Length;
		public float Amplitude;
		public float BeatModifier;
		public List<Vector2> Points;
	}
	
	List<IntervalProfile> Intervals = new List<IntervalProfile>();

	VectorLine ECGLine;
	VectorLine BorderLine;

	[Range(-1.0f, 1.0f)]
	public float Deviation;

	bool isVisible = true;
	/// <summary>
	/// Set after the first draw so that Update draws only once.
	/// </summary>
	private bool draw;

	void Awake ()
	{
		// Prefers the camera of a ViewControl on the same object, and falls back to the shared UI
		// camera.
		if (renderingCamera == null) {
			ViewControl viewControl = GetComponent<ViewControl>();
			if (viewControl != null) {
				renderingCamera = viewControl.RenderingCamera;
			} else {
				renderingCamera = CameraManager.UserInterfaceCamera;
			}
		}

		IntervalProfile tempIP = new IntervalProfile()
		{
			Name = "Start interval",
			Start = 0.01f,
			Length = 0.05f,
			Amplitude = 0,
			BeatModifier = 0f,
			Points = new List<Vector2>()
			{
				new Vector2()
				{
					x = 0.5f,
					y = 0
				}
			}
		};
		Intervals.Add(tempIP);

		tempIP = new IntervalProfile()
		{
			Name = "PR interval",
			Start = 0.1f,
			Length = 0.1f,
			Amplitude = 0.1f,
			BeatModifier = 0,
			Points = new List<Vector2>()
			{
				new Vector2()
				{
					x = 0.55f,
					y = 1f
				}
			}
		};
		Intervals.Add(tempIP);
		
		tempIP = new IntervalProfile()
		{
			Name = "QRS complex",
			Start = 0.25f,
			Length = 0.2f,
			Amplitude = 1,
			BeatModifier = 0,
			Points = new List<Vector2>()
			{
				new Vector2()
				{
					x = 0.25f,
					y = -0.1f
				},
				new Vector2()
				{
					x = 0.5f,
					y = 1f
				},
				new Vector2()
				{
					x = 0.75f,
					y = -0.3f
				}
			}
		};
		Intervals.Add(tempIP);

		tempIP = new IntervalProfile()
		{
			Name = "QT interval",
			Start = 0.52f,
			Length = 0.48f,
			Amplitude = 0.16f,
			BeatModifier = 0f,
			Points = new List<Vector2>()
			{
				new Vector2()
				{
					x = 0.15f,
					y = 1f
				},
				new Vector2()
				{
					x = 0.35f,
					y = 0.1f
				},
				new Vector2()
				{
					x = 0.5f,
					y = 0
				},
				new Vector2()
				{
					x = 0.6f,
					y = 0
				},
				new Vector2()
				{
					x = 0.7f,
					y = 0
				},
				new Vector2()
				{
					x = 0.8f,
					y = 0
				},
				new Vector2()
				{
					x = 0.9f,
					y = 0
				}
			}
		};
		Intervals.Add(tempIP);
		
		BuildECGLine();
	}

	/// <summary>
	/// Before the line exists, only the flag is stored; Update then skips the first draw while the
	/// flag is false.
	/// </summary>
	public void SetVisibilityState(bool visible)
	{
		isVisible = visible;
		if (ECGLine != null) {
			ECGLine.active = isVisible;
		}
	}

	void BuildECGLine ()
	{
		var beats = Beats;
		var bodySegments = Mathf.Floor(Width * BeatWidth);
		// For example, with Width 256, BeatWidth 1 and 2 beats, 512 exceeds 256, so each beat gets
		// 128.
		if (bodySegments * beats > Width) // clamp beatwidth
		{
			bodySegments = Width / beats;
		}

		// Width 256 and a modifier of 1 give a height of about 85.3.
		height = (Width / 3) * HeightModifier;

		// The baseline starts at the left edge, a quarter of the height below centre.
		var startPos = new Vector2(0, 0) + new Vector2(-Width * 0.5f, -height * 0.25f);

		var points = new List<Vector2>();
		points.Add(startPos);

		Vector2 temp = Vector2.zero;
		// Offsets the beats so the whole block is centred. For example, one beat of 128 within 256
		// gives an offset of 64.
		temp.x = Width * 0.5f - (bodySegments * beats * 0.5f);
		Vector2 previousCPosition = Vector2.zero;

		if (!FlatLine)
		{
			for (var b = 0; b < Beats; b++)
			{
				foreach (IntervalProfile ip in Intervals)
				{
					// Positions are floored to whole units. For example, QRS in a 256-wide beat
					// starts 64 in and lasts floor(51.2) = 51.
					var intervalStartPosition = temp.x + startPos.x + Mathf.Floor(ip.Start * bodySegments);
					var intervalEndPosition = intervalStartPosition + Mathf.Floor(ip.Length * bodySegments);
					var intervalLength = intervalEndPosition - intervalStartPosition;

					points.Add(new Vector2(intervalStartPosition, startPos.y));

					var amplitude = ip.Amplitude;
					// Matched by name, so renaming this interval stops QRSModifier from applying.
					if (ip.Name == "QRS complex")
					{
						amplitude *= QRSModifier;
					}
					foreach (Vector2 cp in ip.Points)
					{
						Vector2 cPos = new Vector2(intervalStartPosition + Mathf.Floor(intervalLength * cp.x), startPos.y + Mathf.Floor(height * (amplitude * cp.y)));
						var devi = 1 - Deviation * 1 * Random.Range(0, 1f);
						cPos.y = cPos.y * devi;
						// A point is kept only if it lies strictly right of the last one, so x
						// always increases along the spline.
						if (cPos.x > points[points.Count - 1].x)
						{
							points.Add(cPos);
						}
					}

					previousCPosition = new Vector2(intervalEndPosition, startPos.y);
					if (previousCPosition.x > points[points.Count - 1].x)
					{
						points.Add(previousCPosition);
					}
				}
				
				temp.x += bodySegments;
			}
		}
		else
		{
			// Lays 64 evenly spaced baseline points; the last one falls one segment short of the
			// right edge.
			var flatSegmentWidth = Width / 64;
			for (int i = 0; i < 64; i++)
			{
				points.Add(new Vector2(startPos.x + i * flatSegmentWidth,startPos.y));
			}
		}

		// For example, 256 segments times 2 beats gives 512 segments and 513 points.
		var segs = (int) (Segments * Beats);

		if(ECGLine == null) {
			// The material is instantiated, so later SetFloat and SetColor calls change only this
			// line's copy and not the asset.
			ECGLine = new VectorLine("ECG", new Vector3 [segs + 1], Instantiate (ECGMaterial), 6, LineType.Continuous, Joins.Weld);
			ECGLine.AttachToVectorLineHolder();
		}
		else {
			// Later rebuilds reuse the same line and only resize its point array.
			ECGLine.Resize(segs + 1);
		}

		var pixelSize = 0.005f;

		// Layout units are scaled by 0.005, so a 256-wide trace spans 1.28 world units.
		Vector3[] p = points.ConvertAll(x => new Vector3(x.x * pixelSize, x.y * pixelSize)).ToArray();
		
		ECGLine.MakeSpline(p, segs, false);
		ECGLine.maxWeldDistance = 0.75f;
		
		ECGLine.layer = gameObject.layer;

		// The red channel encodes each point's position along the line, from 0 at the start rising
		// to just under 1; green and blue are 0.
		for (var i = 0; i < ECGLine.points3.Length; i++)
		{
			var f = i / (float) ECGLine.points3.Length;
			ECGLine.SetColor(new Color(f, 0, 0), i);
		}

		if(FlatLine) {
			ECGLine.material.SetFloat ("_Length", 0.01f);
		} else {
			ECGLine.material.SetFloat ("_Length", 0.3f);
		}

		// Speed is divided per beat. For example, Speed 1 with 2 beats writes 0.5.
		ECGLine.material.SetFloat ("_Speed", Speed / beats);
		ECGLine.material.SetColor ("_Color", Color);
	}

	void OnValidate()
	{
		// Inspector edits made in play mode rebuild and redraw the trace once it exists.
		if (Application.isPlaying && ECGLine != null) {
			RefreshECG ();
		}
	}

	public void RefreshECG()
	{
		BuildECGLine ();
		ECGLine.Draw3D (renderingCamera, true);
	}

	public void UpdateECGPosition()
	{
		// Moves and rotates only the line's object to follow this transform; the spline points
		// themselves are unchanged.
		if (ECGLine != null && ECGLine.points3.Length > 0) {
			Vector3 p = transform.position;
			ECGLine.vectorObject.transform.position = p;
			ECGLine.vectorObject.transform.rotation = transform.rotation;
		}
	}

	[System.Obsolete("ECG is now rendered in world space, not screen space.")]
	public void SetECGPosition (float x, float y, ViewControl.AnchorTypes positioning = ViewControl.AnchorTypes.None)
	{
		if (ECGLine != null) {
			var hw = CameraManager.UserInterfaceCamera.pixelWidth;
			var hh = CameraManager.UserInterfaceCamera.pixelHeight;

			// Converts screen pixels into coordinates centred on the UI camera's view.
			x -= hw * 0.5f;
			y -= hh * 0.5f;

			Vector2 borderDim = Vector2.zero;

			switch (positioning)
			{
			case ViewControl.AnchorTypes.DockTopLeft:
				x += borderDim.x / 2;
				y -= borderDim.y / 2;
				break;
			case ViewControl.AnchorTypes.DockTopCentre:
				y -= borderDim.y / 2;
				break;
			case ViewControl.AnchorTypes.DockTopRight:
				x -= borderDim.x / 2;
				y -= borderDim.y / 2;
				break;
			case ViewControl.AnchorTypes.DockCentreLeft:
				x += borderDim.x / 2;
				break;
			case ViewControl.AnchorTypes.DockCentreRight:
				x -= borderDim.x / 2;
				break;
			case ViewControl.AnchorTypes.DockBottomLeft:
				x += borderDim.x / 2;
				y += borderDim.y / 2;
				break;
			case ViewControl.AnchorTypes.DockBottomCentre:
				y += borderDim.y / 2;
				break;
			case ViewControl.AnchorTypes.DockBottomRight:
				x -= borderDim.x / 2;
				y += borderDim.y / 2;
				break;
			case ViewControl.AnchorTypes.None:
				break;
			}
			ECGLine.vectorObject.transform.localPosition = new Vector3(x, y, 0);
		}
	}

	public Bounds GetVectorLineBounds ()
	{
		return new Bounds();
	}
	
	/// <summary>
	/// Updates both the material and the field, so a later rebuild keeps the new colour.
	/// </summary>
	public void SetColor(Color color)
	{
		ECGLine.material.SetColor("_Color", color);
		Color = color;
	}

	public void SetAlpha(float alpha)
	{
		ECGLine.material.SetFloat("_Alpha", alpha);
	}
	
	/// <summary>
	/// Stores the undivided speed so that a rebuild divides it by the beat count again.
	/// </summary>
	public void SetSpeed(float speed)
	{
		ECGLine.material.SetFloat("_Speed", speed / Beats);
		Speed = speed;
	}

	private void Update(){
		// Draws only once; later changes to the shape need RefreshECG.
		if(!draw && isVisible && ECGLine != null){
			draw = true;
			ECGLine.Draw3D(renderingCamera, false);
		}
	}

	private void OnDisable(){
		if(ECGLine!=null){
			ECGLine.active = false;
		}
	}

	/// <summary>
	/// Re-enabling shows the line only if SetVisibilityState last allowed it.
	/// </summary>
	private void OnEnable(){
		if(isVisible){
			if(ECGLine!=null){
				ECGLine.active = true;
			}
		}
	}
}
