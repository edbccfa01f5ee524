/*
 * Debug rectangle on a grid, with a name and links to other rectangles. It stores its left and top
 * corner and its size, and derives its inclusive end corner and a centre cell from them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartitionDebug
{
    public string name;

    public float x1
    {
        get;
        set;
    }

    public float y1
    {
        get;
        set;
    }

    /// <summary>
    /// Inclusive right edge: with x1 = 2 and w = 4, x2 is 5.
    /// </summary>
    public float x2
    {
        get
        {
            return x1 + w-1;
        }
    }

    public float y2
    {
        get
        {
            return y1 + h - 1;
        }
    }

    public float w
    {
        get;
        set;
    }

    public float h
    {
        get;
        set;
    }

    /// <summary>
    /// Rounds half the size up, then steps back one cell. With x1 = 2, w = 4 this gives 3; with w =
    /// 5 it gives 4.
    /// </summary>
    public Vector2 centrePoint
    {
        get
        {
           return new Vector2(x1 + Mathf.Ceil(w / 2) -1, y1 + Mathf.Ceil(h / 2) -1);
        }
    }

    /// <summary>
    /// The second float argument is stored in y1.
    /// </summary>
    public void Initialise(string name, float x1, float x2, float w, float h)
    {
        this.name = name;
        this.x1 = x1;
        this.w = w;
        this.y1 = x2;
        this.h = h;
    }

    public HashSet<PartitionDebug> connections = new HashSet<PartitionDebug>();

    public PartitionDebug()
    {
    }
}
