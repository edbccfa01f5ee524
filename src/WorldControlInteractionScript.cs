/*
 * Abstract script whose Start forwards to OnStart. Subclasses must implement OnInteraction, while
 * the mouse-up hook does nothing and the validity check returns true unless overridden.
 */
using UnityEngine;

public abstract class WorldControlInteractionScript : MonoBehaviourBase
{
    private void Start()
    {
        this.OnStart();
    }

    public abstract void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments);

    public virtual void OnStart() { }
    public virtual void OnInteractionMouseUp(WorldControl sender, UserInterfaceObject.MouseInputState inputState) { }

    public virtual bool IsInteractionValid()
    {
        return true;
    }
}
