/*
 * Presents a portal. At start it takes a grey tint when its partition is inaccessible and
 * otherwise reapplies its material colour per instance. Particle playback follows renderer
 * visibility. It also plays a spawn sound, a reveal effect, and a white damage flash that restarts
 * an existing flash instead of stacking a second one.
 */
using UnityEngine;

public class PortalUserInterfaceObject : GameEntityUserInterfaceObject<PortalGameEntity>
{
    ParticleSystem particles;

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        var partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);

        var color = Renderer.sharedMaterial.color;
        if(!partition.IsAccessible)
        {
            color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
        }
        ApplyPerMaterialProperty("_Color", color);

        particles = GetComponent<ParticleSystem>();
    }

    public override void UpdateGameEntityVisibility()
    {
        var visible = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;

        // Particles change only when visibility flips, checked against the renderer state before
        // it is overwritten. Clear removes live particles so none linger while the portal is
        // hidden.
        if(Renderer.enabled != visible)
        {
            if(visible)
            {
                particles.Play();
            }
            else
            {
                particles.Stop();
                particles.Clear();
            }
        }

        Renderer.enabled = visible;
    }

    public void PlayPortalSpawnSound()
    {
        var soundEmitter = GetComponent<SoundEmitter>();
        // The sound is skipped whenever the emitter reports it can't play "Spawn".
        if(soundEmitter.CanPlaySound("Spawn"))
        {
            soundEmitter.PlaySound("Spawn", Random.Range(0.025f, 0.1f), 0.5f);
        }
    }

    public void RevealPortal()
    {
        PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);
    }

    public void DoTakeDamageFlash()
    {
        if (Renderer != null)
        {
            var effect = GetUISpecialEffect<FlashColourUISpecialEffect>();
            if(effect != null)
            {
                effect.ResetFlashTime();
                return;
            }

            var spawnColor = new FlashColourUISpecialEffect(Color.white);
            PlayUISpecialEffect(spawnColor, false);
        }
    }
}
