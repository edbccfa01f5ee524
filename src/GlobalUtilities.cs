/*
 * Holds shared Unity helpers. These are a typed value wrapper with a non-generic base, and a
 * MonoBehaviour base that restarts tracked coroutines after its GameObject is reactivated and
 * tests for destroyed objects. There is also a mesh wrapper that rescales from the vertices it
 * captures at construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public abstract class GenericValueWrapper
{
    protected GenericValueWrapper() { }
}

public class GenericValueWrapper<T> : GenericValueWrapper
{
    private T genericValue;
    public T Value { get { return genericValue; } }
    public GenericValueWrapper(T value) { genericValue = value; }
}

public class MonoBehaviourBase : MonoBehaviour
{
    private HashSet<System.Collections.IEnumerator> storedCoroutines = new HashSet<System.Collections.IEnumerator>();
    private bool invokeStarted;
    private bool disabled;
    /// <summary>
    /// Starts the coroutine at once only if the object is active, records it either way, and on the
    /// first call begins polling CheckEnabledState every 0.05 seconds.
    /// </summary>
    public void StartSelfEnablingCoroutine(System.Collections.IEnumerator coroutine)
    {     
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(coroutine);
        }

        if (!storedCoroutines.Contains(coroutine))
        {
            storedCoroutines.Add(coroutine);
        }

        if (!invokeStarted)
        {
            InvokeRepeating("CheckEnabledState", 0.0f, 0.05f);
            invokeStarted = true;
        }
    }

    public void ClearSelfEnablingCoroutines()
    {
        StopAllCoroutines();
        storedCoroutines.Clear();
    }

    public void StopSelfEnablingCoroutine(System.Collections.IEnumerator coroutine)
    {
        StopCoroutine(coroutine);
        storedCoroutines.Remove(coroutine);
    }

    /// <summary>
    /// Unity stops coroutines when a GameObject is deactivated, so a change from inactive to active
    /// restarts every stored enumerator. The same enumerator objects are reused, so each one
    /// continues from its current position.
    /// </summary>
    private void CheckEnabledState()
    {
        if (Application.isPlaying)
        {
            if (!disabled && !gameObject.activeInHierarchy)
            {
                disabled = true;
            }
            else if (disabled && gameObject.activeInHierarchy)
            {
                disabled = false;
                RestartCoroutines();
            }
        }
    }

    private void RestartCoroutines()
    {
        if (storedCoroutines.Count > 0)
        {
            foreach (var coroutine in storedCoroutines)
            {
                StartCoroutine(coroutine);
            }
        }
    }

    /// <summary>
    /// UnityEngine.Object overrides Equals so that a destroyed object equals null, and this check
    /// relies on that.
    /// </summary>
    public bool Destroyed { get { return Equals(null); } }

    public static bool IsNullOrDestroyed(UnityEngine.Object obj)
    {
        return obj == null || object.Equals(obj, null);
    }

    /// <summary>
    /// The as-cast turns any object that is not a UnityEngine.Object into null, so such objects are
    /// reported as null or destroyed.
    /// </summary>
    public static bool IsNullOrDestroyed(object obj)
    {
        return IsNullOrDestroyed(obj as UnityEngine.Object);
    }

}

public class ScalableMesh : IDisposable
{
    private UnityEngine.Vector3[] baseVerticies;
    private UnityEngine.Mesh baseMesh;
    public UnityEngine.Mesh Mesh { get { return baseMesh; } }

    private float previousFloatScale;
    private UnityEngine.Vector3 previousVectorScale;

    public ScalableMesh(UnityEngine.Mesh mesh, bool makeCopy = false)
    {
        if (makeCopy)
        {
            baseMesh = UnityEngine.Object.Instantiate(mesh);
        }
        else
        {
            baseMesh = mesh;
        }

        baseVerticies = baseMesh.vertices;
    }

    /// <summary>
    /// The vector and float scales are cached separately and both start at zero, so a first call
    /// with zero does nothing. Each call passes the vertices captured at construction.
    /// </summary>
    public void Scale(UnityEngine.Vector3 scale)
    {
        if (scale != previousVectorScale)
        {
            MeshUtilities.ScaleMesh(ref baseMesh, baseVerticies, scale);
            previousVectorScale = scale;
        }
    }

    public void Scale(float scale)
    {
        if (scale != previousFloatScale)
        {
            MeshUtilities.ScaleMesh(ref baseMesh, baseVerticies, scale);
            previousFloatScale = scale;
        }
    }

    /// <summary>
    /// Destroys the wrapped mesh even when it is the caller's own mesh rather than a copy.
    /// </summary>
    public void Dispose()
    {
        if (baseMesh != null)
        {
            UnityEngine.Object.Destroy(baseMesh);
        }
        baseVerticies = null;
    }

}
