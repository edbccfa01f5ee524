/*
 * Draws a horizontal value bar each late update with Graphics.DrawMesh, using a copy of baseMesh
 * scaled to the control's size and a shader that reads _Value, _Color and _BackgroundColor. With
 * no sections, one value eases toward its target and is drawn in a single call. With sections,
 * each section eases toward its own target and takes a share of the bar in proportion to its
 * value. Sections are drawn at successive offsets, with colour dimmed by size rank and optional
 * labels kept between their neighbours. In the editor, drawing also runs on render.
 */
using System.Linq;
using UnityEngine;

public class ValueBarViewControl : ViewControl
{
    [System.Serializable]
    public class ValueBarSection
    {
        public string Name;

        [Range(0, 1)]
        public float CurrentValue;

        /// <summary>
        /// Value this section eases toward. It is set from the section's DataName data and clamped
        /// to 0..1.
        /// </summary>
        [HideInInspector]
        public float TargetValue;

        public Color ForegroundColour;
        public LabelViewControl Label;       
        public Vector3 LabelOffset;

        /// <summary>
        /// Velocity carried between SmoothDamp calls for this section.
        /// </summary>
        [HideInInspector]
        public float ChangeVelocity;

        public string DataName;
    }

    /// <summary>
    /// Extra scale applied to the mesh size. A zero vector is replaced by one.
    /// </summary>
    [SerializeField]
    private Vector2 sizeModifier;
    [SerializeField]
    private Mesh baseMesh;
    [SerializeField]
    private Material barMaterial;
    [SerializeField]
    private float updateSpeed = 0.5f;
    [SerializeField]
    [Range(0, 1)]
    private float currentValue;
    [SerializeField]
    private float targetValue;
    private float velocity;
    [SerializeField]
    [HideInInspector]
    private Mesh barMesh;
    /// <summary>
    /// Vertices of the fresh copy, kept as the unscaled source for every rescale.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Vector3[] barVertices;

    [SerializeField]
    private Color backgroundColour;
    [SerializeField]
    private Color foregroundColour;

    private bool doFirstUpdate;

    [SerializeField]
    private ValueBarSection[] barSections;

    /// <summary>
    /// Inspector toggle. Turning it on drops the current mesh copy at the next validate so a new
    /// one is made, and then it switches itself off.
    /// </summary>
    [SerializeField]
    private bool decoupleMesh;

    /// <summary>
    /// Shared by all bars, so it is cleared before each draw.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock;

    public void SetTargetValue(float value)
    {
        // Clamped to 0..1, so the dimmed negative state below is reached only through values set
        // directly, such as the registered single-value data.
        targetValue = Mathf.Clamp01(value);
    }

    public override void OnViewControlStart()
    {
        // Starts with targets equal to the current values, so the bar shows its serialized values
        // without easing.
        targetValue = currentValue;

        foreach (ValueBarSection section in barSections)
        {
            section.TargetValue = section.CurrentValue;
        }
    }

    public override void OnViewControlValidate()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (baseMesh == null)
        {
            return;
        }

        if (decoupleMesh)
        {
            decoupleMesh = false;
            barMesh = null;
        }

        if (barMesh == null)
        {
            barMesh = Instantiate(baseMesh);
            barVertices = barMesh.vertices;
        }

        if (sizeModifier == Vector2.zero)
        {
            sizeModifier = Vector2.one;
        }
        
        // For example, a Width of 4 with a sizeModifier x of 0.5 scales the mesh to 2 times
        // BaseViewSizeIncrement across.
        float x = (Width * BaseViewSizeIncrement) * sizeModifier.x;
        float y = (Height * BaseViewSizeIncrement) * sizeModifier.y;
        MeshUtilities.ScaleMesh(ref barMesh, barVertices, new Vector3(x, y, 1f));

        targetValue = currentValue;
        UpdateValueBar();
    }

    public override void OnViewControlLateUpdate()
    {
        UpdateValueBar();
    }

    private void UpdateValueBar()
    {
        if (barMesh != null && barMaterial != null)
        {
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            if (barSections.Length == 0)
            {
                propertyBlock.Clear();

                // A negative target marks the bar as inactive: both colours are dimmed to 35% and
                // the fill is drawn empty.
                if (targetValue >= 0)
                {
                    targetValue = Mathf.Min(1, targetValue);

                    propertyBlock.AddColor("_Color", foregroundColour);
                    propertyBlock.AddColor("_BackgroundColor", backgroundColour);

                    if (Application.isPlaying)
                    {
                        // Eases with SmoothDamp and snaps once within 0.005, so the value reaches
                        // the target exactly instead of only approaching it. Outside play mode it
                        // jumps straight to the target.
                        if (Mathf.Abs(currentValue - targetValue) > 0.005f)
                        {
                            currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref velocity, updateSpeed);
                        }
                        else
                        {
                            currentValue = targetValue;
                        }
                    }
                    else
                    {
                        currentValue = targetValue;
                    }

                    propertyBlock.AddFloat("_Value", currentValue);
                }
                else
                {
                    propertyBlock.AddColor("_Color", foregroundColour * 0.35f);
                    propertyBlock.AddColor("_BackgroundColor", backgroundColour * 0.35f);
                    
                    currentValue = targetValue;
                    propertyBlock.AddFloat("_Value", 0f);
                }

                Graphics.DrawMesh(barMesh, transform.position, transform.rotation, barMaterial, gameObject.layer, RenderingCamera, 0, propertyBlock);
                return;
            }
            
            for (int i = 0; i < barSections.Length; i++)
            {
                ValueBarSection section = barSections[i];
                // Each section uses the same easing and the same 0.005 snap as the single value.
                if (Mathf.Abs(section.CurrentValue - section.TargetValue) > 0.005f)
                {
                    section.CurrentValue = Mathf.SmoothDamp(section.CurrentValue, section.TargetValue, ref section.ChangeVelocity, updateSpeed);
                }
                else
                {
                    section.CurrentValue = section.TargetValue;
                }
            }
            
            // Total used to normalise the sections. For example, values 0.2 and 0.6 give widths of
            // 0.25 and 0.75 of the bar; if every section is 0, every width is 0.
            float totalValue = barSections.Sum(x => Mathf.Clamp01(x.CurrentValue));

            // Sections sorted largest first, used only to rank them for colour.
            var orderedSections = barSections.OrderByDescending(x => x.CurrentValue).ToList();
            
            // Every section is drawn with the full-width mesh. _Value sets how much of it fills,
            // and the running offset sets where it starts.
            float barWidth = barMesh.bounds.size.x;

            // Starts at the bar's own position in parent space and moves right by each drawn
            // section's share.
            Vector3 barPosition = transform.localPosition;

            float labelOffset = 0.025f;

            for (int i = 0; i < barSections.Length; i++)
            {
                ValueBarSection section = barSections[i];
                    
                // draw the section
                float value = totalValue > 0 ? section.CurrentValue / totalValue : 0f;

                propertyBlock.Clear();

                // Rank r out of N scales the colour by 1 - r/N. With three sections, the largest
                // keeps full colour, the next 2/3 and the smallest 1/3. Alpha is kept from the
                // section's own colour.
                Color sectionForeColour = section.ForegroundColour * (1 - (orderedSections.IndexOf(section) / (float)barSections.Length));
                sectionForeColour.a = section.ForegroundColour.a;

                propertyBlock.AddColor("_Color", sectionForeColour);
                propertyBlock.AddColor("_BackgroundColor", Color.clear);
                propertyBlock.AddFloat("_Value", value);

                // The running position is in the parent's local space, so it is converted to world
                // space before drawing. This requires the transform to have a parent.
                Vector3 globalPosition = transform.parent.TransformPoint(barPosition);
                Graphics.DrawMesh(barMesh, globalPosition, transform.rotation, barMaterial, gameObject.layer, RenderingCamera, 0, propertyBlock);

                // position the label
                if (section.Label != null)
                {
                    // Starts at the section's distance from the bar's start, plus the section's
                    // own offset and a 0.025 gap.
                    float labelOffsetPosition = (barPosition.x - transform.localPosition.x) + section.LabelOffset.x + labelOffset;

                    // Each label is placed after the previous one, when the previous section
                    // has a label.
                    float minLabelOffsetPosition = (i == 0 || barSections[i - 1].Label == null) ? 0 : (barSections[i - 1].Label.AnchorOffset.x + barSections[i - 1].Label.ViewBounds.size.x) + labelOffset;
                    // By default the upper bound is the bar's half-width past its local x. The
                    // last label may go further by the gap plus its own offset, and the first is
                    // capped at the full bar width. Middle labels leave room for the half-width,
                    // the gap and the offset of each later labelled section.
                    float maxLabelOffsetPosition = transform.localPosition.x + (barWidth / 2);

                    if (i == barSections.Length - 1)
                    {
                        maxLabelOffsetPosition += (labelOffset + barSections[i].LabelOffset.x);
                    }
                    else if (i == 0)
                    {
                        maxLabelOffsetPosition = barWidth;
                    }
                    else
                    {
                        for (int sectionIndex = i + 1; sectionIndex < barSections.Length; sectionIndex++)
                        {
                            ValueBarSection furtherSection = barSections[sectionIndex];
                            if (furtherSection.Label == null)
                            {
                                continue;
                            }

                            maxLabelOffsetPosition -= ((furtherSection.Label.ViewBounds.size.x / 2) + labelOffset) + furtherSection.LabelOffset.x;                            
                        }
                    }

                    labelOffsetPosition = Mathf.Clamp(labelOffsetPosition, minLabelOffsetPosition, maxLabelOffsetPosition);

                    // Labels are written in section order, so the next section's minimum uses this
                    // frame's position of this label.
                    section.Label.AnchorOffset.x = labelOffsetPosition;
                    section.Label.AnchorOffset.y = section.LabelOffset.y;
                }

                // For example, with a bar width of 1 and shares of 0.25 and 0.75, the second
                // section is drawn 0.25 to the right of the first.
                barPosition.x += barWidth * value;
            }
        }
    }

    public override void OnViewControlDrawGizmos()
    {
        if (barMesh != null)
        {
            Vector3 boundsSize = barMesh.bounds.size;

            Gizmos.color = backgroundColour;
            Gizmos.DrawCube(Vector3.zero, boundsSize);

            Vector3 centreOffset = Vector3.zero;
            // Shifts the foreground cube left so it stays aligned with the background's left edge.
            // A width of 2 and a value of 0.5 give a cube 1 wide centred at -0.5, covering -1 to
            // 0.
            centreOffset.x = -(boundsSize.x - (boundsSize.x * currentValue));
            centreOffset.x *= 0.5f;
            boundsSize.x *= currentValue;

            Gizmos.color = foregroundColour;
            Gizmos.DrawCube(centreOffset, boundsSize);
        }
    }

    public override void OnViewControlRenderObject()
    {
        if (!Application.isPlaying)
        {
            UpdateValueBar();
        }
    }

    public override void OnViewControlEnable()
    {
        doFirstUpdate = true;

        // Snaps to the target on enable, so a bar that is shown again does not ease from a stale
        // value.
        if (currentValue != targetValue)
        {
            currentValue = targetValue;
            UpdateValueBar();
        }
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        // Without sections, data under dataName sets the single target unclamped. With sections,
        // each section registers under its own DataName and dataName is not used.
        if (barSections.Length == 0)
        {
            worldControl.RegisterViewControlForData<float>(dataName, x =>
            {
                targetValue = x;
            });
        }
        else
        {
            for (int i = 0; i < barSections.Length; i++)
            {
                ValueBarSection section = barSections[i];
                worldControl.RegisterViewControlForData<float>(section.DataName, x => section.TargetValue = Mathf.Clamp01(x));
            }
        }
    }
}
