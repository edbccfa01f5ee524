/*
 * Abstract base for mouse input handlers on a view control's GameObject. Subclasses must handle
 * mouse-down and may override mouse-up, mouse-over, mouse-exit and OnStart, which Unity's Start
 * forwards to.
 */
using UnityEngine;

public abstract class ViewControlInputHandler : MonoBehaviourBase
{
    private ViewControl parentViewControl;

    private void Start()
    {
        OnStart();
    }


    public abstract void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null);


    public virtual void ProcessMouseUpInput(UserInterfaceObject.MouseInputState inputState)
    {

    }


    public virtual void ProcessMouseOver()
    {

    }


    public virtual void ProcessMouseExit()
    {

    }


    public virtual void OnStart()
    {

    }


    public ViewControl ParentViewControl
    {
        get
        {
            // The lookup is cached once found, but repeated on every access while no ViewControl
            // is present.
            if (parentViewControl == null)
                parentViewControl = GetComponent<ViewControl>();

            return parentViewControl;
        }
    }
}
