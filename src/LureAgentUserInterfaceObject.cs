using UnityEngine;

/// <summary>
/// Decoy unit visual: a per-instance material copy carries a pulse, the lure effect and a health
/// effect, all started once on start.
/// </summary>
public class LureAgentUserInterfaceObject : AgentUserInterfaceObject<LureAgentGameEntity> {

    PulseUISpecialEffect pulseEffect;

    protected override void OnAgentUserInterfaceObjectStart() {

        //NOTE: The pulse effect is per-material, so make an instance of the shared material
        Renderer.material = Instantiate(Renderer.sharedMaterial);

        pulseEffect = new PulseUISpecialEffect(0.05f);
        PlayUISpecialEffect(pulseEffect, false);

        //NOTE: Add Lurebot specific effect
        LureUIEffect lureEffect = new LureUIEffect();
        PlayUISpecialEffect(lureEffect);

        AgentHealthUIEffect healthEffect = new AgentHealthUIEffect();
        PlayUISpecialEffect(healthEffect);
        
    }

    /// <summary>
    /// Editor-only marker so the unit's position is visible in the scene view.
    /// </summary>
    protected override void OnUserInterfaceDrawGizmos() {
        Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
        Gizmos.DrawCube(transform.position, new Vector3(0.1f, 0.1f, 0.1f));
    }
}
