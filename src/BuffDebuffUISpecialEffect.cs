/*
 * Draws a column of small arrows beside a deadnaut's UI object: green arrows for buffs with
 * non-negative magnitude, then red arrows turned 180 degrees for negative ones. The counts are
 * recomputed at most once a second from the agent model's buffs, keeping one buff per description.
 * The mesh, material and property block are static and shared by every instance, created by the
 * first OnStart that finds them null. The property block is cleared and recoloured before each
 * group of draws, which is why all of its values must be set right before drawing.
 */
using UnityEngine;
using System.Linq;

public class BuffDebuffUISpecialEffect : Activity<UserInterfaceObject>
{
    #region Instance Variables
    /// <summary>
    /// Read from the target in OnStart; OnUpdate uses it without a null check, so the target needs
    /// this component.
    /// </summary>
    private DeadnautAgentGameEntity deadnaut;

    /// <summary>
    /// Arrow counts as of the last refresh.
    /// </summary>
    private int goodBuffs;
    private int badBuffs;

    /// <summary>
    /// Starts at zero, so the first update always refreshes the counts.
    /// </summary>
    private float refreshBuffDataTime;
    //These are instanced as it doesn't matter how many deadnauts or what screen, there can only ever be one draw due
    //to the buff draw needing all its variables applied beforehand.
    private static MaterialPropertyBlock propertyBlock;
    private static Mesh buffMesh;
    private static Material buffMaterial;

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        //Passthrough.
        blocking                = false;
        delay                   = 0.0f;
        // The 0.1 start delay holds the arrows back briefly after the effect is added.
        startDelay              = 0.1f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.deadnaut           = activityTarget.GetComponent<DeadnautAgentGameEntity>();

        if(BuffDebuffUISpecialEffect.propertyBlock == null)
        {
            BuffDebuffUISpecialEffect.propertyBlock = new MaterialPropertyBlock();
        }

        if(BuffDebuffUISpecialEffect.buffMesh == null)
        {
            BuffDebuffUISpecialEffect.buffMesh      = SpecialEffectsManager.GetQuadMesh();
            // The shared quad is scaled to 0.09 before being cached.
            MeshUtilities.ScaleMesh(ref BuffDebuffUISpecialEffect.buffMesh, null, 0.09f);
        }

        if(BuffDebuffUISpecialEffect.buffMaterial == null)
        {
            BuffDebuffUISpecialEffect.buffMaterial  = SpecialEffectsManager.GetMaterial("AgentBuffArrowMaterial");
        }
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // A dead deadnaut ends the effect by returning true.
        if (deadnaut.IsDead)
        {
            return true;
        }

        if(time >= this.refreshBuffDataTime)
        {
            // Buffs are grouped by description and one of each group is kept, so buffs described
            // A, A and B count as two arrows.
            var uniqueBuffs             = this.deadnaut.GetGameModel<AgentGameModel>().Buffs.GroupBy(x => x.GetDescription())
                                              .Select(x => x.First()).ToArray();
            this.badBuffs               = 0;
            this.goodBuffs              = 0;
            for (int iIndex = 0; iIndex < uniqueBuffs.Length; iIndex++)
	        {
                // A magnitude of exactly zero counts as a good buff.
                if(uniqueBuffs[iIndex].GetMagnitude() < 0)
                {
                    this.badBuffs++;
                }
                else
                {
                    this.goodBuffs++;
                }
	        }

            this.refreshBuffDataTime = time + 1.0f;
        }

        // Vertical offset that grows 0.035 per arrow; e.g. two good and one bad buff put the green
        // arrows at y offsets 0.06 and 0.025, then the offset is 0.07 plus a 0.03 gap, so the red
        // arrow lands at 0.06 - 0.1 = -0.04.
        float buffDrawPosition      = 0.0f;
        Vector3 screenPosition      = CameraManager.Camera.WorldToScreenPoint(activityTarget.transform.position);
        float uiZPosition           = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

        BuffDebuffUISpecialEffect.propertyBlock.Clear();
        BuffDebuffUISpecialEffect.propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Green);

        for (int iIndex = 0; iIndex < goodBuffs; iIndex++)
        {
            Vector3 uiPosition      = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPosition);
            // Arrows sit 0.1 to the right of the target's projected position.
            uiPosition.x            += 0.1f;
            uiPosition.y            += 0.06f - buffDrawPosition;
            uiPosition.z            = uiZPosition;

            Graphics.DrawMesh(BuffDebuffUISpecialEffect.buffMesh, uiPosition,
                              Quaternion.identity, BuffDebuffUISpecialEffect.buffMaterial, UserInterfaceManager.UserInterfaceLayer,
                              CameraManager.UserInterfaceCamera, 0, BuffDebuffUISpecialEffect.propertyBlock);

            buffDrawPosition        += 0.035f;
        }

        // Cleared before recolouring so the red draws carry only the red colour.
        BuffDebuffUISpecialEffect.propertyBlock.Clear();
        BuffDebuffUISpecialEffect.propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);

        // The gap is added only when green arrows were drawn, so a column of only red arrows
        // starts at the top.
        if(goodBuffs > 0)
        {
            buffDrawPosition += 0.03f;
        }

        for (int iIndex = 0; iIndex < badBuffs; iIndex++)
        {
            Vector3 uiPosition      = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPosition);
            uiPosition.x            += 0.1f;
            uiPosition.y            += 0.06f - buffDrawPosition;
            uiPosition.z            = uiZPosition;

            Graphics.DrawMesh(BuffDebuffUISpecialEffect.buffMesh, uiPosition,
                              Quaternion.Euler(0.0f, 0.0f, 180.0f), BuffDebuffUISpecialEffect.buffMaterial, UserInterfaceManager.UserInterfaceLayer,
                              CameraManager.UserInterfaceCamera, 0 , BuffDebuffUISpecialEffect.propertyBlock);

            buffDrawPosition        += 0.035f;
        }
        return false;
    }
    #endregion
}
