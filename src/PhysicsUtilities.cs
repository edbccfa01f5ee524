using System.Linq;
using UnityEngine;

public static class PhysicsUtilities
{
    /// <summary>
    /// Horizontal plane at height 0 facing up.
    /// </summary>
    public static readonly Plane WorldPlane = new Plane(Vector3.up, Vector3.zero);

    public static Vector3 GetWorldPlaneIntersection(Vector3 origin, Vector3 direction)
    {
        var ray = new Ray(origin, direction);

        // If the ray misses the plane, the result is a point 2048 along the ray.
        var intersectionDistance = 2048f;
        float hitDistance;
        if (WorldPlane.Raycast(ray, out hitDistance))
            intersectionDistance = hitDistance;

        return ray.GetPoint(intersectionDistance);
    }

    public static Vector3 GetWorldPlaneIntersection(Transform transform)
    {
        return GetWorldPlaneIntersection(transform.position, transform.forward);
    }

    /// <summary>
    /// Point at t from 0 to 1 on an arc from start to end, height above the straight line at t =
    /// 0.5.
    /// </summary>
    public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        if (Mathf.Abs(start.y - end.y) < 0.1f) //start and end are roughly level, pretend they are - simpler solution with less steps
        {
            //Compute the offset from start to end
            var mid = (end - start);

            //Compute the apex
            var apex = start + (t * mid);
            // Sin(t * PI) is 0 at both ends and 1 at the middle, so the arc starts and ends
            // exactly on the endpoints.
            apex.y += Mathf.Sin(t * Mathf.PI) * height;
            return apex;
        }

        //Define and calculate a right angle triangle from start to end
        //a //right angle opposite height - this is the line we desire a curve for - 
        var a = end - start;
        //b
        var b = end - new Vector3(start.x, end.y, start.z);
        //perpendicular to a and b, this is the direction of the height from the midpoint of a
        var perpendicular = Vector3.Cross(Vector3.Cross(a, b), a);

        // Flipped when climbing so the offset still points upward instead of downward.
        if (end.y > start.y)
            perpendicular = -perpendicular;

        //Computer the apex
        return start + (t * a) + (Mathf.Sin(t * Mathf.PI) * height * perpendicular.normalized);
    }
}
