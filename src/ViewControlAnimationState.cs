/*
 * Describes one named animation that a view control can play, and holds the per-play state it
 * needs. PlayAnimation records the control and sets IsAnimating. It then starts the enabled
 * coroutines on that control, because this serializable class is not a MonoBehaviour and cannot
 * run them itself. The resize coroutine smooth-damps Width and Height toward the target each
 * frame. As the bounds grow, it fades in the listed children whose centres fall inside them, fades
 * out every other visible child, and clears IsAnimating when all of that settles.
 * DrawAnimationDebug previews the target size as a gizmo cube.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class ViewControlAnimationState
{
    #region Public fields
    public string Name = "Untitled animation";

    /// <summary>
    /// Gates all drawing in DrawAnimationDebug; when false that method returns without checking its
    /// argument.
    /// </summary>
    public bool DebugDraw;

    public bool UsePreviousAnchoring = true;

    [Range(0.0f, 10.0f)]
    public float Speed = 1.0f;

    /// <summary>
    /// Gizmo colour for the debug cube; the default is a faint, mostly transparent green.
    /// </summary>
    public Color Color = new Color(0.0f, 1.0f, 0.0f, 0.06f);
    #endregion


    #region Private fields
    /// <summary>
    /// Written by PlayAnimation and DrawAnimationDebug, and read by the coroutines, so it must be
    /// set before they start.
    /// </summary>
    private ViewControl parentViewControl;

    private bool isAnimating;
    #endregion


    #region Public properties
    public bool IsAnimating
    {
        get { return isAnimating; }
    }
    #endregion


    #region Animation control fields
    /// <summary>
    /// Children meant to be visible after a resize. Null entries and objects without a ViewControl
    /// are skipped, and every other currently visible child is faded out.
    /// </summary>
    public GameObject[] VisibleViewControls;


    #region Resize
    public bool Resize;

    /// <summary>
    /// Target size in the control's Width/Height units. It is rounded to a whole number before
    /// resizing and multiplied by 0.1 for the debug cube.
    /// </summary>
    [Range(1.0f, 200.0f)]
    public float Width;

    [Range(1.0f, 200.0f)]
    public float Height;
    #endregion


    #region Reposition
    public bool Reposition;

    public ViewControl.AnchorTypes NewAnchoring;

    [Range(0.0f, 200.0f)]
    public float X;

    [Range(0.0f, 200.0f)]
    public float Y;
    #endregion


    #region Animation behaviour fields
    /// <summary>
    /// SmoothDamp velocity carried between frames, x for width and y for height, and reset to zero
    /// at the start of each resize.
    /// </summary>
    private Vector3 animationVelocity;
    #endregion
    #endregion




    #region Public methods
    public ViewControlAnimationState()
    {
        Color = new Color(0.0f, 1.0f, 0.0f, 0.06f);
        Speed = 1.0f;
    }


    public void PlayAnimation(ViewControl viewControl)
    {
        if (viewControl == null)
            throw new ArgumentNullException("View control cannot be null!");

        this.parentViewControl = viewControl;

        InitialiseAnimationCoroutines();
        // Set before the coroutines start; only the resize coroutine clears it, so it is set only
        // when Resize is on.
        isAnimating = Resize;

        if (Resize)
            parentViewControl.StartCoroutine(Animation_Resize());

        if (Reposition)
            parentViewControl.StartCoroutine(Animation_Reposition());
    }


    /// <summary>
    /// Called when the view control is deactivated, which stops the coroutines without letting
    /// them clear the flag.
    /// </summary>
    public void StopAnimation()
    {
        isAnimating = false;
    }


    /// <summary>
    /// Uses Gizmos, so it only draws from a gizmo callback. With Resize on, Width 50 and Height 20
    /// draw a 5 by 2 cube at the control's position; otherwise the control's current bounds size is
    /// used. This call also replaces the stored parent view control.
    /// </summary>
    public void DrawAnimationDebug(ViewControl viewControl)
    {
        if (DebugDraw)
        {
            if (viewControl == null)
                throw new ArgumentNullException("View control cannot be null!");

            this.parentViewControl = viewControl;

            float scaling = 0.1f;
            Vector3 pos = parentViewControl.transform.position;
            Vector3 size = parentViewControl.ViewBounds.size;


            Gizmos.color = Color;
            if (Resize)
                size = new Vector3(this.Width * scaling, this.Height * scaling, 0.0f);

            Gizmos.DrawCube(pos, size);
        }
    }
    #endregion


    #region Private methods

    private void InitialiseAnimationCoroutines()
    {

    }


    #region Animations
    private IEnumerator Animation_Reposition()
    {
        yield break;
    }


    private IEnumerator Animation_Resize()
    {
        animationVelocity = Vector3.zero;

        // Rounding makes the end test compare against whole numbers, so a Width of 12.6 targets
        // 13.
        Vector3 targetSize = new Vector3(Mathf.Round(this.Width),
                                         Mathf.Round(this.Height),
                                         0.0f);


        // Smoothing time of 0.04 s, with the rate of change capped at 10 units per second of
        // scaled time.
        float smoothing = 0.04f;
        float maxSpeed = 10.0f;

        // Starts from all child controls and removes the listed ones, so what remains is the set
        // to hide.
        List<ViewControl> fadeOutChildren = parentViewControl.GetChildViewControls();
        List<ViewControl> fadeInChildren = new List<ViewControl>();


        foreach (GameObject vc in VisibleViewControls)
        {
            if (vc != null)
            {
                ViewControl visibleVC = vc.GetComponent<ViewControl>();
                if (visibleVC != null)
                {
                    fadeOutChildren.Remove(visibleVC);
                    // A listed child that is already visible needs no fade-in.
                    if (!visibleVC.IsVisible)
                        fadeInChildren.Add(visibleVC);
                }
            }
        }


        // Iterating a ToArray snapshot lets entries be removed from the list inside the loop;
        // children already hidden need no fade-out.
        foreach (ViewControl visibleChild in fadeOutChildren.ToArray())
        {
            if (!visibleChild.IsVisible)
                fadeOutChildren.Remove(visibleChild);
        }


        while (true)
        {
            // Delta time is multiplied by Speed, so Speed 2 settles about twice as fast and Speed
            // 0 leaves the size where it is.
            parentViewControl.Width = Mathf.SmoothDamp(parentViewControl.Width,
                                                       targetSize.x,
                                                       ref animationVelocity.x,
                                                       smoothing,
                                                       maxSpeed,
                                                       (Time.deltaTime * Speed));

            parentViewControl.Height = Mathf.SmoothDamp(parentViewControl.Height,
                                                        targetSize.y,
                                                        ref animationVelocity.y,
                                                        smoothing,
                                                        maxSpeed,
                                                        (Time.deltaTime * Speed));

            // The current bounds are enlarged by VisualBoundsModifier, and a hidden child fades in
            // once its centre falls inside this area.
            Bounds modifiedBounds = parentViewControl.ViewBounds;
            modifiedBounds.size += parentViewControl.VisualBoundsModifier;

            foreach (ViewControl childToShow in fadeInChildren.ToArray())
            {
                // A child still running its own animation is skipped now and retried on the next
                // frame.
                if (!childToShow.IsAnimating)
                {
                    // The child's view centre is converted into the parent's local space before
                    // the containment test against the enlarged bounds.
                    Vector3 localPosition = parentViewControl.transform.InverseTransformPoint(childToShow.ViewPosition + childToShow.ViewBounds.center);

                    if (modifiedBounds.Contains(localPosition))
                    {
                        childToShow.SetVisibility(ViewControl.VisibilityStates.FadeIn);
                        fadeInChildren.Remove(childToShow);
                    }
                }
            }


            // Children to hide fade out on the first frame they are not animating, whatever the
            // current size.
            foreach (ViewControl childToHide in fadeOutChildren.ToArray())
            {
                if (!childToHide.IsAnimating)
                {
                    childToHide.SetVisibility(ViewControl.VisibilityStates.FadeOut);
                    fadeOutChildren.Remove(childToHide);
                }
            }


            // Ends only when both sizes reach the target and no pending child is waiting on its own
            // animation; otherwise it runs again next frame.
            if (Mathf.Approximately(parentViewControl.Width, targetSize.x) &&
                Mathf.Approximately(parentViewControl.Height, targetSize.y) &&
                fadeOutChildren.Count == 0 &&
                !fadeInChildren.Any(c => c.IsAnimating))
            {
                isAnimating = false;
                yield break;
            }

            // Resumes on the next frame. A listed child that never falls inside the bounds does
            // not hold the loop open unless it is animating.
            yield return null;
        }
    }
    #endregion
    #endregion
}
