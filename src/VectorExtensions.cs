/*
 * Geometry helpers on Unity vectors: rounding to a Point or to a grid, path length, distance-based
 * interpolation along a polyline, and smoothing a polyline. Smoothing first resamples the path
 * evenly, then inserts Catmull-Rom midpoints. Smooth calls CatmullRom; the other methods stand
 * alone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class VectorExtensions
{
    public static Point ToPoint(this Vector2 v)
    {
        // Mathf.RoundToInt rounds halves to even, so (2.5, 3.5) becomes (2, 4).
        return new Point(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }
    
    public static Vector3 Snap(this Vector3 v, float increment)
    {
        // Each axis snaps to the nearest multiple of increment. With increment 0.5, x = 1.3 gives
        // round(2.6) * 0.5 = 1.5.
        return new Vector3(Mathf.Round(v.x / increment) * increment, Mathf.Round(v.y / increment) * increment, Mathf.Round(v.z / increment) * increment);
    }

    public static float Distance(this Vector3[] vectors, int count = -1)
    {
        if (vectors == null || vectors.Length <= 1)
        {
            return 0;
        }

        // -1 means the whole array, and larger counts are clamped to its length. With 4 points and
        // count 3, only the first two segments are summed.
        if (count == -1)
        {
            count = vectors.Length;
        }
        else
        {
            count = Mathf.Min(count, vectors.Length);
        }

        var total = 0f;
        for (int i = 0; i < count - 1; i++)
        {
            total += Vector3.Distance(vectors[i], vectors[i + 1]);
        }

        return total;
    }

    /// http://answers.unity3d.com/questions/1026708/spherical-interpolation-between-more-than-two-quat.html
    public static Vector3 Lerp(this Vector3[] vectors, int length, float t)
    {
        Vector3 lerpPosition = Vector3.zero;

        float totalLength = 0f;
        // Assumes length is at least 1 and no larger than vectors.Length.
        float[] sectionLengths = new float[length];

        // calculate length of the path and the cumulative length at the end of each section
        sectionLengths[0] = 0;
        for (int i = 0; i < length - 1; i++)
        {
            totalLength += Vector3.Distance(vectors[i], vectors[i + 1]);
            sectionLengths[i + 1] = totalLength;
        }

        // Mathf.Lerp clamps t to [0, 1], so the target distance stays on the path. For points
        // (0,0,0), (1,0,0), (3,0,0) and t = 0.5, the total is 3 and the target is 1.5. That falls
        // in the second section at (1.5 - 1) / 2 = 0.25, giving (1.5, 0, 0).
        var unitDistance = Mathf.Lerp(0, totalLength, t);

        for (int i = 0; i < length - 1; i++)
        {
            float dist0 = sectionLengths[i];
            float dist1 = sectionLengths[i + 1];
            if (unitDistance >= dist0 && unitDistance <= dist1)
            {
                float inSectionLerp = (unitDistance - dist0) / (dist1 - dist0);
                lerpPosition = Vector3.Lerp(vectors[i], vectors[i + 1], inSectionLerp);
                break;
            }
        }

        // Stays the zero vector if no section matched.
        return lerpPosition;
    }
        
    public static void Smooth(this List<Vector3> pointList, float increment)
    {
        if (pointList.Count <= 1)
        {
            return;
        }

        var tempList = new List<Vector3>();
        for (int i = 0; i < pointList.Count - 1; i++)
        {
            var startPoint = pointList[i];
            var endPoint = pointList[i + 1];

            var distance = Vector3.Distance(startPoint, endPoint);
            var direction = (endPoint - startPoint).normalized;

            // Resamples each segment at increment spacing from its start. A segment of length 1
            // with increment 0.25 adds offsets 0, 0.25, 0.5 and 0.75, and the next segment's start
            // supplies the end point.
            for (int j = 0; j < distance / increment; j++)
            {
                tempList.Add(startPoint + direction * (j * increment));
            }
        }
        tempList.Add(pointList[pointList.Count - 1]);

        pointList.Clear();
        pointList.AddRange(tempList);
        tempList.Clear();

        // Catmull-Rom needs four neighbouring points, so a shorter list stays resampled but
        // unsmoothed.
        if (pointList.Count < 4)
        {
            return;
        }

        tempList.Add(pointList[0]);

        // Inserts a curve midpoint after each point that has one neighbour before it and two after
        // it. The first point and the last two points are copied unchanged.
        for (int i = 1; i < pointList.Count - 2; i++)
        {
            tempList.Add(pointList[i]);
            tempList.Add(CatmullRom(pointList[i - 1], pointList[i], pointList[i + 1], pointList[i + 2], 0.5f));
        }

        tempList.Add(pointList[pointList.Count - 2]);
        tempList.Add(pointList[pointList.Count - 1]);

        pointList.Clear();
        pointList.AddRange(tempList);
    }

    public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 a = new Vector3();

        // Uniform Catmull-Rom weights. At t = 0 only q1 is 1, so the result is p1. At t = 0.5 the
        // weights are -0.0625, 0.5625, 0.5625 and -0.0625, which sum to 1, so the result sits
        // midway between p1 and p2, bent by p0 and p3.
        float q0 = ((-t + 2.0f) * t - 1.0f) * t * 0.5f;
        float q1 = (((3.0f * t - 5.0f) * t) * t + 2.0f) * 0.5f;
        float q2 = ((-3.0f * t + 4.0f) * t + 1.0f) * t * 0.5f;
        float q3 = ((t - 1.0f) * t) * t * 0.5f;

        a.x = p0.x*q0 + p1.x*q1 + p2.x*q2 + p3.x*q3;
        a.y = p0.y*q0 + p1.y*q1 + p2.y*q2 + p3.y*q3;
        a.z = p0.z*q0 + p1.z*q1 + p2.z*q2 + p3.z*q3;

        return a;
    }
}
