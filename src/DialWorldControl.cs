/*
 * Turns a transform between a list of named angle stops, either on mouse clicks or through
 * SetDialPosition, and animates each change with SmoothDampAngle around Z, or around Y when
 * rotateOnY is set. While the animation runs the animating flag is set, and both entry points
 * refuse new changes. Only the mouse path reports the change to the attached interaction handler.
 * Editor validation snaps the transform to the chosen stop outside play mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialWorldControl : WorldControl
{
    /// <summary>
    /// Smoothing time passed to SmoothDampAngle; minimumSpeed is the smallest per-frame step in
    /// degrees, and minimumDelta is the angle gap at which the animation snaps to the target.
    /// </summary>
    [SerializeField]
    private float speedModifier = 0.12f;
    [SerializeField]
    private float minimumSpeed = 0.05f;
    [SerializeField]
    private float minimumDelta = 1.5f;

    public int CurrentDialPosition
    {
        get { return currentDialPosition; }
    }

    [Serializable]
    private class DialPosition
    {
        public string Name;
        public float Rotation;        
    }

    [SerializeField]
    private WorldControlInteractionScript onInteractionHandler;
    [SerializeField]
    private int currentDialPosition = 0;
    [SerializeField]
    private DialPosition[] dialPositions;
    [SerializeField]
    private bool rotateOnY = false;

    private bool animating = false;

    protected override void OnWorldControlStart()
    {
        onInteractionHandler = GetComponent<WorldControlInteractionScript>();
    }

    /// <summary>
    /// Runs only in the editor outside play mode. The clamp allows an index equal to the length, so
    /// the bounds check below skips snapping in that case.
    /// </summary>
    protected override void OnUserInterfaceObjectValidate()
    {
        if (Application.isPlaying)
            return;
        if (dialPositions == null)
            return;
        currentDialPosition = Mathf.Clamp(currentDialPosition, 0, dialPositions.Length);
        if (currentDialPosition < dialPositions.Length)
        {
            DialPosition dp = dialPositions[currentDialPosition];
            Vector3 euler = transform.localRotation.eulerAngles;
            if (rotateOnY)
                transform.localRotation = Quaternion.Euler(euler.x, dp.Rotation, euler.z);
            else
                transform.localRotation = Quaternion.Euler(euler.x, euler.y, dp.Rotation);
        }
    }

    /// <summary>
    /// Clamps the request into range and returns true only when the stop actually changed and the
    /// animation started. For example, asking for 9 on a four-stop dial at stop 3 clamps to 3 and
    /// returns false.
    /// </summary>
    public bool SetDialPosition(int position)
    {
        if (dialPositions == null)
            return false;
        if (animating)
            return false;
        int oldDialPosition = currentDialPosition;
        currentDialPosition = Mathf.Clamp(position, 0, dialPositions.Length - 1);
        if (oldDialPosition != currentDialPosition)
        {
            DialPosition dp = dialPositions[currentDialPosition];
            UserInterfaceManager.PlayWorldDialSoundEffect();
            StartCoroutine(DialRotationAnimation(dp));
            return true;
        }
        return false;
    }

    protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
    {
        if (dialPositions == null)
            return;
        if (animating)
            return;
        int oldDialPosition = currentDialPosition;
        // With exactly two stops, any button toggles between them. Otherwise left steps down and
        // right steps up, clamped at the ends, so clicks at an end change nothing and play no
        // sound.
        if (dialPositions.Length == 2)
            currentDialPosition = currentDialPosition == 0 ? 1 : 0;
        else
        {
            if (inputState.LeftMouseButton)
                currentDialPosition = Mathf.Max(0, currentDialPosition - 1);
            else if (inputState.RightMouseButton)
                currentDialPosition = Mathf.Min(dialPositions.Length - 1, currentDialPosition + 1);
        }
        if (currentDialPosition != oldDialPosition)
        {
            if (onInteractionHandler != null)
                onInteractionHandler.OnInteraction(this, inputState, null);
            DialPosition dp = dialPositions[currentDialPosition];
            UserInterfaceManager.PlayWorldDialSoundEffect();
            StartCoroutine(DialRotationAnimation(dp));
        }
    }

    /// <summary>
    /// Damps the single rotating angle toward the stop's rotation each frame while keeping the
    /// other two axes from the start. A frame step of minimumSpeed degrees or less gets
    /// minimumSpeed added, so the angle does not stall. The loop ends once the wrapped angle gap is
    /// within minimumDelta, for example 1.5 degrees, and then snaps exactly to the target.
    /// </summary>
    private IEnumerator DialRotationAnimation(DialPosition targetDialPosition)
    {
        animating = true;
        Vector3 euler = transform.localEulerAngles;
        Vector3 targetEuler = new Vector3(euler.x, euler.y, targetDialPosition.Rotation);
        if (rotateOnY)
            targetEuler = new Vector3(euler.x, targetDialPosition.Rotation, euler.z);
        float eulerZ = euler.z;
        if (rotateOnY)
            eulerZ = euler.y;
        float eulerZVelocity = 0.0f;
        do
        {
            float previousEulerZ = eulerZ;
            if(rotateOnY)
                eulerZ = Mathf.SmoothDampAngle(eulerZ, targetEuler.y, ref eulerZVelocity, speedModifier);
            else
                eulerZ = Mathf.SmoothDampAngle(eulerZ, targetEuler.z, ref eulerZVelocity, speedModifier);
            if (Mathf.Abs(previousEulerZ - eulerZ) <= minimumSpeed)
                eulerZ += minimumSpeed;
            Vector3 euler2 = euler;
            if (rotateOnY)
                euler2.y = eulerZ;
            else
                euler2.z = eulerZ;
            transform.localRotation = Quaternion.Euler(euler2);
            yield return null;
        }
        while (Mathf.Abs(Mathf.DeltaAngle(eulerZ, rotateOnY ? targetEuler.y : targetEuler.z)) > minimumDelta);
        transform.localRotation = Quaternion.Euler(targetEuler);
        animating = false;
    }

    public bool IsAnimating
    {
        get { return animating; }
    }
}
