using UnityEngine;

/// <summary>
/// Provides information about the mouse.
/// </summary>
public class ScreenMouseHandler : MousePositionProvider
{
    /// <summary>
    /// The raw position of the mouse relative to its viewport.
    /// </summary>
    private Vector3 rawPosition;

    /// <summary>
    /// Whether the position is available.
    /// </summary>
    private bool positionAvailable;

    /// <summary>
    /// When the mouse hovers over the collider, update the position. This must be in world space.
    /// </summary>
    private void OnMouseOver()
    {
        // Get the hit texture coordinates from the user interface camera.
        var ray = CameraManager.WorldCamera.ScreenPointToRay(Input.mousePosition);

        RaycastHit result;
        // The hit's texture coordinates (0 to 1 across the collider) become a viewport position,
        // which needs a MeshCollider with UVs; other colliders report zero coordinates.
        if (this.collider.Raycast(ray, out result, 2048f))
        {
            // Get the raw viewport position from the hit.
            this.rawPosition = new Vector3(result.textureCoord.x, result.textureCoord.y);
            this.positionAvailable = true;
        }
    }

    /// <summary>
    /// When the mouse exits the collider zone, invalidate the position.
    /// </summary>
    private void OnMouseExit()
    {
        // After exit, rawPosition keeps its last value; callers should check
        // IsMousePositionAvailable before using it.
        this.positionAvailable = false;
    }

    /// <summary>
    /// Gets the mouse position from the given camera, depending on whether it can be derived.
    /// </summary>
    public override Vector3 GetMousePositionFromCamera(Camera camera)
    {
        // Grab the mouse position from the render target.
        return camera.ViewportToScreenPoint(this.rawPosition);
    }

    /// <summary>
    /// Gets a value indicating whether the mouse position is available from a camera.
    /// </summary>
    public override bool IsMousePositionAvailable
    {
        get
        {
            return this.positionAvailable;
        }
    }

    /// <summary>
    /// Gets the mouse position from the default camera.
    /// </summary>
    public override Vector3 GetMousePosition()
    {
        // Without a default camera this returns the origin even when a position is available.
        if (this.defaultCamera != null)
        {
            return this.GetMousePositionFromCamera(this.defaultCamera);
        }

        return Vector3.zero;
    }
}
