/*
 * Abstract component contract for reading the mouse position, optionally through a given camera,
 * that also stores a default camera for subclasses.
 */
using UnityEngine;

public abstract class MousePositionProvider : MonoBehaviourBase
{
    protected UnityEngine.Camera defaultCamera;

    public void SetDefaultCamera(UnityEngine.Camera camera)
    {
        defaultCamera = camera;
    }

    public abstract UnityEngine.Vector3 GetMousePosition();
    public abstract UnityEngine.Vector3 GetMousePositionFromCamera(UnityEngine.Camera camera);
    public abstract bool IsMousePositionAvailable { get; }
}
