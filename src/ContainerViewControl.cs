/*
 * Shows a list of objects as text labels that scroll and can be filtered, clips child controls to
 * this control's bounds and draws up and down arrow meshes. UpdateOptions checks incoming objects
 * against the current list and grows a pool of labels cloned from a template. It lays the items
 * that pass every filter one under another and records each shown label against its object in
 * objectLinks. Each frame OnViewControlUpdate applies mouse-wheel or right-drag scrolling, pushes
 * clipping properties to children, lays the labels out again when the scroll changed, and draws
 * the arrows. A coroutine every 0.1 seconds enables colliders only on labels inside the view,
 * which drives hover selection and the down arrow.
 */
using UnityEngine;
using System;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ContainerViewControl : ViewControl
{
    /// <summary>
    /// Number of labels built in OnViewControlStart, so lists up to this length need no
    /// instantiation later.
    /// </summary>
    private const int startingLabels = 8;

    [SerializeField]
    private ViewControl highlight;
    [SerializeField]
    private Vector2 clippingFadeoff = new Vector2(0.1f, 0.1f);
    [SerializeField]
    private GameObject templateLabelViewControl;
    
    /// <summary>
    /// Pool of label clones that only grows; label i shows optionObjects[i] when that item passes
    /// the filters, otherwise it is hidden.
    /// </summary>
    private List<LabelViewControl> optionViewControls = new List<LabelViewControl>(16);
    /// <summary>
    /// Holds only the labels currently shown, keyed by label and added in layout order; scrolling,
    /// collision and hover selection all read it.
    /// </summary>
    private Dictionary<ViewControl, object> objectLinks = new Dictionary<ViewControl, object>();
    /// <summary>
    /// Full unfiltered item list; a refresh lays it out again against the current filters.
    /// </summary>
    private List<object> optionObjects = new List<object>(16);
    /// <summary>
    /// Keyed by id so a filter can be replaced or removed by name; an item is shown only if every
    /// filter returns true.
    /// </summary>
    private Dictionary<string, Func<object, bool>> itemFilters = new Dictionary<string, Func<object, bool>>(8);
    
    /// <summary>
    /// Scroll value last applied to the layout; UpdateScrollPosition lays out again only when
    /// scrollPosition differs from it.
    /// </summary>
    private float oldScrollPosition;
    /// <summary>
    /// Set when a label is created so UpdateChildControls collects the children again and the new
    /// label gets clipping properties.
    /// </summary>
    private bool updateChildCache;

    #region Map Filters
    public void AddItemFilter(string id, Func<object, bool> filter)
    {
        // Removing first lets a repeated id replace the old filter instead of throwing on a
        // duplicate key.
        itemFilters.Remove(id);
        itemFilters.Add(id, filter);
        // A refresh lays out the stored items against the new filter set and returns the scroll to
        // the top.
        UpdateOptions(null, true);
    }

    public void RemoveItemFilter(string id)
    {
        itemFilters.Remove(id);
        UpdateOptions(null, true);
    }

    public bool HasItemFilter(string id)
    {
        return itemFilters.ContainsKey(id);
    }

    public void ClearItemFilters()
    {
        itemFilters.Clear();
        UpdateOptions(null, true);
    }

    private bool MatchesFilters(object item)
    {
        // With no filters every item is shown.
        if (itemFilters.Count == 0)
            return true;

        // Stops at the first filter that rejects the item.
        foreach (Func<object, bool> filter in itemFilters.Values)
        {
            if (!filter(item))
                return false;
        }

        return true;
    }
    #endregion

    /// <summary>
    /// Overrides the comparison used to check if the items are the same for optimisation.
    /// </summary>
    public void SetObjectComparer(Func<object, object, bool> comparer)
    {
        // Used only by the change check in UpdateOptions; while it is null that check falls back
        // to reference equality.
        this.itemComparer = comparer;
    }

    [SerializeField]
    private float scrollPosition;
    [SerializeField]
    private float maxScrollPosition;
    [SerializeField]
    private bool disableScrollResetOnUpdate;
    /// <summary>
    /// Static, so the arrow mesh and material are built once and shared by every instance.
    /// </summary>
    private static Mesh arrowMesh;
    private static Material arrowMaterial;
    /// <summary>
    /// Set by a right-button press and cleared on mouse-up here or anywhere, so releasing outside
    /// the control still ends the drag.
    /// </summary>
    private bool dragging;
    private Func<object, object, bool> itemComparer;

    public Dictionary<ViewControl, object> ControlsToObjects { get { return objectLinks; } }
    
    public override void OnViewControlStart()
    {
        // Label pooling, the collision coroutine and the mouse hook only run in play mode.
        if (!Application.isPlaying)
            return;

        if (arrowMesh == null)
        {
            arrowMesh = SpecialEffectsManager.GetQuadMesh();
            // One quad scaled to a single BaseViewSizeIncrement wide and 0.25 tall serves as both
            // arrows.
            MeshUtilities.ScaleMesh(ref arrowMesh, null, new Vector3(BaseViewSizeIncrement, 0.25f, 0.0f));
        }

        if (arrowMaterial == null)
            arrowMaterial = SpecialEffectsManager.GetMaterial("ArrowTextureMaterial", false);

        // The template stays hidden; only its clones are shown.
        templateLabelViewControl.SetActive(false);
        highlight.gameObject.SetActive(false);
        for(int labels = 0; labels < startingLabels; labels++)
            GenerateLabel();

        // Starts the 0.1 second polling of label visibility, colliders and the down arrow.
        StartSelfEnablingCoroutine(UpdateItemCollision());

        // Global hook so a drag ends even when the button is released away from this control.
        UserInterfaceManager.OnGlobalMouseUp += UserInterfaceManager_OnGlobalMouseUp;
    }

    private void UserInterfaceManager_OnGlobalMouseUp(UserInterfaceObject.MouseInputState inputState)
    {
        dragging = false;
    }

    private void GenerateLabel()
    {
        // Each clone sits under this control at its origin, hidden with placeholder text until
        // UpdateOptions places it.
        GameObject copy = Instantiate(templateLabelViewControl);
        copy.transform.parent = this.transform;        
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;
        copy.SetActive(false);
        copy.GetComponent<LabelViewControl>().Text = "<null>";

        optionViewControls.Add(copy.GetComponent<LabelViewControl>());

        updateChildCache = true;
    }

    /// <summary>
    /// Pass null with refresh false and nothing happens. With refresh true the stored items are
    /// laid out again, the argument is ignored and the scroll resets. Otherwise the new array is
    /// compared item by item and layout runs only on a change, e.g. old [a,b] and new [a,c] differ
    /// at index 1.
    /// </summary>
    public void UpdateOptions(object[] optionArgs, bool refresh = false)
    {
        if (optionArgs == null && !refresh)
            return;

        if (refresh && optionObjects == null)
            return;

        // Don't bother if it's not visible.
        if (!gameObject.activeInHierarchy)
            return;

        bool dataChanged = false;
        if (!refresh)
        {
            if (optionObjects.Count == optionArgs.Length)
            {
                // Check to see if the items are actually the same. This could be improved using a dirty flag.
                for (int i = 0; i < optionObjects.Count; i++)
                {
                    bool isTheSame = false;
                    if (itemComparer != null)
                    {
                        isTheSame = itemComparer(optionObjects[i], optionArgs[i]);
                    }
                    else
                    {
                        isTheSame = optionObjects[i] == optionArgs[i];
                    }

                    if (!isTheSame)
                    {
                        dataChanged = true;
                        break;
                    }
                }
            }
            else
            {
                dataChanged = true;
            }
        }
        else
        {
            dataChanged = true;
        }
        
        if (!dataChanged)
        {
            // If the data has not changed, nothing needs to be done.
            return;
        }

        // Copies before optionObjects is cleared below; refilling it from itself after Clear would
        // leave it empty.
        if (refresh)
        {
            // Regenerate the full argument list.
            optionArgs = optionObjects.ToArray();
        }

        // Generate any extra labels.
        if (optionArgs.Length > optionViewControls.Count)
        {
            // E.g. 8 pooled labels and 11 items creates 3 more.
            int extraLabelsNeeded = optionArgs.Length - optionViewControls.Count;
            for (int extraLabels = 0; extraLabels < extraLabelsNeeded; extraLabels++)
                GenerateLabel();
        }

        optionObjects.Clear();
        optionObjects.AddRange(optionArgs);
        objectLinks.Clear();

        // Layout starts at the template's anchor, and each shown label goes below the last by its
        // mesh height plus a 0.02 gap. Filtered items take no space: heights of 0.1 give offsets
        // 0, 0.12, 0.24 down.
        Vector3 anchorOffset = templateLabelViewControl.GetComponent<ViewControl>().AnchorOffset;
        for (int i = 0; i < optionViewControls.Count; i++)
        {
            if(i < optionObjects.Count)
            {
                if (MatchesFilters(optionObjects[i]))
                {
                    LabelViewControl option = optionViewControls[i];
                    option.gameObject.SetActive(true);
                    // Text is the item's ToString, so a null item that passes the filters throws
                    // here.
                    option.Text = optionObjects[i].ToString();
                    // Rebuilds the text mesh now so the bounds read below match the new text.
                    option.GetComponent<TextMeshPro>().ForceMeshUpdate();
                    option.AnchorOffset = anchorOffset;
                    option.ApplyPositioning(false);
                    objectLinks.Add(option, optionObjects[i]);
                    float y = option.GetComponent<MeshFilter>().sharedMesh.bounds.size.y;
                    anchorOffset += (-transform.up) * (y + 0.02f);
                }
                else
                {
                    optionViewControls[i].gameObject.SetActive(false);
                }
            }
            else
            {
                // Disable any unused labels.
                optionViewControls[i].gameObject.SetActive(false);
            }
        }

        // Only a refresh returns to the top; a changed array keeps its scroll value.
        if (refresh)
        {
            scrollPosition = 0.0f;
            oldScrollPosition = 0.0f;            
            UpdateScrollPosition();
        }
    }

    /// <summary>
    /// Lays the shown labels out again offset by scrollPosition whenever it changed, refusing
    /// further scrolling once the last label's bottom edge is inside the view.
    /// </summary>
    private void UpdateScrollPosition()
    {
        if (!Application.isPlaying)
            return;

        // No items or none passing the filters: scroll is pinned to the top.
        if (optionObjects.Count == 0 || objectLinks.Count == 0)
        {
            scrollPosition = 0.0f;
            oldScrollPosition = 0.0f;
            return;
        }

        if (scrollPosition != oldScrollPosition)
        {
            // World-space x/y rectangle of the view centred on this control's position; rotation
            // is not taken into account.
            Rect boundsTest = new Rect(0.0f, 0.0f, ViewBounds.size.x, ViewBounds.size.y);
            boundsTest.x = transform.position.x - boundsTest.width / 2.0f;
            boundsTest.y = transform.position.y - boundsTest.height / 2.0f;

            // If this is being scrolled up, stop once the last object is already visible.
            if (scrollPosition < oldScrollPosition)
            {
                ViewControl view = objectLinks.Keys.Last();
                // Bottom edge of the last shown label: its position minus half its mesh height
                // along transform.up.
                Vector3 bottomPoint = view.transform.position - transform.up * view.GetComponent<MeshFilter>().sharedMesh.bounds.extents.y;
                if (boundsTest.Contains(bottomPoint))
                {
                    // Disallow further movement.
                    scrollPosition = oldScrollPosition;
                    return;
                }
            }

            oldScrollPosition = scrollPosition;
            Vector3 anchorOffset = templateLabelViewControl.GetComponent<ViewControl>().AnchorOffset;
            // E.g. scrollPosition -0.3 starts the first label 0.3 above its unscrolled place.
            anchorOffset += (-transform.up) * scrollPosition;
            foreach (ViewControl view in objectLinks.Keys)
            {
                Mesh mesh = view.GetComponent<MeshFilter>().sharedMesh;
                view.AnchorOffset = anchorOffset;
                view.ApplyPositioning(false);
                anchorOffset += (-transform.up) * (mesh.bounds.size.y + 0.02f);
            }
        }        
    }

    private IEnumerator UpdateItemCollision()
    {
        while (true)
        {
            int visibleCounter = 0;
            // Recomputed each pass: the down arrow shows if any label outside the view lies below
            // this control's centre.
            this.showDownArrow = false;
            Rect boundsTest = new Rect(0.0f, 0.0f, ViewBounds.size.x, ViewBounds.size.y);
            boundsTest.x = transform.position.x - boundsTest.width / 2.0f;
            boundsTest.y = transform.position.y - boundsTest.height / 2.0f;
            foreach (ViewControl view in objectLinks.Keys)
            {
                if (boundsTest.Contains(view.transform.position))
                {
                    // Labels outside the view lose their collider so they cannot be hovered or
                    // clicked.
                    view.collider.enabled = true;
                    visibleCounter++;
                }
                else
                {
                    view.collider.enabled = false;
                    if (view.transform.position.y < this.transform.position.y)
                        this.showDownArrow = true;
                }
            }

            // If items exist but no label is in view, snap to the top. Setting old to -1 makes it
            // differ from 0, so the next update lays out again, and since 0 is not below -1 the
            // last-label stop is skipped.
            if (visibleCounter == 0 && optionObjects.Count > 0)
            {
                scrollPosition = 0.0f;
                oldScrollPosition = -1.0f;
                UpdateScrollPosition();
            }
                

            // Visibility and arrow state can lag behind scrolling by up to this interval.
            yield return new WaitForSeconds(0.1f);
        }
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        // Data pushes go through UpdateOptions without refresh, so an unchanged array costs only
        // the comparison.
        worldControl.RegisterViewControlForData(dataName, (Action<object[]>)((x) => UpdateOptions(x)));
    }

    public override void OnViewControlUpdate()
    {
        if (dragging)
        {
            // Vertical mouse movement times 0.6 is added while dragging, clamped so it never
            // scrolls above the top.
            scrollPosition = Mathf.Min(0.0f, scrollPosition + UserInterfaceObject.MouseDelta.y * 0.6f);
        }

        // Clipping is pushed before layout and arrows so children match this frame's bounds.
        UpdateChildControls();
        UpdateScrollPosition();
        RenderArrows();

        // Set by OnViewControlEnable; the reset runs after this frame's layout, so labels move
        // back to the top on the next update.
        if (queueEnableUpdate)
        {
            queueEnableUpdate = false;
            scrollPosition = 0.0f;
        }
    }

    public override void OnViewControlValidate()
    {
        // In the editor UpdateScrollPosition returns at once, so only the clipping preview is kept
        // up to date here.
        if (IsGamePlaying)
            return;

        UpdateChildControls();
        UpdateScrollPosition();
    }

    private bool showUpArrow;
    private bool showDownArrow;
    private ViewControl currentlySelectedChild;
    private object currentlySelectedObject;

    public ViewControl SelectedChild
    {
        get { return currentlySelectedChild; }
    }

    public object SelectedObject
    {
        get { return currentlySelectedObject; }
    }

    /// <summary>
    /// Only the right button starts a drag; other presses are ignored here.
    /// </summary>
    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if(inputState.RightMouseButton)
        {
            dragging = true;
        }
    }

    public override void OnViewControlMouseButtonUp(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        dragging = false;
    }

    public override void OnViewControlMouseOver(ViewControl child = null)
    {
        // The wheel is read on each hover call and clamped at 0, so the list cannot scroll above
        // its first item.
        scrollPosition = Mathf.Min(0.0f, scrollPosition + UserInterfaceObject.MouseWheel);

        // Hovering the container but no label clears the selection and hides the highlight.
        if(child == null)
        {
            highlight.gameObject.SetActive(false);
            currentlySelectedChild = null;
            currentlySelectedObject = null;
            return;
        }

        Vector3 pos = highlight.transform.position;
        // The highlight keeps its x and z and moves only to the hovered label's height.
        pos.y = child.transform.position.y;
        highlight.transform.position = pos;
        currentlySelectedChild = child;
        // The indexer throws KeyNotFoundException for any child that is not a currently shown
        // label.
        currentlySelectedObject = objectLinks[child];
        highlight.gameObject.SetActive(true);

    }

    public override void OnViewControlMouseExit(ViewControl child = null)
    {
        highlight.gameObject.SetActive(false);
        currentlySelectedChild = null;
        currentlySelectedObject = null;
    }

    private ViewControl[] cachedChildren;

    /// <summary>
    /// Gives every ViewControl under this one, inactive ones included, the clip rectangle, the
    /// world-to-local matrix and the fade distances as per-material properties.
    /// </summary>
    private void UpdateChildControls()
    {
        if (updateChildCache)
        {
            updateChildCache = false;
            cachedChildren = null;
        }

        ViewControl[] children = null;
        if (IsGamePlaying)
        {
            if(cachedChildren == null)
            {
                // In play mode the list is cached until a new label is created; in the editor it
                // is collected on each call.
                cachedChildren = GetComponentsInChildren<ViewControl>(true);
            }
            children = cachedChildren;
        }
        else
        {
            children = GetComponentsInChildren<ViewControl>(true);
        }

        Vector3 xyClippingMin   = Vector3.zero;
        Vector3 xyClippingShift = Vector3.zero;

        // Half extents in world units. E.g. Width 4, Height 2 and increment 0.1 give clip (0.2,
        // -0.1, -0.2, 0.1).
        xyClippingMin.x = Width * BaseViewSizeIncrement * 0.5f;
        xyClippingMin.y = -(Height * BaseViewSizeIncrement) * 0.5f;

        xyClippingShift.x = -xyClippingMin.x;
        xyClippingShift.y = -xyClippingMin.y;

        Vector4 clip = new Vector4(xyClippingMin.x, xyClippingMin.y, xyClippingShift.x, xyClippingShift.y);
        Matrix4x4 txMatrix = transform.worldToLocalMatrix;

        for (int i = 0; i < children.Length; i++)
        {
            ViewControl child = children[i];

            child.ApplyPerMaterialProperty("_Clip", clip);
            child.ApplyPerMaterialProperty("_Local", txMatrix);
            // Fade distances come from the serialized clippingFadeoff.
            child.ApplyPerMaterialProperty("_FadeOffX", clippingFadeoff.x);
            child.ApplyPerMaterialProperty("_FadeOffY", clippingFadeoff.y);            
        }
    }

    public override void OnViewControlEnable()
    {
        queueEnableUpdate = true;
    }        

    private bool queueEnableUpdate;

    private void RenderArrows()
    {
        // The up arrow shows whenever the list is scrolled away from the top.
        if (scrollPosition != 0.0f)
        {
            Vector3 upPos = transform.position;
            // Sits near the top-right corner, inset by 1.45 times the arrow's half width and 0.02
            // below the top edge, turned with the control.
            upPos += transform.rotation * new Vector3(    Width * BaseViewSizeIncrement * 0.5f - arrowMesh.bounds.extents.x * 1.45f,
                                                          Height * BaseViewSizeIncrement * 0.5f - 0.02f,
                                                          0.0f);
            Graphics.DrawMesh(arrowMesh, upPos, transform.rotation, arrowMaterial, gameObject.layer, RenderingCamera, 0);
        }
        if (showDownArrow)
        {
            Vector3 downPos = transform.position;
            downPos += transform.rotation * new Vector3(      Width * BaseViewSizeIncrement * 0.5f - arrowMesh.bounds.extents.x * 1.45f,
                                                           -(Height * BaseViewSizeIncrement * 0.5f - 0.02f),
                                                          0.0f);
            var euler = transform.rotation.eulerAngles;
            // The down arrow reuses the same mesh turned 180 degrees about z at the mirrored
            // bottom position.
            euler.z += 180.0f;
            Graphics.DrawMesh(arrowMesh, downPos, Quaternion.Euler(euler), arrowMaterial, gameObject.layer, RenderingCamera, 0);
        }
    }
}
