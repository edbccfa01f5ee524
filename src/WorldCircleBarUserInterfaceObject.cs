/*
 * Draws a ring progress bar lying on the ground under its object, which empties over a given time.
 * ShowRingProgressBar restarts two coroutines. One drains CurrentValue using TimeManager time and
 * disables the component 0.4 s after reaching zero. The other calls Graphics.DrawMesh each frame
 * while the component is enabled. The component disables itself on awake, so nothing is drawn
 * until a bar is shown.
 */
using UnityEngine;
using System.Collections;

public class WorldCircleBarUserInterfaceObject : UserInterfaceObject
{
    #region Fields
    /// <summary>
    /// A fixed 90° X rotation is used for every draw, whatever the object's own rotation.
    /// </summary>
    private Quaternion lookRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
    private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();


    [SerializeField]
    private Material CircleBarMaterial;
    [SerializeField]
    private Mesh circleMesh;

    [SerializeField]
    private Color colour = Color.white;
    [SerializeField]
    private Color bgColour = new Color(0.25f, 0.25f, 0.25f, 1.0f);

    [SerializeField, Range(0.0f, 1.0f)]
    private float currentValue = 1.0f;


    private Transform selfTransform;
    private Camera gameCam;

    /// <summary>
    /// Optional; when set, its value, floored at 0.25, becomes _Alpha on each draw.
    /// </summary>
    private System.Func<float> mapToAlpha;
    #endregion
    #region Properties
    public Color Colour
    {
        get { return this.colour; }
        set { this.colour = value; }
    }
    public Color BackgroundColour
    {
        get { return this.bgColour; }
        set { this.bgColour = value; }
    }


    public float CurrentValue
    {
        get { return this.currentValue; }
        set { currentValue = Mathf.Clamp01(value); }
    }
    #endregion




    #region Inherrited methods
    protected override void OnUserInterfaceObjectAwake()
    {
        this.enabled = false;
    }
    #endregion
    #region Initial methods
    public void SetAlphaProvider(System.Func<float> alphaProvider)
    {
        mapToAlpha = alphaProvider;
    }
    #endregion
    #region Reading methods
    public void ShowRingProgressBar(float timeToComplete)
    {
        currentValue = 1.0f;

        // Ends any earlier countdown and draw loop so repeated calls do not stack; this also stops
        // any other coroutine on this component.
        StopAllCoroutines();
        // Started first because it sets enabled to true before its first yield, which the draw
        // loop's condition depends on.
        StartCoroutine(UpdateRingProgressBar(timeToComplete));
        StartCoroutine(DrawRingProgressBar());
    }
    #endregion

    #region Update methods
    private IEnumerator DrawRingProgressBar()
    {
        while (enabled)
        {
            if (circleMesh != null && CircleBarMaterial != null)
            {
                // Acquire needed data
                if (selfTransform == null)
                    selfTransform = transform;
                if (gameCam == null)
                    gameCam = CameraManager.Camera;


                propertyBlock.Clear();
                // Rounded to tenths, so the ring moves in steps; 0.46 draws as 0.5.
                propertyBlock.AddFloat("_Value", (float)System.Math.Round(currentValue, 1));
                propertyBlock.AddColor("_Color", colour);
                propertyBlock.AddColor("_BackgroundColor", bgColour);


                if (mapToAlpha != null)
                    propertyBlock.AddFloat("_Alpha", Mathf.Max(0.25f, mapToAlpha()));


                Vector3 pos = selfTransform.position;
                pos.y = 0.01f; // Hack, we shouldn't need this
                // DrawMesh renders only for the current frame and only to gameCam, which is why it
                // is called every frame.
                Graphics.DrawMesh(circleMesh, pos, lookRotation, CircleBarMaterial, 0, gameCam, 0, propertyBlock);
            }

            yield return null;
        }
    }


    private IEnumerator UpdateRingProgressBar(float duration)
    {
        // A duration of 4 gives a rate of 0.25 per second, so the value goes from 1 to 0 over 4 s
        // of unpaused time.
        float rate = 1.0f / duration;

        enabled = true;

        // Clamp01 lands the value exactly on 0, which lets this exact comparison end the loop.
        while (currentValue != 0.0f)
        {
            if (!TimeManager.IsTimePaused)
            {
                float updateQuantity = rate * TimeManager.DeltaTime;
                currentValue = Mathf.Clamp01(currentValue - updateQuantity);
            }

            yield return null;
        }

        // Holds the empty ring on screen for 0.4 s before disabling ends the draw loop.
        yield return new WaitForSeconds(0.4f);

        enabled = false;
    }
    #endregion
}
