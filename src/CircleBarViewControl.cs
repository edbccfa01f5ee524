/*
 * Shows a value from 0 to 1 as a ring drawn with a Vectrosity line whose material reads a _Value
 * property, and counts that value down toward 0 during play.
 */
using UnityEngine;

public class CircleBarViewControl : ViewControl
{
    [SerializeField]
    [Range(0f, 1f)]
    private float currentValue = 1f;

    [SerializeField]
    private Material CircleBarMaterial;

    private Vectrosity.VectorLine circleLine;
    private Renderer circleRenderer;

    /// <summary>
    /// The ring is built once during play, and only when a material is set. It is a 61-point circle
    /// of radius BaseViewSizeIncrement around the object, 24 pixels wide per 1000 pixels of UI
    /// camera height; for example, a height of 1080 gives 25.92.
    /// </summary>
    public override void OnViewControlStart()
    {
        if (ViewControl.IsGamePlaying && this.circleLine == null)
        {
            if (this.CircleBarMaterial != null)
            {
                int resolution = 60;
                float num = CameraManager.UserInterfaceCamera.pixelHeight * 0.001f;
                float to = 24f * num;
                float to2 = ViewControl.BaseViewSizeIncrement;
                this.circleLine = new Vectrosity.VectorLine("Circle bar", new Vector3[resolution + 1], this.CircleBarMaterial, to, Vectrosity.LineType.Continuous, Vectrosity.Joins.Weld);
                this.circleLine.AttachToVectorLineHolder();
                this.circleLine.layer = UserInterfaceManager.UserInterfaceLayer;
                this.circleLine.MakeCircle(base.transform.position, to2, resolution, 90f);
                // Red is each point's index over the point count, and green is the next point's
                // fraction, capped at 1. Example: point 30 of 61 gives about 0.49 and 0.51.
                for (int i = 0; i < this.circleLine.points3.Length; i++)
                {
                    float num2 = i / (float)this.circleLine.points3.Length;
                    float a = Mathf.Min(1f, (i + 1) / (float)this.circleLine.points3.Length);
                    this.circleLine.SetColor(new Color(num2, a, 0f), i);
                }
                this.circleLine.material.SetFloat("_Value", this.currentValue);
                this.circleRenderer = this.circleLine.vectorObject.renderer;
                this.circleLine.Draw3D(CameraManager.UserInterfaceCamera, false);
            }
        }
    }

    /// <summary>
    /// Once the ring exists, the value drains by BaseViewSizeIncrement per second and stops at 0,
    /// because the setter clamps.
    /// </summary>
    public override void OnViewControlUpdate()
    {
        if (this.CurrentValue > 0f && ViewControl.IsGamePlaying)
        {
            if (this.circleRenderer != null)
            {
                this.CurrentValue -= ViewControl.BaseViewSizeIncrement * Time.deltaTime;
            }
        }
    }

    public float CurrentValue
    {
        get
        {
            return this.currentValue;
        }
        set
        {
            // Each set clamps the value to 0..1 and pushes it to the material.
            this.currentValue = Mathf.Clamp01(value);
            this.ApplyPerMaterialProperty("_Value", this.currentValue);
        }
    }
}
