/*
 * Stretches a connector visual along its local X axis by moving two child anchors. The end
 * anchor's X is the length, and the start anchor's X offsets the near end. Validation resets the
 * length to the serialized starting value.
 */
using UnityEngine;

public class NodeConnectorUserInterfaceObject : GameEntityUserInterfaceObject<NodeConnectorGameEntity>
{
    [SerializeField]
    [Range(0.0f, 64.0f)]
    float startingLength = 1.0f;

    [SerializeField]
    Transform startAnchor = null;

    [SerializeField]
    Transform endAnchor = null;

    public float Length 
    {
        get { return endAnchor.localPosition.x; }
        set
        {
            var localPosition = endAnchor.localPosition;
            localPosition.x = value;
            endAnchor.localPosition = localPosition;
        }
    }

    public void AdjustStart(float value)
    {
        var localPosition = startAnchor.localPosition;
        localPosition.x = value;
        startAnchor.localPosition = localPosition;
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        Length = startingLength;
    }

    public Bounds CalculateBounds()
    {
        // The box starts with zero size at the root position, so the root always lies inside the
        // result even when both anchors are on one side of it.
        Bounds bounds = new Bounds(transform.position, Vector3.zero);
        bounds.Encapsulate(startAnchor.position);
        bounds.Encapsulate(endAnchor.position);
        return bounds;
    }

    protected override void OnUserInterfaceDrawGizmos()
    {
    }

}
