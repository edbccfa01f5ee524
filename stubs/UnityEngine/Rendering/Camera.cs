// Stand-in for UnityEngine.Camera: view settings and the perspective/orthographic mapping between world, screen
// and viewport points, computed from the transform and the Screen size; it renders nothing.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A camera. Looks along its transform's forward (+z) with +x right and +y up; screen points are in pixels
	/// from the bottom-left of the screen, with z the distance in front of the camera.
	/// </summary>
	public class Camera : Behaviour
	{
		private float fov = 60f;
		private float aspectOverride = -1f;
		private Rect viewportRect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The camera rendering at the moment; null outside rendering, which never happens here.</summary>
		public static Camera current { get; internal set; }

		public float fieldOfView { get { return fov; } set { fov = value; } }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public TransparencySortMode transparencySortMode { get; set; }
		public RenderTexture targetTexture { get; set; }

		/// <summary>The normalised part of the screen this camera draws into.</summary>
		public Rect rect
		{
			get { return viewportRect; }
			set { viewportRect = value; }
		}

		private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		private float PixelX { get { return viewportRect.x * TargetWidth; } }
		private float PixelY { get { return viewportRect.y * TargetHeight; } }

		public int pixelWidth { get { return (int)Math.Round(viewportRect.width * TargetWidth); } }
		public int pixelHeight { get { return (int)Math.Round(viewportRect.height * TargetHeight); } }

		/// <summary>Width over height of the pixel area, unless set.</summary>
		public float aspect
		{
			get
			{
				if (aspectOverride > 0f) return aspectOverride;
				return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
			}
			set { aspectOverride = value; }
		}

		public void ResetAspect() { aspectOverride = -1f; }

		/// <summary>Renders the camera by hand; nothing is drawn.</summary>
		public void Render() { }

		// The camera's axes in world space.
		private void Basis(out Vector3 origin, out Vector3 right, out Vector3 up, out Vector3 forward)
		{
			Transform t = transform;
			Quaternion q = t.rotation;
			origin = t.position;
			right = q * new Vector3(1f, 0f, 0f);
			up = q * new Vector3(0f, 1f, 0f);
			forward = q * new Vector3(0f, 0f, 1f);
		}

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		private void HalfExtents(out float halfWidth, out float halfHeight)
		{
			halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fov * 0.5f * Math.PI / 180.0);
			halfWidth = halfHeight * aspect;
		}

		private static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		private static Vector3 Combine(Vector3 o, Vector3 r, float x, Vector3 u, float y, Vector3 f, float z)
		{
			return new Vector3(
				o.x + r.x * x + u.x * y + f.x * z,
				o.y + r.y * x + u.y * y + f.y * z,
				o.z + r.z * x + u.z * y + f.z * z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 o, r, u, f;
			Basis(out o, out r, out u, out f);
			var d = new Vector3(position.x - o.x, position.y - o.y, position.z - o.z);
			float x = Dot(d, r), y = Dot(d, u), z = Dot(d, f);
			float hw, hh;
			HalfExtents(out hw, out hh);
			float nx, ny;
			if (orthographic)
			{
				nx = x / hw;
				ny = y / hh;
			}
			else
			{
				float w = Math.Abs(z) < 1e-7f ? 1e-7f : z;
				nx = x / (w * hw);
				ny = y / (w * hh);
			}
			return new Vector3(PixelX + (nx + 1f) * 0.5f * pixelWidth, PixelY + (ny + 1f) * 0.5f * pixelHeight, z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 o, r, u, f;
			Basis(out o, out r, out u, out f);
			float hw, hh;
			HalfExtents(out hw, out hh);
			float nx = pixelWidth > 0 ? (position.x - PixelX) / pixelWidth * 2f - 1f : 0f;
			float ny = pixelHeight > 0 ? (position.y - PixelY) / pixelHeight * 2f - 1f : 0f;
			float z = position.z;
			float x = orthographic ? nx * hw : nx * hw * z;
			float y = orthographic ? ny * hh : ny * hh * z;
			return Combine(o, r, x, u, y, f, z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(ViewportToScreenPoint(position));
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			return ScreenToViewportPoint(WorldToScreenPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(
				pixelWidth > 0 ? (position.x - PixelX) / pixelWidth : 0f,
				pixelHeight > 0 ? (position.y - PixelY) / pixelHeight : 0f,
				position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(PixelX + position.x * pixelWidth, PixelY + position.y * pixelHeight, position.z);
		}

		/// <summary>The ray from the near plane through a screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 o, r, u, f;
			Basis(out o, out r, out u, out f);
			Vector3 start = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(start, f);
			var dir = new Vector3(start.x - o.x, start.y - o.y, start.z - o.z);
			return new Ray(start, Normalise(dir));
		}

		/// <summary>The six inward-facing planes of the view volume, left, right, bottom, top, near, far.</summary>
		internal void FrustumPlanes(Vector3[] normals, float[] distances)
		{
			Vector3 o, r, u, f;
			Basis(out o, out r, out u, out f);
			float hw, hh;
			HalfExtents(out hw, out hh);
			if (orthographic)
			{
				SetPlane(normals, distances, 0, r, Combine(o, r, -hw, u, 0f, f, 0f));
				SetPlane(normals, distances, 1, Neg(r), Combine(o, r, hw, u, 0f, f, 0f));
				SetPlane(normals, distances, 2, u, Combine(o, r, 0f, u, -hh, f, 0f));
				SetPlane(normals, distances, 3, Neg(u), Combine(o, r, 0f, u, hh, f, 0f));
			}
			else
			{
				SetPlane(normals, distances, 0, Normalise(Combine(default(Vector3), r, 1f, u, 0f, f, hw)), o);
				SetPlane(normals, distances, 1, Normalise(Combine(default(Vector3), r, -1f, u, 0f, f, hw)), o);
				SetPlane(normals, distances, 2, Normalise(Combine(default(Vector3), r, 0f, u, 1f, f, hh)), o);
				SetPlane(normals, distances, 3, Normalise(Combine(default(Vector3), r, 0f, u, -1f, f, hh)), o);
			}
			SetPlane(normals, distances, 4, f, Combine(o, r, 0f, u, 0f, f, nearClipPlane));
			SetPlane(normals, distances, 5, Neg(f), Combine(o, r, 0f, u, 0f, f, farClipPlane));
		}

		private static Vector3 Neg(Vector3 v) { return new Vector3(-v.x, -v.y, -v.z); }

		private static Vector3 Normalise(Vector3 v)
		{
			float m = (float)Math.Sqrt(Dot(v, v));
			return m > 1e-12f ? new Vector3(v.x / m, v.y / m, v.z / m) : v;
		}

		private static void SetPlane(Vector3[] normals, float[] distances, int i, Vector3 normal, Vector3 point)
		{
			normals[i] = normal;
			distances[i] = -Dot(normal, point);
		}
	}
}
