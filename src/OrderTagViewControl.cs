/*
 * Shows floating text tags at the world positions of a deadnaut's queued orders, plus a path line
 * from the deadnaut through each order point, visible only while that deadnaut is selected. The
 * first instance to start becomes a hidden template from which a fixed pool of sixteen tags is
 * cloned. The pool, the lines and the per-deadnaut maps are static, so every instance shares them.
 * UpdateDeadnautOrders rebuilds one deadnaut's tags and path line from the dispatcher's order
 * data. An updater coroutine then shows or hides tags and lines each frame by selection, and
 * refreshes the short connector segment each tag owns in a shared line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using Scorched;

public class OrderTagViewControl : ViewControl
{
    public Vector3 OrderTagWorldPosition => orderTagWorldPosition;

    public DeadnautAgentGameEntity LinkedDeadanut => linkedDeadnaut;

    private const float orderLineWidth = 8.0f;

    private const int maximumOrderTags = 16;

    /// <summary>
    /// Tags currently shown for each deadnaut, in order sequence; UpdateDeadnautOrders fills this
    /// and UpdateOrderTags reads it every frame.
    /// </summary>
    private static Dictionary<DeadnautAgentGameEntity, List<OrderTagViewControl>> deadnautsToOrderTags =
        new Dictionary<DeadnautAgentGameEntity, List<OrderTagViewControl>>(8);

    /// <summary>
    /// One path line per deadnaut, created on that deadnaut's first update and reused afterwards;
    /// it is drawn in world space by the main camera.
    /// </summary>
    private static Dictionary<DeadnautAgentGameEntity, VectorLine> deadnautsToVectorLines =
        new Dictionary<DeadnautAgentGameEntity, VectorLine>(8);

    /// <summary>
    /// Single discrete line shared by all tags: each tag owns two consecutive points starting at
    /// its tagLineIndex, so capacity is maximumOrderTags * 2 points.
    /// </summary>
    private static VectorLine tagVectorLines;

    /// <summary>
    /// Inactive tags ready for use; GetAndPrepareTag pops from it and RecycleTag pushes back.
    /// </summary>
    private static Stack<OrderTagViewControl> availableOrderTags = new Stack<OrderTagViewControl>(maximumOrderTags);

    private static OrderTagViewControl templateOrderTag;

    /// <summary>
    /// Next free point index for a newly cloned tag; while it is still zero it also means the pool
    /// has not been built.
    /// </summary>
    private static int nextTagLineIndex = 0;

    /// <summary>
    /// Each tag uses two points, so sixteen tags get indices 0, 2, 4 up to 30.
    /// </summary>
    private static int tagLineIncrement = 2;

    private int tagLineIndex;

    /// <summary>
    /// Lifts the label, and the top end of its connector segment, slightly above the order point.
    /// </summary>
    private static readonly Vector3 tagOffset = Vector3.up * 0.125f;

    private Vector3 orderTagWorldPosition;

    private DeadnautAgentGameEntity linkedDeadnaut;

    private static Material sharedOrderLineMaterial;

    [SerializeField]
    private Material orderLineMaterial;

    [SerializeField]
    private TMPro.TextMeshPro label;

    public string Text
    {
        get { return label.text; }
        // The setter does nothing when the text is unchanged, and it forces a mesh rebuild only
        // while the object is active in the hierarchy.
        set
        {
            if (label.text != value)
            {
                // we clear the textmeshpro text first to release memory
                label.text = "";
                label.text = value;

                if (gameObject.activeInHierarchy)
                {
                    label.ForceMeshUpdate();
                }
            }
        }
    }

    /// <summary>
    /// Text the tag is meant to show; UpdateOrderTags writes it back into the label whenever the
    /// two differ.
    /// </summary>
    private string currentText;

    /// <summary>
    /// Per instance, so each instance that starts launches at most one updater.
    /// </summary>
    private bool isUpdaterRunning = false;

    /// <summary>
    /// Runs only in play mode. Each step tests shared static state, so the template, the material,
    /// the shared line and the pool are set up by the first instance to start and skipped by later
    /// ones.
    /// </summary>
    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (templateOrderTag == null)
        {
            // The template is deactivated so it never appears as a tag itself; only its clones are
            // used.
            templateOrderTag = this;
            templateOrderTag.gameObject.SetActive(false);
        }

        if (sharedOrderLineMaterial == null)
        {
            // The first instance's material becomes the shared one and its own field is cleared;
            // later instances keep their field untouched.
            sharedOrderLineMaterial = orderLineMaterial;
            orderLineMaterial = null;
        }

        if (tagVectorLines == null)
        {
            // With the Discrete line type each pair of points is a separate segment, which gives
            // every tag an independent connector.
            tagVectorLines = new VectorLine("Order tag vector lines", new Vector3[maximumOrderTags * 2], sharedOrderLineMaterial,
                10.0f, LineType.Discrete);

            tagVectorLines.renderCamera = CameraManager.UserInterfaceCamera;
            tagVectorLines.layer = UserInterfaceManager.UserInterfaceLayer;
            tagVectorLines.SetColor(UserInterfaceManager.Colours.Cyan);
            tagVectorLines.AttachToVectorLineHolder();
        }

        // After the pool is built nextTagLineIndex is 32, so the pool is never built twice.
        if (nextTagLineIndex == 0)
        {
            for (int i = 0; i < maximumOrderTags; i++)
            {
                GenerateOrderTag();
            }
        }

        if (!isUpdaterRunning)
        {
            isUpdaterRunning = true;
            // The coroutine is hosted by the current location's interface object, because this
            // instance may just have been deactivated as the template.
            LocationGameEntity.CurrentLocation.GetUserInterfaceObject().StartSelfEnablingCoroutine(UpdateOrderTags());
        }
    }

    /// <summary>
    /// Clones the template under the same parent at local zero, gives the clone the next pair of
    /// connector points, and leaves it inactive in the pool.
    /// </summary>
    private static void GenerateOrderTag()
    {
        GameObject copy = Instantiate(templateOrderTag.gameObject);
        // Instantiate appends "(Clone)" to the name, so the template's name is copied back.
        copy.name = templateOrderTag.gameObject.name;

        OrderTagViewControl vc = copy.GetComponent<OrderTagViewControl>();
        vc.Text = "";
        // The point index stays fixed for the clone's lifetime, so two pooled tags never share
        // connector points.
        vc.tagLineIndex = nextTagLineIndex;
        nextTagLineIndex += tagLineIncrement;

        copy.transform.parent = templateOrderTag.transform.parent;
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;

        copy.SetActive(false);

        availableOrderTags.Push(vc);
    }

    /// <summary>
    /// Reuses the given tag, or pops one from the pool. It throws when neither is available, so at
    /// most sixteen tags can be shown across all deadnauts at once.
    /// </summary>
    private static OrderTagViewControl GetAndPrepareTag(DeadnautAgentGameEntity deadnaut, string text, Vector3 position, OrderTagViewControl tag = null)
    {
        if (tag == null && availableOrderTags.Count == 0)
        {
            throw new System.Exception("No order tags available?");
        }

        if (tag == null)
        {
            tag = availableOrderTags.Pop();
        }

        tag.linkedDeadnaut = deadnaut;
        tag.orderTagWorldPosition = position;
        tag.PositionAtPoint(position + tagOffset);

        tag.gameObject.SetActive(true);

        // currentText is set before Text, so the updater sees the two as equal and does not
        // rewrite the label.
        tag.currentText = text;
        tag.Text = text;

        return tag;
    }

    private static void RecycleTag(OrderTagViewControl tag)
    {
        tag.gameObject.SetActive(false);
        // Zeroing the tag's two points collapses its connector segment while the tag waits in the
        // pool.
        tagVectorLines.ZeroPoints(tag.tagLineIndex, tag.tagLineIndex + 1);

        availableOrderTags.Push(tag);
    }

    /// <summary>
    /// Loops forever, once per frame at the end of the frame. It first toggles each path line,
    /// drawing only the selected deadnaut's line and only if it has tags. It then activates,
    /// re-texts, repositions and reconnects the selected deadnaut's tags and hides all others.
    /// </summary>
    private System.Collections.IEnumerator UpdateOrderTags()
    {
        while (true)
        {
            DeadnautAgentGameEntity selectedDeadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

            foreach (DeadnautAgentGameEntity deadnaut in deadnautsToVectorLines.Keys)
            {
                VectorLine orderLine = deadnautsToVectorLines[deadnaut];
                List<OrderTagViewControl> orderTags = deadnautsToOrderTags[deadnaut];

                if (deadnaut == selectedDeadnaut && orderTags.Count > 0)
                {
                    orderLine.active = true;
                    orderLine.DrawFixed3D(Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize());
                }
                else
                {
                    orderLine.active = false;
                }
            }

            foreach (DeadnautAgentGameEntity deadnaut in deadnautsToOrderTags.Keys)
            {
                foreach (OrderTagViewControl orderTag in deadnautsToOrderTags[deadnaut])
                {
                    if (deadnaut == selectedDeadnaut)
                    {
                        orderTag.gameObject.SetActive(true);

                        // just in case text needs updating
                        if (orderTag.Text != orderTag.currentText)
                        {
                            orderTag.Text = orderTag.currentText;
                        }

                        // Repositioning every frame keeps the label over its world point as the
                        // camera moves.
                        orderTag.PositionAtPoint(orderTag.orderTagWorldPosition + tagOffset);
                        orderTag.UpdateOrderTagLine(orderTag.orderTagWorldPosition);
                    }
                    else
                    {
                        orderTag.gameObject.SetActive(false);
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Projects the order point, and the same point raised by tagOffset, through the main camera to
    /// screen space and back out through the interface camera. Both results are stored in this
    /// tag's point pair, so the segment lies in interface space over the on-screen order point. For
    /// an order at (3, 0, 5), the ends come from (3, 0, 5) and (3, 0.125, 5).
    /// </summary>
    private void UpdateOrderTagLine(Vector3 position)
    {
        Vector3 translated;
        translated = CameraManager.Camera.WorldToScreenPoint(position);
        translated = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(translated);
        tagVectorLines.points3[tagLineIndex] = translated;

        translated = CameraManager.Camera.WorldToScreenPoint(position + tagOffset);
        translated = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(translated);
        tagVectorLines.points3[tagLineIndex + 1] = translated;
    }

    /// <summary>
    /// Creates the deadnaut's tag list and path line on first call. With orders it reassigns tags,
    /// rebuilds the path and recycles leftover tags; with none it recycles every tag and hides the
    /// line, keeping both map entries.
    /// </summary>
    public static void UpdateDeadnautOrders(DeadnautAgentGameEntity deadnaut)
    {
        LocationGameEntity location = LocationGameEntity.CurrentLocation;
        AgentOrderDispatcher.GetVisualOrderDataForDeadnaut(deadnaut, out string[] orders, out Vector3[] worldPositions, out Vector3 deadnautWorldPosition);

        if (!deadnautsToOrderTags.TryGetValue(deadnaut, out var orderTagsList))
        {
            orderTagsList = new List<OrderTagViewControl>(4);
            deadnautsToOrderTags.Add(deadnaut, orderTagsList);
        }

        if (!deadnautsToVectorLines.TryGetValue(deadnaut, out var orderLine))
        {
            // Created hidden with room for eight points; it is resized later to the merged vertex
            // count.
            orderLine = new VectorLine("Order line", new Vector3[8], sharedOrderLineMaterial, orderLineWidth, LineType.Continuous, Joins.Fill);
            orderLine.active = false;
            orderLine.SetColor(UserInterfaceManager.Colours.Cyan);
            orderLine.renderCamera = CameraManager.Camera;
            orderLine.AttachToVectorLineHolder();
            deadnautsToVectorLines.Add(deadnaut, orderLine);
        }

        // only update if we have orders
        if (orders.Length > 0)
        {
            // Snapshot of the current tags so they can be reused front to back; whatever remains
            // after the loop is recycled.
            List<OrderTagViewControl> existingTags = new List<OrderTagViewControl>(orderTagsList);
            orderTagsList.Clear();

            // create the order line
            PooledList<Vector3> lineVerticies = PooledList<Vector3>.GetFreeCollection(32);
            // Each leg starts where the previous order point ended, beginning at the deadnaut
            // itself.
            Vector3 currentPointPosition = deadnautWorldPosition;
            for (int i = 0; i < orders.Length; i++)
            {
                string order = orders[i];
                Vector3 worldPosition = worldPositions[i];

                // get an order tag ready
                OrderTagViewControl orderTag;
                // Old tags are reused before the pool is touched. With three old tags and two
                // orders, two are reused and one is recycled below; with one old tag and three
                // orders, one is reused and two are popped.
                if (existingTags.Count > 0)
                {
                    orderTag = GetAndPrepareTag(deadnaut, order, worldPosition, existingTags[0]);
                    existingTags.RemoveAt(0);
                }
                else
                {
                    orderTag = GetAndPrepareTag(deadnaut, order, worldPosition);
                }
                orderTagsList.Add(orderTag);

                // The leg's start point goes in before the pathfinder's vertices; any repeat this
                // creates is removed by the merge below.
                lineVerticies.Add(currentPointPosition);
                using (PooledList<Vector3> pathVerticies = location.GetPathToWorldPositionFromPosition(currentPointPosition, worldPosition))
                {
                    lineVerticies.AddRange(pathVerticies);
                }
                currentPointPosition = worldPosition;

                // update the order line here, just in case we don't get the opportunity in UpdateOrderTags - such as when making an order whilst running
                orderTag.UpdateOrderTagLine(currentPointPosition);
            }

            // merge duplicate points
            List<Vector3> mergedVertices = new List<Vector3>();
            for (int i = 0; i < lineVerticies.Count; i++)
            {
                Vector3 vertex = lineVerticies[i];
                // Height is zeroed before comparing, so points that differ only in height merge
                // and the line lies flat. Vector3.Equals compares exactly, and only neighbouring
                // points are checked: (2, 0.3, 4) followed by (2, 0, 4) keeps one point.
                vertex.y = 0.0f;
                if (mergedVertices.Count == 0 || !mergedVertices[mergedVertices.Count - 1].Equals(vertex))
                {
                    mergedVertices.Add(vertex);
                }
            }
            lineVerticies.Dispose();

            orderLine.Resize(mergedVertices.Count);

            orderLine.points3 = mergedVertices.ToArray();
            // Active for now; the updater turns it off on its next pass unless this deadnaut is
            // selected.
            orderLine.active = true;

            // cleanup any residual used tags
            if (existingTags.Count > 0)
            {
                existingTags.ForEach(x => RecycleTag(x));
            }
            existingTags.Clear();
        }
        else
        {
            orderTagsList.ForEach(x => RecycleTag(x));
            orderTagsList.Clear();
            if (orderLine != null)
            {
                orderLine.active = false;
            }
        }
    }
}
