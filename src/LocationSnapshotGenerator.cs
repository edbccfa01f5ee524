using System;
using UnityEngine;

/// <summary>
/// Takes the top-down picture of a location's hull shown on the campaign map: the hull mesh,
/// seen from above and fitted to the picture, in the hull material's colour on a clear
/// background. OnSnapshotTaken reports each picture with the location it belongs to.
/// </summary>
public static class LocationSnapshotGenerator
{
	private const int snapshotSize = 256;

	/// <summary>
	/// Border left clear around the hull, in pixels.
	/// </summary>
	private const int border = 4;

	public static event Action<Texture2D, LocationGameModel> OnSnapshotTaken;

	/// <summary>
	/// Draws the hull and reports it through OnSnapshotTaken. position is the hull's centre in the
	/// world; the picture is fitted to the mesh itself, so it only places the view.
	/// </summary>
	public static void TakeLocationSnapshot(Mesh mesh, Material material, Vector3 position, LocationGameModel key)
	{
		var hullColour = new Color32(255, 255, 255, 255);
		if (material != null)
		{
			Color c = material.color;
			hullColour = new Color32((byte)(Mathf.Clamp01(c.r) * 255f), (byte)(Mathf.Clamp01(c.g) * 255f), (byte)(Mathf.Clamp01(c.b) * 255f), 255);
		}

		var clear = new Color32(0, 0, 0, 0);

		var pixels = new Color32[snapshotSize * snapshotSize];
		for (int i = 0; i < pixels.Length; i++)
		{
			pixels[i] = clear;
		}

		Vector3[] vertices = mesh != null ? mesh.vertices : null;
		int[] triangles = mesh != null ? mesh.triangles : null;
		if (vertices != null && triangles != null && vertices.Length > 0)
		{
			DrawTriangles(pixels, vertices, triangles, position, hullColour);
		}

		var snapshot = new Texture2D(snapshotSize, snapshotSize, TextureFormat.ARGB32, false);
		snapshot.SetPixels32(pixels);
		snapshot.Apply();

		OnSnapshotTaken?.Invoke(snapshot, key);
	}

	private static void DrawTriangles(Color32[] pixels, Vector3[] vertices, int[] triangles, Vector3 position, Color32 colour)
	{
		// The hull is seen from above, so x runs across the picture and z up it.
		float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
		foreach (Vector3 v in vertices)
		{
			float x = v.x - position.x;
			float z = v.z - position.z;
			minX = Mathf.Min(minX, x);
			maxX = Mathf.Max(maxX, x);
			minZ = Mathf.Min(minZ, z);
			maxZ = Mathf.Max(maxZ, z);
		}

		float extent = Mathf.Max(maxX - minX, maxZ - minZ);
		if (extent <= 0f)
		{
			return;
		}

		// One scale for both axes keeps the hull's proportions; the shorter side is centred.
		float scale = (snapshotSize - 1 - border * 2) / extent;
		float offsetX = border + ((snapshotSize - 1 - border * 2) - (maxX - minX) * scale) / 2f;
		float offsetY = border + ((snapshotSize - 1 - border * 2) - (maxZ - minZ) * scale) / 2f;

		var points = new Vector2[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			points[i] = new Vector2(
				offsetX + (vertices[i].x - position.x - minX) * scale,
				offsetY + (vertices[i].z - position.z - minZ) * scale);
		}

		for (int t = 0; t + 2 < triangles.Length; t += 3)
		{
			int ia = triangles[t], ib = triangles[t + 1], ic = triangles[t + 2];
			if (ia < 0 || ib < 0 || ic < 0 || ia >= points.Length || ib >= points.Length || ic >= points.Length)
			{
				continue;
			}

			FillTriangle(pixels, points[ia], points[ib], points[ic], colour);
		}
	}

	private static void FillTriangle(Color32[] pixels, Vector2 a, Vector2 b, Vector2 c, Color32 colour)
	{
		float area = (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
		if (Mathf.Abs(area) < 1e-6f)
		{
			return;
		}

		int left = Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))), 0, snapshotSize - 1);
		int right = Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))), 0, snapshotSize - 1);
		int bottom = Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y))), 0, snapshotSize - 1);
		int top = Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))), 0, snapshotSize - 1);

		for (int y = bottom; y <= top; y++)
		{
			for (int x = left; x <= right; x++)
			{
				// A pixel is inside when its centre is on the same side of all three edges,
				// whichever way round the triangle is wound.
				float px = x + 0.5f;
				float py = y + 0.5f;
				float w0 = (b.x - a.x) * (py - a.y) - (px - a.x) * (b.y - a.y);
				float w1 = (c.x - b.x) * (py - b.y) - (px - b.x) * (c.y - b.y);
				float w2 = (a.x - c.x) * (py - c.y) - (px - c.x) * (a.y - c.y);
				bool inside = area > 0f ? (w0 >= 0f && w1 >= 0f && w2 >= 0f) : (w0 <= 0f && w1 <= 0f && w2 <= 0f);
				if (inside)
				{
					pixels[y * snapshotSize + x] = colour;
				}
			}
		}
	}
}
