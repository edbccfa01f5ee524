/*
 * Draws coloured relationship lines between the name labels of deadnauts. When the game state
 * manager reports a mid-mission state, Initialise pairs deadnauts with labels and draws once.
 * After that, a coroutine redraws on a fixed interval, and a late-update check redraws whenever
 * this control moves. Each redraw rebuilds labelDictionary and availableLabels from scratch.
 * Enable and disable only show or hide the shared vector line and restart the coroutine, and they
 * do nothing until the first draw has created it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RelationshipViewControl : ViewControl
{
    [SerializeField]
    Material relationshipLineMaterial;
    [SerializeField]
    LabelViewControl[] deadnautViewControls;

    /// <summary>
    /// Created lazily by the first redraw; while null, the enable, disable and late-update handlers
    /// skip their work.
    /// </summary>
    Vectrosity.VectorLine relationshipVectorLine;
    DeadnautAgentGameEntity[] linkedDeadnauts;
    Vectrosity.VectorLine[] relationshipLines;

    bool initialised;
    Vector3 startingOffset;

    IEnumerator updater;
    Dictionary<DeadnautAgentGameEntity, LabelViewControl> labelDictionary = new Dictionary<DeadnautAgentGameEntity, LabelViewControl>(8);
    Stack<LabelViewControl> availableLabels = new Stack<LabelViewControl>(8);

    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // Setup waits for the game state to finish initialising; in edit mode the return above
        // keeps the handler from being subscribed.
        GameStateManager.OnPostGameStateInitialisation += GameStateManager_OnPostGameStateInitialisation;
    }

    void GameStateManager_OnPostGameStateInitialisation(GameState gameState)
    {
        if (gameState is MidMissionGameState)
        {
            Initialise();
        }
    }

    void Initialise()
    {
        // Repeated mid-mission states reach this point again, so the guard makes SlimReverse and
        // the coroutine start run only once.
        if (initialised)
        {
            return;
        }

        deadnautViewControls.SlimReverse();

        UpdateRelationshipLines();

        updater = PeriodicRelationshipUpdate();
        StartSelfEnablingCoroutine(updater);

        initialised = true;
    }

    IEnumerator PeriodicRelationshipUpdate()
    {
        WaitForSeconds wfs = new WaitForSeconds(BaseViewSizeIncrement);

        while (true)
        {
            UpdateRelationshipLines();

            yield return wfs;
        }
    }

    void UpdateRelationshipLines()
    {
        if (relationshipVectorLine == null)
        {
            // Discrete lines draw each consecutive pair of points as its own segment, so the
            // 40-point buffer holds 20 segments, which is exactly the 5 × 4 ordered pairs of five
            // deadnauts.
            relationshipVectorLine = new Vectrosity.VectorLine("Relationship lines", new Vector3[8 * 5], relationshipLineMaterial, 12.0f, Vectrosity.LineType.Discrete, Vectrosity.Joins.None);
            relationshipVectorLine.layer = gameObject.layer;
            relationshipVectorLine.renderCamera = CameraManager.WorldCamera;
            relationshipVectorLine.AttachToVectorLineHolder();
        }

        // The colours we'll use to lerp between relationship states
        Color positiveStateColour = UserInterfaceManager.Colours.White;
        Color neutralStateColour = UserInterfaceManager.Colours.Cyan;
        Color conflictingStateColour = UserInterfaceManager.Colours.Red;

        labelDictionary.Clear();
        availableLabels.Clear();

        // Add all our available labels to the list
        for (int i = 0; i < deadnautViewControls.Length; ++i)
        {
            availableLabels.Push(deadnautViewControls[i]);
        }

        List<DeadnautAgentGameEntity> deadnautGameEntities = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();

        // Fail-safe to just use all entities if we don't have enough selected to line up
        if (deadnautGameEntities.Count < 2)
        {
            deadnautGameEntities.Clear();
            deadnautGameEntities.AddRange(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());
        }

        // Early out if we didn't find any deadnauts
        if (deadnautGameEntities.Count == 0)
        {
            return;
        }

        // Make sure we pair our labels with our entities
        foreach (DeadnautAgentGameEntity deadnaut in deadnautGameEntities)
        {
            // Stack.Pop throws InvalidOperationException if there are more deadnauts than labels.
            labelDictionary.Add(deadnaut, availableLabels.Pop());
        }

        // Now we iterate each deadnaut and use their current relationship states with one another to lerp the relationship colour
        int pointCount = 0;
        // Only the first pointCount entries are written below, so the points are zeroed first to
        // clear segments left by an earlier pass with more deadnauts.
        relationshipVectorLine.ZeroPoints();
        foreach (var pairOuter in deadnautGameEntities)
        {
            DeadnautAgentGameModel deadnautOuterModel = pairOuter.GetGameModel<DeadnautAgentGameModel>();

            LabelViewControl labelOuter = labelDictionary[pairOuter];
            // A deadnaut whose first name and surname match, ignoring case, is shown on one line;
            // otherwise the two names go on two lines.
            if (pairOuter.FirstName.ToLower() == pairOuter.Surname.ToLower())
            {
                labelOuter.Text = pairOuter.FirstName;
            }
            else
            {
                labelOuter.Text = pairOuter.FirstName + "\n" + pairOuter.Surname;
            }
            labelOuter.gameObject.SetActive(true);
            Vector3 outerCentre = labelOuter.transform.position;

            foreach (DeadnautAgentGameEntity pairInner in deadnautGameEntities)
            {
                if (pairOuter == pairInner)
                {
                    continue;
                }

                Vector3 innerCentre = labelDictionary[pairInner].transform.position;

                // Each end is moved 0.22 units from its label centre toward the other label, so
                // the segment stops short of both centres.
                Vector3 outerTagCentre = outerCentre + (innerCentre - outerCentre).normalized * 0.22f;
                Vector3 innerTagCentre = innerCentre + (outerCentre - innerCentre).normalized * 0.22f;
                relationshipVectorLine.points3[pointCount] = outerTagCentre;
                relationshipVectorLine.points3[pointCount+1] = innerTagCentre;

                // Each ordered pair gets its own segment, coloured by how the outer deadnaut rates
                // the inner one, so A to B and B to A can differ. A value of 5 maps to 1.0, which
                // is white; Color.Lerp clamps its factor, so values above 5 stay white and values
                // below 0 stay red.
                float normalisedRelationship = pairOuter.GetRelationships()[pairInner] / 5.0f;

                // Depending on the value between [0..1] we lerp towards specific colours
                Color c = Color.white;
                // Example: 0.6 lerps cyan toward white by 0.2; 0.25 lerps red toward cyan by 0.5,
                // and 0.5 is pure cyan from either branch.
                if (normalisedRelationship >= 0.5f)
                {
                    // Warm
                    c = Color.Lerp(neutralStateColour, positiveStateColour, (normalisedRelationship - 0.5f) / 0.5f);
                }
                else
                {     
                    // Cold
                    c = Color.Lerp(conflictingStateColour, neutralStateColour, normalisedRelationship / 0.5f);
                }

                // pointCount / 2 is the segment index: points 0 and 1 form segment 0, and points 2
                // and 3 form segment 1.
                relationshipVectorLine.SetColor(c, pointCount / 2);
                pointCount += 2;
            }
        }

        // Disable the unused labels as we might have used 50% of them
        if (availableLabels.Count > 0)
        {
            availableLabels.ForEach(x => x.gameObject.SetActive(false));
        }

        relationshipVectorLine.DrawFixed3D(-transform.forward, UserInterfaceManager.GetUserInterfacePixelSize());
    }

    public override void OnViewControlEnable()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // Before the first mid-mission draw there is nothing to show, and Initialise starts the
        // coroutine later.
        if (relationshipVectorLine == null)
        {
            return;
        }

        relationshipVectorLine.active = true;

        // Stopping the previous enumerator first keeps a single update loop running.
        if (updater != null)
        {
            StopSelfEnablingCoroutine(updater);
        }

        updater = PeriodicRelationshipUpdate();
        StartSelfEnablingCoroutine(updater);
    }

    public override void OnViewControlDisable()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (relationshipVectorLine == null)
        {
            return;
        }

        // This only hides the line; the coroutine is not stopped here.
        relationshipVectorLine.active = false;
    }

    /// <summary>
    /// Starts at Vector3.zero, so the first late update at any other position triggers a redraw.
    /// </summary>
    Vector3 lastPosition;
    public override void OnViewControlLateUpdate()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (relationshipVectorLine == null)
        {
            return;
        }

        // Simple way of updating control if we move
        Vector3 currentPos = transform.position;
        // Label positions feed the segment endpoints, so movement between periodic redraws is
        // caught here.
        if (currentPos != lastPosition)
        {
            UpdateRelationshipLines();
        }
        lastPosition = currentPos;
    }

    public override void OnParentChangedLateUpdate()
    {
    }
}
