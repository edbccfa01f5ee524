/*
 * Scales a mesh's vertex positions per axis, then pushes them back into the mesh and recomputes
 * its bounds and normals. The uniform overload builds an equal-axis vector and delegates to the
 * per-axis version. The nested Triangulator turns a 2D polygon outline into triangle index triples
 * by ear clipping. It first fixes the winding order from the signed area, then repeatedly cuts off
 * a convex corner with no other vertex inside, until three vertices remain or no progress is
 * possible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MeshUtilities
{
    public static void ScaleMesh(ref Mesh sourceMesh, Vector3[] baseVerticies, Vector3 scale)
    {
        // With null, the mesh's current vertices are scaled, so two calls by 2 compound to 4x;
        // passing the same base array each time scales from that base instead.
        var vertices = baseVerticies != null ? baseVerticies : sourceMesh.vertices;

        var tempVertices = new Vector3[vertices.Length];

        for (var i = 0; i < vertices.Length; i++)
            tempVertices[i] = new Vector3(vertices[i].x*scale.x, vertices[i].y*scale.y, vertices[i].z*scale.z);

        // The vertices are assigned before bounds and normals are recalculated, so both are
        // computed from the scaled positions.
        sourceMesh.vertices = tempVertices;
        sourceMesh.Optimize();
        sourceMesh.RecalculateBounds();
        sourceMesh.RecalculateNormals();
    }

    public static void ScaleMesh(ref Mesh sourceMesh, Vector3[] baseVerticies, float scale)
    {
        ScaleMesh(ref sourceMesh, baseVerticies, new Vector3(scale, scale, scale));
    }

    /// <summary>
    /// Indices refer to positions in the points array given to the constructor, grouped three per
    /// triangle.
    /// </summary>
    public class Triangulator
    {
        private List<Vector2> m_points = new List<Vector2>();

        public Triangulator(Vector2[] points)
        {
            m_points = new List<Vector2>(points);
        }

        public int[] Triangulate()
        {
            List<int> indices = new List<int>();

            int n = m_points.Count;
            if (n < 3)
                return indices.ToArray();

            int[] V = new int[n];
            // A positive shoelace area means counterclockwise order, so V is kept as is; otherwise
            // V is reversed, so V always walks the outline counterclockwise, as Snip's convexity
            // test expects.
            if (Area() > 0)
            {
                for (int v = 0; v < n; v++)
                    V[v] = v;
            }
            else
            {
                for (int v = 0; v < n; v++)
                    V[v] = (n - 1) - v;
            }

            int nv = n;
            // The count guard stops the loop after 2 * nv passes without clipping an ear, for
            // example on a self-intersecting outline, and returns the triangles found so far.
            int count = 2 * nv;
            int m = 0;

            for (int v = nv - 1; nv > 2;)
            {
                if ((count--) <= 0)
                    return indices.ToArray();

                // u, v and w are three consecutive live positions in V, each wrapping to 0 past nv
                // - 1; v is the corner that may be clipped.
                int u = v;
                if (nv <= u)
                    u = 0;
                v = u + 1;
                if (nv <= v)
                    v = 0;
                int w = v + 1;
                if (nv <= w)
                    w = 0;

                if (Snip(u, v, w, nv, V))
                {
                    int a, b, c, s, t;
                    a = V[u];
                    b = V[v];
                    c = V[w];

                    indices.Add(a);
                    indices.Add(b);
                    indices.Add(c);

                    m++;
                    // Removes the clipped corner v by shifting the later entries left, so only the
                    // first nv entries of V stay live.
                    for (s = v, t = v + 1; t < nv; s++, t++)
                    {
                        V[s] = V[t];
                    }

                    nv--;
                    // The budget resets after each clip because the polygon now has one fewer
                    // vertex.
                    count = 2 * nv;
                }
            }

            // Reversing the flat list also reverses each triple, so every triangle a,b,c comes out
            // as c,b,a, flipping its winding.
            indices.Reverse();
            return indices.ToArray();
        }

        /// <summary>
        /// Shoelace formula: for the unit square (0,0),(1,0),(1,1),(0,1), the terms sum to 2,
        /// giving an area of 1.
        /// </summary>
        private float Area()
        {
            int n = m_points.Count;
            float A = 0.0f;
            for (int p = n - 1, q = 0; q < n; p = q++)
            {
                Vector2 pval = m_points[p];
                Vector2 qval = m_points[q];
                A += pval.x * qval.y - qval.x * pval.y;
            }
            return (A * 0.5f);
        }

        private bool Snip(int u, int v, int w, int n, int[] V)
        {
            int p;
            Vector2 A = m_points[V[u]];
            Vector2 B = m_points[V[v]];
            Vector2 C = m_points[V[w]];
            // This is the cross product of AB and AC; a value below Epsilon means the corner turns
            // clockwise or is collinear, so it cannot be an ear.
            if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
                return false;
            for (p = 0; p < n; p++)
            {
                // Only live vertices other than the candidate triangle's own three are tested.
                if ((p == u) || (p == v) || (p == w))
                    continue;
                Vector2 P = m_points[V[p]];
                if (InsideTriangle(A, B, C, P))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// P counts as inside, including on an edge, when it lies on the left of or on all three
        /// edges; this assumes a counterclockwise triangle, which Snip has already checked.
        /// </summary>
        private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
        {
            float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
            float cCROSSap, bCROSScp, aCROSSbp;

            ax = C.x - B.x; ay = C.y - B.y;
            bx = A.x - C.x; by = A.y - C.y;
            cx = B.x - A.x; cy = B.y - A.y;
            apx = P.x - A.x; apy = P.y - A.y;
            bpx = P.x - B.x; bpy = P.y - B.y;
            cpx = P.x - C.x; cpy = P.y - C.y;

            aCROSSbp = ax * bpy - ay * bpx;
            cCROSSap = cx * apy - cy * apx;
            bCROSScp = bx * cpy - by * cpx;

            return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
        }
    }
}
