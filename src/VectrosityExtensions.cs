using System.Linq;

using Vectrosity;
using UnityEngine;

public static class VectrosityExtensions
{
	static GameObject vectrosityObjectHolder;
	static Camera previousCamera;

	public static void AttachToVectorLineHolder(this VectorLine vectorLine)
	{
		if (vectrosityObjectHolder == null)
		{
			vectrosityObjectHolder = new GameObject();
			vectrosityObjectHolder.name = "VectorLine Holder";
			vectrosityObjectHolder.transform.position = Vector3.zero;
			vectrosityObjectHolder.transform.rotation = Quaternion.identity;
		}

		// Lines that already have a parent are not moved under the holder.
		if (vectorLine.vectorObject.transform.parent == null)
		{
			vectorLine.vectorObject.transform.parent = vectrosityObjectHolder.transform;
		}
	}

	public static void Draw3D(this VectorLine vectorLine, Camera fromCamera, bool forceDraw = false)
	{
		if (vectorLine == null)
		{
			throw new System.Exception("VectorLine is null!");
		}

		if (fromCamera == null)
		{
			throw new System.Exception("Camera is null!");
		}

		// Dirty Check
		bool needsDraw = true;
		// forceDraw skips both the length check and the point comparison and always draws.
		var requireCailbration = forceDraw;

		// If we haven't saved points yet, or they're no longer the same length, then save them and draw
		if (!requireCailbration)
		{
			// When there is no snapshot yet or the length changed, the snapshot is refreshed and a
			// draw is required.
			if (vectorLine.previousPoints3 == null || vectorLine.previousPoints3.Length != vectorLine.points3.Length)
			{
				vectorLine.previousPoints3 = vectorLine.points3.ToArray();

				requireCailbration = true;
			}
		}

		// Check if any points have changed
		if (!requireCailbration)
		{
			// Assume no change
			var same = false;

			// Local reference
			var points = vectorLine.points3;

			// Check if lengths match
			if (points.Length == vectorLine.previousPoints3.Length)
			{
				// Assume same
				same = true;

				// Loop through points to check
				for (int i = 0; i < points.Length; i++)
				{
					// Exact float comparison: any change, however small, triggers a redraw. The
					// snapshot is copied before drawing so the next call compares against these
					// points.
					if (points[i].x != vectorLine.previousPoints3[i].x
					 || points[i].y != vectorLine.previousPoints3[i].y
					 || points[i].z != vectorLine.previousPoints3[i].z)
					{
						// Save previous values
						System.Array.Copy(points, vectorLine.previousPoints3, points.Length);

						// Mark as different (jump out of loop)
						same = false;
						break;
					}
				}
			}

			// If the arrays of points are the same, then do not need to draw
			if (same)
			{
				needsDraw = false;
			}
		}

		if (needsDraw)
		{
			// The camera is assigned only when a draw is about to happen, so changing cameras
			// alone does not cause a redraw.
			if (vectorLine.renderCamera != fromCamera)
			{
				vectorLine.renderCamera = fromCamera;
			}

			// Force a draw to the assigned render camera
			vectorLine.Draw3D();
		}
	}
}
