// Stand-in for Vectrosity.VectorLine: a line through 3D points drawn by the vector-line library. Here it holds its
// points, colours and settings on a real GameObject and draws nothing; the point geometry it hands back is computed.
using UnityEngine;

namespace Vectrosity
{
	/// <summary>
	/// A named line through a Vector3 array. Drawing is a no-op; the object, points, colours and draw range are kept.
	/// </summary>
	public class VectorLine
	{
		private static Camera vectorCamera;
		private static Camera camera3D;
		private static int vectorCamDepth;

		private Vector3[] points;
		private Color[] colors;
		private readonly LineType lineType;
		private readonly Joins joins;
		private float width;
		private bool isActive = true;
		private int lineLayer;
		private Vector3 lastFixedNormal;
		private float lastPixelSize;
		private int drawCount;

		/// <summary>
		/// The snapshot of points3 taken at the last draw, kept by callers to skip unchanged redraws.
		/// </summary>
		public Vector3[] previousPoints3;

		public Camera renderCamera;
		public bool continuousTexture;
		public float maxWeldDistance;
		public bool smoothWidth;

		public int drawStart;
		public int drawEnd;
		public int minDrawIndex;
		public int maxDrawIndex;

		public VectorLine(string name, Vector3[] points, Material material, float width)
			: this(name, points, material, width, LineType.Continuous, Joins.None)
		{
		}

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
			: this(name, points, material, width, lineType, Joins.None)
		{
		}

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
		{
			this.points = points ?? new Vector3[0];
			this.material = material;
			this.width = width;
			this.lineType = lineType;
			this.joins = joins;
			this.colors = new Color[this.points.Length];
			for (int i = 0; i < this.colors.Length; i++)
			{
				this.colors[i] = Color.white;
			}
			ResetDrawRange();

			vectorObject = new GameObject(name);
			vectorObject.AddComponent<MeshFilter>();
			vectorObject.AddComponent<MeshRenderer>();
			renderCamera = camera3D;
		}

		/// <summary>
		/// The object that carries the line's mesh; it can be reparented and moved like any other.
		/// </summary>
		public GameObject vectorObject { get; private set; }

		public Material material { get; set; }

		/// <summary>
		/// The line's points, written in place by callers. Setting a new array resets the draw range to all of it.
		/// </summary>
		public Vector3[] points3
		{
			get { return points; }
			set
			{
				points = value ?? new Vector3[0];
				if (colors.Length != points.Length)
				{
					System.Array.Resize(ref colors, points.Length);
				}
				ResetDrawRange();
			}
		}

		/// <summary>
		/// Turning the line off deactivates its object.
		/// </summary>
		public bool active
		{
			get { return isActive; }
			set
			{
				isActive = value;
				if (vectorObject != null)
				{
					vectorObject.SetActive(value);
				}
			}
		}

		public int layer
		{
			get { return lineLayer; }
			set
			{
				lineLayer = value;
				if (vectorObject != null)
				{
					vectorObject.layer = value;
				}
			}
		}

		public static void SetCamera(Camera camera)
		{
			if (vectorCamera == null)
			{
				GameObject holder = new GameObject("VectorCam");
				vectorCamera = holder.AddComponent<Camera>();
			}
			if (camera3D == null)
			{
				camera3D = camera;
			}
		}

		public static void SetCamera3D(Camera camera)
		{
			camera3D = camera;
		}

		public static void SetVectorCamDepth(int depth)
		{
			vectorCamDepth = depth;
		}

		/// <summary>
		/// The camera the library made for its lines in SetCamera; null before that.
		/// </summary>
		public static Camera GetCamera()
		{
			return vectorCamera;
		}

		/// <summary>
		/// Destroys the line's object and clears the caller's reference.
		/// </summary>
		public static void Destroy(ref VectorLine line)
		{
			if (line == null)
			{
				return;
			}
			if (line.vectorObject != null)
			{
				UnityEngine.Object.Destroy(line.vectorObject);
			}
			line = null;
		}

		public void Draw3D()
		{
			drawCount++;
		}

		public void DrawFixed3D(Vector3 normal, float pixelSize)
		{
			lastFixedNormal = normal;
			lastPixelSize = pixelSize;
			drawCount++;
		}

		public void SetColor(Color color)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = color;
			}
		}

		/// <summary>
		/// Colours one segment; an index past the end of the line is ignored.
		/// </summary>
		public void SetColor(Color color, int index)
		{
			if (index >= 0 && index < colors.Length)
			{
				colors[index] = color;
			}
		}

		public void SetWidth(float width)
		{
			this.width = width;
		}

		public void ZeroPoints()
		{
			System.Array.Clear(points, 0, points.Length);
		}

		/// <summary>
		/// Zeroes the points from startIndex to endIndex, both included, clamped to the array.
		/// </summary>
		public void ZeroPoints(int startIndex, int endIndex)
		{
			int start = Mathf.Max(0, startIndex);
			int end = Mathf.Min(points.Length - 1, endIndex);
			for (int i = start; i <= end; i++)
			{
				points[i] = Vector3.zero;
			}
		}

		/// <summary>
		/// Gives the line a new point count, keeping the points that still fit, and resets the draw range.
		/// </summary>
		public void Resize(int newCount)
		{
			if (newCount < 0)
			{
				newCount = 0;
			}
			System.Array.Resize(ref points, newCount);
			int oldColorCount = colors.Length;
			System.Array.Resize(ref colors, newCount);
			for (int i = oldColorCount; i < newCount; i++)
			{
				colors[i] = Color.white;
			}
			ResetDrawRange();
		}

		/// <summary>
		/// Places the points on a circle in the XY plane around origin. The first point sits at pointRotation degrees
		/// (counter-clockwise from +X); a continuous line repeats it at the end to close the circle, a discrete line
		/// gets one point pair per segment.
		/// </summary>
		public void MakeCircle(Vector3 origin, float radius, int segments, float pointRotation)
		{
			if (segments <= 0)
			{
				return;
			}
			float step = 360f / segments;
			if (lineType == LineType.Continuous)
			{
				for (int i = 0; i <= segments && i < points.Length; i++)
				{
					points[i] = CirclePoint(origin, radius, pointRotation + step * i);
				}
			}
			else
			{
				for (int i = 0; i < segments && i * 2 + 1 < points.Length; i++)
				{
					points[i * 2] = CirclePoint(origin, radius, pointRotation + step * i);
					points[i * 2 + 1] = CirclePoint(origin, radius, pointRotation + step * (i + 1));
				}
			}
		}

		/// <summary>
		/// Fills the first segments + 1 points with a Catmull-Rom curve through splinePoints, closed back to the first
		/// point when loop is set.
		/// </summary>
		public void MakeSpline(Vector3[] splinePoints, int segments, bool loop)
		{
			if (splinePoints == null || splinePoints.Length == 0 || segments <= 0)
			{
				return;
			}
			int count = splinePoints.Length;
			int sections = loop ? count : count - 1;
			for (int i = 0; i <= segments && i < points.Length; i++)
			{
				if (sections <= 0)
				{
					points[i] = splinePoints[0];
					continue;
				}
				float t = (float)i / segments * sections;
				int k = Mathf.Min((int)t, sections - 1);
				float u = t - k;
				Vector3 p0 = SplinePoint(splinePoints, k - 1, loop);
				Vector3 p1 = SplinePoint(splinePoints, k, loop);
				Vector3 p2 = SplinePoint(splinePoints, k + 1, loop);
				Vector3 p3 = SplinePoint(splinePoints, k + 2, loop);
				float u2 = u * u;
				float u3 = u2 * u;
				points[i] = 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
			}
		}

		/// <summary>
		/// The point at fraction t (clamped to 0..1) of the drawn length of the line, measured along its segments
		/// between drawStart and drawEnd.
		/// </summary>
		public Vector3 GetPoint3D01(float t)
		{
			if (points.Length == 0)
			{
				return Vector3.zero;
			}
			int start = Mathf.Clamp(drawStart, 0, points.Length - 1);
			int end = Mathf.Clamp(drawEnd, start, points.Length - 1);
			int step = lineType == LineType.Discrete ? 2 : 1;
			if (lineType == LineType.Discrete)
			{
				start -= start % 2;
			}

			float total = 0f;
			for (int i = start; i + 1 <= end; i += step)
			{
				total += Vector3.Distance(points[i], points[i + 1]);
			}
			if (total <= 0f)
			{
				return points[start];
			}

			float target = Mathf.Clamp01(t) * total;
			Vector3 last = points[start];
			for (int i = start; i + 1 <= end; i += step)
			{
				float length = Vector3.Distance(points[i], points[i + 1]);
				if (length > 0f && target <= length)
				{
					return Vector3.Lerp(points[i], points[i + 1], target / length);
				}
				target -= length;
				last = points[i + 1];
			}
			return last;
		}

		private void ResetDrawRange()
		{
			drawStart = 0;
			drawEnd = Mathf.Max(0, points.Length - 1);
			minDrawIndex = 0;
			maxDrawIndex = drawEnd;
		}

		private static Vector3 CirclePoint(Vector3 origin, float radius, float degrees)
		{
			double radians = degrees * System.Math.PI / 180.0;
			return origin + new Vector3((float)System.Math.Cos(radians), (float)System.Math.Sin(radians), 0f) * radius;
		}

		private static Vector3 SplinePoint(Vector3[] splinePoints, int index, bool loop)
		{
			int count = splinePoints.Length;
			if (loop)
			{
				return splinePoints[((index % count) + count) % count];
			}
			return splinePoints[Mathf.Clamp(index, 0, count - 1)];
		}
	}
}
