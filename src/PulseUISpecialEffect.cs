/*
 * Pulses an agent interface object's _Alpha between a minimum and 1, falling at 1.25 per second
 * and rising 7.5 times faster. Each time the pulse bottoms out, it rolls new _RandomX and _RandomY
 * offsets. OnStart caches the agent UI, entity and renderer that the update depends on. Updates
 * are skipped while time is paused, after Stop, or while the renderer is disabled. Alpha is held
 * at 1 for enemies that are not visible to Deadnaut agents. Other effects read or reset the pulse
 * through ResetPulse, AtMinimumAlpha and GetPulseValues.
 */
using UnityEngine;

public class PulseUISpecialEffect : Activity<UserInterfaceObject>
{
	private float pulseAlpha = 1;
	private float pulseAlphaStep = 1.25f;
	private float minPulseAlpha = 0.05f;
	private float maxPulseAlpha = 1;
	private Vector2 randomValues;
	private float randomModifier = 1.0f;
	private float step = 0;
	
	private GameEntityUserInterfaceObject<AgentGameEntity> agentUI;
	private AgentGameEntity agentEntity;
	private Renderer cachedRenderer;
	private bool stopped = false;
	private float ghostTimer;
	public bool DoGhostEffects;

	public void SetRandomModifier(float modifier)
	{
		randomModifier = modifier;
	}

	public void ResetPulse()
	{
		// May be called from other effects before OnStart; without a cached target it does
		// nothing.
		if (agentUI == null) {
			return;
		}
		pulseAlpha = maxPulseAlpha;
		agentUI.ApplyPerMaterialProperty("_Alpha", pulseAlpha);
	}

	public bool AtMinimumAlpha {
		get {
			return (pulseAlpha <= minPulseAlpha);
		}
	}

	public void Stop()
	{
		ResetPulse();
		stopped = true;
	}

	public void Start()
	{
		stopped = false;
	}

	public PulseUISpecialEffect(float minAlpha = 0.05f)
	{
		minPulseAlpha = minAlpha;
	}

	public void GetPulseValues(out float alpha, out Vector2 random)
	{
		alpha = pulseAlpha;
		random = randomValues;
	}

	public override void OnStart (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		agentUI = activityTarget as GameEntityUserInterfaceObject<AgentGameEntity>;
		agentEntity = agentUI.Entity;
		cachedRenderer = agentUI.Renderer;
		// step starts positive. Because alpha also starts at 1, the first update flips it to
		// falling.
		step = pulseAlphaStep;
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0;
		startDelay = 0;
	}
		
	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		//Don't bother updating this when we don't need it.
		if (TimeManager.IsTimePaused) {
			return false;
		}
		if (stopped) {
			return false;
		}
		if (!cachedRenderer.enabled) {
			return false;
		}

		if (agentEntity is EnemyAgentGameEntity && agentEntity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible) {
			// Alpha is set to 1 but not applied, so the last written _Alpha stays on the material.
			pulseAlpha = 1.0f;
			return false;
		}

		if (DoGhostEffects && time > ghostTimer) {
			// Ghost mode jumps alpha to a random value every 0.25 to 0.35 seconds. The range
			// extends past both bounds, and these frames skip the clamp.
			pulseAlpha = UnityEngine.Random.Range(minPulseAlpha * 0.8f, maxPulseAlpha * 1.1f);
			ghostTimer = time + UnityEngine.Random.Range(0.25f, 0.35f);
		} else {
			pulseAlpha = Mathf.Clamp(pulseAlpha + (step * deltaTime), minPulseAlpha, maxPulseAlpha);
		}

		agentUI.BeginMaterialPropertyQueue();
		// Turning points. For example, falling at 1.25 per second from 1 to 0.05 takes 0.76 s,
		// then rising at 9.375 per second takes about 0.1 s.
		if ((pulseAlpha <= minPulseAlpha && step < 0) || (pulseAlpha >= maxPulseAlpha && step > 0)) {
			if (pulseAlpha <= minPulseAlpha) {
				randomValues.x = Random.Range(-1.0f, 1.0f) * randomModifier;
				randomValues.y = Random.Range(-1.0f, 1.0f) * randomModifier;
				agentUI.ApplyPerMaterialProperty("_RandomX", randomValues.x);
				agentUI.ApplyPerMaterialProperty("_RandomY", randomValues.y);
				step = pulseAlphaStep * 7.5f; //long-pulse time
			} else {
				step = -pulseAlphaStep;
			}
		}

		agentUI.ApplyPerMaterialProperty("_Alpha", pulseAlpha);
		agentUI.EndMaterialPropertyQueue();

		return false;
	}
}
