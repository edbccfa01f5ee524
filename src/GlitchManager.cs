/*
 * Keeps one strength value from 0 to 1 for each of the Audio, Data and Video signals and shares
 * them with registered glitchable objects. Dampen calls lower the stored values, and a coroutine
 * slowly regenerates them. A read goes through a fixed order: disabled glitching gives 1, then the
 * override, then either the inspector's custom values or the stored value, plus a boost on the
 * boosted signal. Start builds a hidden static audio source under the camera and then starts four
 * endless coroutines. These handle regeneration, pushing targets to objects and ramping the boost,
 * random spikes, and static volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlitchManager : Singleton<GlitchManager>
{
    /// <summary>
    /// Custom strengths are read in place of the stored dictionary only while
    /// useCustomSignalStrengths is set.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    private float customDataSignalStrength = 1;

    [SerializeField]
    [Range(0, 1)]
    private float customAudioSignalStrength = 1;

    [SerializeField]
    [Range(0, 1)]
    private float customVideoSignalStrength = 1;

    [SerializeField]
    private bool disableGlitching;

    [SerializeField]
    private bool useCustomSignalStrengths;

    [SerializeField]
    private SignalTypes boostedSignal = SignalTypes.Data;

    [SerializeField]
    private AudioClip staticAudioClip;

    private AudioSource staticAudioSource;

    /// <summary>
    /// Divides the amount in both DampenSignalFromDeadnaut overloads, so an amount of 1 removes 0.2
    /// of signal. DampenSignal does not use it.
    /// </summary>
    private const float signalDampenDivider = 5f;

    /// <summary>
    /// Any negative value means no override, because every check tests for &gt;= 0.
    /// </summary>
    private float signalOverride = -1;

    /// <summary>
    /// CanDeadnautReceiveOrders compares the deadnaut's boosted audio signal against this value.
    /// </summary>
    public const float IgnoreOrdersSignalThreshold = 0.4f;

    private bool enableSpikes = true;

    public static bool DisableGlitching
    {
        get { return Instance.disableGlitching; }
        set { Instance.disableGlitching = value; }
    }

    /// <summary>
    /// The default of -1 clears the override.
    /// </summary>
    public static void SetSignalOverride(float value = -1f)
    {
        instance.signalOverride = value;
    }

    private float maximumBoostModifier = 0.35f;

    private float currentBoostModifier = 0;

    public static void SetSpikeGlitchingState(bool enabled)
    {
        instance.enableSpikes = enabled;
    }

    private float boostModifierUpdateRate = 0.5f;

    /// <summary>
    /// Returns 0 for every signal except the boosted one.
    /// </summary>
    public static float GetBoostModifierForSignalType(SignalTypes signal)
    {
        if (signal == Instance.boostedSignal)
        {
            return Instance.currentBoostModifier;
        }

        return 0;
    }

    /// <summary>
    /// Being a set, registering the same object twice keeps one entry. UpdateSignals removes
    /// objects once they report invalid.
    /// </summary>
    private HashSet<IGlitchableObject> glitchableObjects = new HashSet<IGlitchableObject>();

    /// <summary>
    /// All three signals start at full strength. The loops that cast an index to SignalTypes rely
    /// on these keys matching enum values 0 to Count-1.
    /// </summary>
    private Dictionary<SignalTypes, float> signalStrengths = new Dictionary<SignalTypes, float>(EnumComparer<SignalTypes>.Comparer)
    {
        {SignalTypes.Audio, 1},
        {SignalTypes.Data, 1},
        {SignalTypes.Video, 1},
    };

    private const float deadnautSignalRegenRate = 0.25f;

    /// <summary>
    /// The int-to-enum cast works because Audio, Data and Video are 0, 1 and 2, which matches the
    /// three dictionary entries.
    /// </summary>
    public static void ResetGlitchManagerForNewGame()
    {
        // Restore all deadnaut signals when a new game begins
        for (int i = 0; i < Instance.signalStrengths.Count; i++)
        {
            SignalTypes signal = (SignalTypes)i;

            Instance.signalStrengths[signal] = 1;
        }
    }

    /// <summary>
    /// Switching the boosted signal restarts the boost at a tenth of the maximum, 0.035.
    /// UpdateSignals then ramps it back up to 0.35.
    /// </summary>
    public static void SetBoostedSignal(SignalTypes signal)
    {
        Instance.currentBoostModifier = Instance.maximumBoostModifier * 0.1f;
        Instance.boostedSignal = signal;
    }

    /// <summary>
    /// The audio source has to exist before UpdateStaticAudio starts, because that coroutine sets
    /// its volume and calls Play before its first yield.
    /// </summary>
    private void Start()
    {
        if (staticAudioSource == null)
        {
            GameObject staticAudioGameObject = new GameObject("Static audio source");
            staticAudioGameObject.hideFlags = HideFlags.HideInHierarchy;
            // Parenting to the camera at local origin keeps the static sound on the camera as it
            // moves.
            staticAudioGameObject.transform.parent = CameraManager.Camera.transform;
            staticAudioGameObject.transform.localPosition = Vector3.zero;
            staticAudioSource = staticAudioGameObject.AddComponent<AudioSource>();
            // The source starts silent, and UpdateStaticAudio fades it in only when signals are
            // low.
            staticAudioSource.volume = 0;
            staticAudioSource.clip = staticAudioClip;
        }


        StartCoroutine(UpdateDeadnautSignals());
        StartCoroutine(UpdateSignals());
        StartCoroutine(UpdateSpikeSignals());
        StartCoroutine(UpdateStaticAudio());
    }

    // Returns a number 0-1 where 1 means perfect signal strength.
    private float SignalStrength(SignalTypes signal)
    {
        if (DisableGlitching == true)
        {
            return 1;
        }
        else if (signalOverride >= 0)
        {
            return signalOverride;
        }
        else if (LocationGameEntity.IsLocationLoaded == false)
        {
            return 1;
        }
        else
        {
            float signalStrength = 0;

            if (useCustomSignalStrengths)
            {
                switch (signal)
                {
                    case SignalTypes.Data:
                        signalStrength = customDataSignalStrength;
                        break;

                    case SignalTypes.Audio:
                        signalStrength = customAudioSignalStrength;
                        break;

                    case SignalTypes.Video:
                        signalStrength = customVideoSignalStrength;
                        break;
                }
            }
            else
            {
                signalStrength = signalStrengths[signal];
            }

            if (boostedSignal == signal)
            {
                // The boost is capped at 1, so a stored 0.8 with the full 0.35 boost reads as 1.
                signalStrength = Mathf.Min(1, signalStrength + currentBoostModifier);
            }
            return signalStrength;
        }
    }

    /// <summary>
    /// The override is checked before SignalStrength runs, so it is returned even while glitching
    /// is disabled.
    /// </summary>
    public static float GetSignalStrength(SignalTypes signal)
    {
        if (Instance.signalOverride >= 0f)
        {
            return Instance.signalOverride;
        }

        return Instance.SignalStrength(signal);
    }

    /// <summary>
    /// Order matters here: death and blocking activities refuse orders even when glitching is
    /// disabled. For example, audio at 0.3 with the full 0.35 audio boost gives 0.65, which passes
    /// the 0.4 threshold.
    /// </summary>
    public static bool CanDeadnautReceiveOrders(DeadnautAgentGameEntity deadnaut)
    {
        if (deadnaut == null || deadnaut.IsDead == true)
        {
            return false;
        }

        // Can't take orders while selectively deaf
        if (deadnaut.Activities != null && deadnaut.Activities.IsPerformingActivity<FlawSelectiveDeafnessActivity>() == true)
        {
            return false;
        }

        // Can't take orders if being dragged around
        if (deadnaut.Activities != null && deadnaut.Activities.IsPerformingActivity<TargetOfDragActivity>() == true)
        {
            return false;
        }

        if (DisableGlitching == true)
        {
            return true;
        }

        float signal = GetSignalStrengthForDeadnaut(deadnaut, SignalTypes.Audio, true);

        return signal >= IgnoreOrdersSignalThreshold;
    }

    /// <summary>
    /// Only the shared stored value for the signal changes. A signal already at or below the floor
    /// is left untouched, so the floor never raises it. Example: 0.6 dampened by 1 with a floor of
    /// 0.5 becomes 0.4, then is lifted to 0.5.
    /// </summary>
    public static void DampenSignalFromDeadnaut(DeadnautAgentGameEntity deadnaut, SignalTypes signal, float amount, float minSignalStrength = 0)
    {
        if (DisableGlitching == true)
        {
            return;
        }

        float newSignal = Instance.signalStrengths[signal];

        if (newSignal <= minSignalStrength)
        {
            return;
        }

        newSignal = Mathf.Clamp01(newSignal - amount / signalDampenDivider);

        if (newSignal < minSignalStrength)
        {
            newSignal = minSignalStrength;
        }

        Instance.signalStrengths[signal] = newSignal;
    }

    /// <summary>
    /// Lowers all three stored signals by amount/5 with no floor, clamped to 0..1.
    /// </summary>
    public static void DampenSignalFromDeadnaut(DeadnautAgentGameEntity deadnaut, float amount)
    {
        if (DisableGlitching == true)
        {
            return;
        }

        for (int i = 0; i < Instance.signalStrengths.Count; i++)
        {
            SignalTypes signal = (SignalTypes)i;

            float newSignal = Instance.signalStrengths[signal];

            Instance.signalStrengths[signal] = Mathf.Clamp01(newSignal - amount / signalDampenDivider);
        }
    }

    /// <summary>
    /// Unlike the deadnaut overloads, the amount is not divided. Negative amounts count as 0, so
    /// this can only lower a signal.
    /// </summary>
    public static void DampenSignal(SignalTypes signal, float amount)
    {
        if (DisableGlitching == true)
        {
            return;
        }

        float currentSignal = Instance.signalStrengths[signal];

        Instance.signalStrengths[signal] = Mathf.Clamp01(currentSignal - Mathf.Max(0, amount));
    }

    /// <summary>
    /// Custom values are returned without the boost. The stored value plus boost is not capped
    /// here, so 0.9 with the full boost gives 1.25. Unlike SignalStrength, this does not check
    /// whether a location is loaded.
    /// </summary>
    public static float GetSignalStrengthForDeadnaut(DeadnautAgentGameEntity deadnaut, SignalTypes signal, bool includeBoost)
    {
        if (DisableGlitching == true)
        {
            return 1;
        }
        else if (Instance.signalOverride >= 0)
        {
            return Instance.signalOverride;
        }
        else if (Instance.useCustomSignalStrengths)
        {
            switch (signal)
            {
                case SignalTypes.Data:
                    return Instance.customDataSignalStrength;

                case SignalTypes.Audio:
                    return Instance.customAudioSignalStrength;

                case SignalTypes.Video:
                    return Instance.customVideoSignalStrength;

                default:
                    break;
            }
        }

        float signalBoost = 0;

        if (includeBoost && Instance.boostedSignal == signal)
        {
            signalBoost = instance.currentBoostModifier;
        }

        return Instance.signalStrengths[signal] + signalBoost;
    }

    /// <summary>
    /// Each call is an independent roll, and a successful roll adds one to the single deadnaut's
    /// MAJOR_GLITCHES stat.
    /// </summary>
    private bool CheckForSpikeGlitch(SignalTypes signal)
    {
        if (DisableGlitching == true)
        {
            return false;
        }

        const float minRequiredChanceAt100PercentSignal = 0.5f;
        const float maxSpikeChanceAt0PercentSignal = 0.45f; // Makes it possible to have a 0 percent chance of spike at 45% signal strength

        float signalStrength = SignalStrength(signal);

        // Don't glitch at high signal
        if (signalStrength >= maxSpikeChanceAt0PercentSignal)
        {
            return false;
        }

        // Chance to glitch is 50% at 0% signal strength, decreasing to 0% at max signal threshold
        float percentForChanceToGlitch = Mathf.Lerp(minRequiredChanceAt100PercentSignal, 0, signalStrength / maxSpikeChanceAt0PercentSignal);

        if (Random.Range(0f, 1f) <= percentForChanceToGlitch)
        {
            DeadnautAgentGameEntity deadnaut = EntityManager.GetSingleEntityOfType<DeadnautAgentGameEntity>();

            if (!deadnaut.IsNullOrDestroyed())
            {
                DomainGameEntity currentDomain = DomainGameEntity.CurrentDomain;

                // We might not always have a current domain (i.e. loading wireless challenges)
                if (currentDomain != null)
                {
                    currentDomain.KnowledgeManager.StatTracker.AddToStat(deadnaut.GetGameModel<AgentGameModel>(), StatTracker.Stats.MAJOR_GLITCHES, 1);
                }
            }

            return true;
        }

        return false;
    }

    private IEnumerator UpdateStaticAudio()
    {
        float volume = 0;
        float targetVolume = 0;
        float volumeVelocity = 0;

        const float staticThreshold = 0.9f;

        var wfs = new WaitForSeconds(0.05f);

        staticAudioSource.volume = 0;
        staticAudioSource.loop = true;
        staticAudioSource.Play();

        while (true)
        {
            // The three strengths are averaged. Above 0.9 the static target is silence.
            float totalSignal = (SignalStrength(SignalTypes.Audio) + SignalStrength(SignalTypes.Data) + SignalStrength(SignalTypes.Video)) / 3;

            if (!LocationGameEntity.IsLocationLoaded || totalSignal > staticThreshold)
            {
                targetVolume = 0;
            }
            else
            {
                // Make when it's there approach 110% max. Makes mute at zero boundary a bit more smooth
                targetVolume = Mathf.Lerp(1, 0, totalSignal / staticThreshold) * 1.1f;
            }

            // SmoothDamp with a 0.5 smooth time eases toward the target rather than jumping, and
            // volumeVelocity carries between passes.
            volume = Mathf.SmoothDamp(volume, targetVolume, ref volumeVelocity, 0.5f);
            staticAudioSource.volume = volume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;

            yield return wfs;
        }
    }

    /// <summary>
    /// Each pass, every 0.1 seconds, adds 0.25 times the current Time.deltaTime to each stored
    /// signal, capped at 1.
    /// </summary>
    private IEnumerator UpdateDeadnautSignals()
    {
        var wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            for (int i = 0; i < Instance.signalStrengths.Count; i++)
            {
                SignalTypes signal = (SignalTypes)i;

                float currentSignal = Instance.signalStrengths[signal];

                Instance.signalStrengths[signal] = Mathf.Min(1, currentSignal + deadnautSignalRegenRate * Time.deltaTime);
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Once a second, each valid object that can spike rolls separately for each of the three
    /// signals. With many objects, more stat increments and spikes can occur per second.
    /// </summary>
    private IEnumerator UpdateSpikeSignals()
    {
        var wfs = new WaitForSeconds(1);

        while (true)
        {
            if (!enableSpikes || DisableGlitching)
            {
                yield return wfs;
                continue;
            }

            foreach (var glitch in glitchableObjects)
            {
                if (glitch.IsValid && glitch.CanSpike)
                {
                    if (CheckForSpikeGlitch(SignalTypes.Audio))
                    {
                        glitch.DoGlitchSpike(SignalTypes.Audio);
                    }

                    if (CheckForSpikeGlitch(SignalTypes.Data))
                    {
                        glitch.DoGlitchSpike(SignalTypes.Data);
                    }

                    if (CheckForSpikeGlitch(SignalTypes.Video))
                    {
                        glitch.DoGlitchSpike(SignalTypes.Video);
                    }
                }
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Every 0.1 seconds, each valid object receives the current strength of all three signals as
    /// its passive target.
    /// </summary>
    private IEnumerator UpdateSignals()
    {
        var wfs = new WaitForSeconds(0.1f);
        var toRemove = new List<IGlitchableObject>(64);

        while (true)
        {
            foreach (var glitch in glitchableObjects)
            {
                if (!glitch.IsValid)
                {
                    // Invalid objects are collected and removed after the loop, because removing
                    // from a HashSet while enumerating it throws.
                    toRemove.Add(glitch);
                }
                else
                {
                    glitch.UpdatePassiveSignalStrengthTarget(SignalTypes.Audio, SignalStrength(SignalTypes.Audio));
                    glitch.UpdatePassiveSignalStrengthTarget(SignalTypes.Video, SignalStrength(SignalTypes.Video));
                    glitch.UpdatePassiveSignalStrengthTarget(SignalTypes.Data, SignalStrength(SignalTypes.Data));
                }
            }

            if (toRemove.Count > 0)
            {
                for (int i = 0; i < toRemove.Count; i++)
                {
                    glitchableObjects.Remove(toRemove[i]);
                }

                toRemove.Clear();
            }

            if (currentBoostModifier != maximumBoostModifier)
            {
                // The boost grows by 0.5 times TimeManager.DeltaTime per pass until it reaches the
                // maximum.
                currentBoostModifier = Mathf.Min(maximumBoostModifier, currentBoostModifier + boostModifierUpdateRate * TimeManager.DeltaTime);
            }

            yield return wfs;
        }
    }

    public static void RegisterGlitchableObject(IGlitchableObject glitchableObject)
    {
        Instance.glitchableObjects.Add(glitchableObject);
    }

    public enum SignalTypes
    {
        Audio,
        Data,
        Video
    }

    /// <summary>
    /// UpdateSignals drops objects once IsValid is false. Spikes also require CanSpike.
    /// </summary>
    public interface IGlitchableObject
    {
        void UpdatePassiveSignalStrengthTarget(SignalTypes signal, float strength);
        void DoGlitchSpike(SignalTypes signal);

        bool IsValid { get; }
        bool CanSpike { get; }
    }
}
