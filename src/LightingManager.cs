/*
 * Drives the scene's Unity lights in three ways: it picks one of four main-light variants for
 * shadow quality, switches lights on or off instantly for each lighting setup, and animates
 * intensities during game-state transitions. Start records the startup intensity of each
 * serialized Light, and fade-ins later restore that level. FadeInLight and FadeOutLight write a
 * target and speed per light into shared dictionaries and start at most one LightAnimator
 * coroutine per light, which reads them every frame. A transition maps the exact from/to state
 * types to a "from" coroutine and a "to" coroutine, which TransitionLights runs one after the
 * other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static members reach all state through Instance. The fades index dictionaries that only Start
/// fills, so Start must have run before any transition or fade.
/// </summary>
public class LightingManager : Singleton<LightingManager>
{
    // The main scene light.
    // We have four different versions, & we rotate between which one is enabled
    // to save performance by dynamically adjusting the shadow quality atlas size
    [SerializeField] Light MainLight;
    /// <summary>
    /// Start registers each variant as its own key. After SetShadowQuality repoints MainLight, the
    /// fades therefore still find an original intensity for whichever variant is current.
    /// </summary>
    [SerializeField] Light MainLightLowQuality;
    [SerializeField] Light MainLightMediumQuality;
    [SerializeField] Light MainLightHighQuality;
    [SerializeField] Light MainLightVeryHighQuality;

    // The subtle ambient-occlusion light
    [SerializeField] Light MainLightAmbience;

    // The extremely bright spotlight on characters in the main menu & options menu
    [SerializeField] Light MainSpotlight;

    // The hologram lights in the menu areas
    [SerializeField] Light CharacterHologramLight;
    [SerializeField] Light OptionsHologramLight;
    [SerializeField] Light MainMenuHologramLight;

    // Helper array for the lights
    Light[] lights = null;
    /// <summary>
    /// Built on first access and then cached. MainLight itself is not listed, but SetShadowQuality
    /// points it at one of these four.
    /// </summary>
    Light[] allLights
    {
        get
        {
            if (lights == null)
                lights = new Light[] { MainLightLowQuality, MainLightMediumQuality, MainLightHighQuality, MainLightVeryHighQuality };
            return lights;
        }
    }

    public enum ShadowQualityLevels 
    { 
        Disabled, Low, Medium, High, VeryHigh 
    };
    /// <summary>
    /// Holds only the level last passed to SetShadowQuality. Nothing in this class applies the
    /// initial Medium to the lights.
    /// </summary>
    ShadowQualityLevels shadowQualityLevel = ShadowQualityLevels.Medium;

    // The different lighting setups we have
    public enum LightingSetups
    {
        /// <summary>
        /// SetLightingSetup switches between these instantly, with no fading.
        /// </summary>
        MainMenu, CharacterGeneration, OptionsMenu, InGame
    };

    // Original light intensities - for restoring
    Dictionary<Light, float> originalLightIntensities = new Dictionary<Light, float>();

    // The intensity each light is transitioning towards
    Dictionary<Light, float> targetLightIntensity = new Dictionary<Light, float>();

    // The speed each light is transitioning towards its target
    Dictionary<Light, float> lightAnimationSpeed = new Dictionary<Light, float>();

    // Whether we're currently animating a target value
    Dictionary<Light, bool> isLightAnimating = new Dictionary<Light, bool>();

    // Are any of the lights we're keeping track of currently animating?
    bool AreLightsAnimating()
    {
        // Returns true if any registered light has an animator running, including fades started
        // outside the current transition. The phase coroutines therefore wait for every fade in
        // progress.
        foreach (var pair in isLightAnimating)
            if (pair.Value)
                return true;
        return false;
    }
    bool AreLightsAnimating(params Light[] lights)
    {
        // Indexes the dictionary directly, so a light that Start did not register throws
        // KeyNotFoundException.
        for (int i = 0; i < lights.Length; i++)
            if (isLightAnimating[lights[i]])
                return true;

        return false;
    }

    /// <summary>
    /// For each instance field typed Light and marked [SerializeField], records its startup
    /// intensity as the level fades restore to, plus an idle animating flag.
    /// </summary>
    void Start()
    {
        // Setup using reflection - to avoid the Start() method of derived classes from screwing with things
        System.Reflection.FieldInfo[] fields = GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        foreach (var field in fields)
        {
            if (field.FieldType != typeof(Light) || field.FieldType.IsArray)
                continue;

            var attributes = field.GetCustomAttributes(typeof(SerializeField), true);
            if (attributes.Length == 0)
                continue;

            // Relies on every such field being assigned in the inspector, since its intensity is
            // read straight away.
            Light light = field.GetValue(this) as Light;
            // ContainsKey stops a second field holding the same Light from making Add throw on a
            // duplicate key. Both fields would read the same object anyway.
            if (!originalLightIntensities.ContainsKey(light))
                originalLightIntensities.Add(light, light.intensity);

            if (!isLightAnimating.ContainsKey(light))
                isLightAnimating.Add(light, false);
        }
    }

    /// <summary>
    /// Each level first disables all four variants and then repoints MainLight. Intensity is not
    /// carried over, so the newly chosen variant keeps whatever intensity it already had.
    /// </summary>
    public static void SetShadowQuality(ShadowQualityLevels level)
    {
        // This flag is copied onto the new MainLight at the end. For example, a change made in a
        // menu, where the main light is off, leaves the new variant off too.
        bool wasEnabled = Instance.MainLight.enabled;

        switch (level)
        {
            // Disabled does not switch the light off. It reuses the low-quality light with shadows
            // off and zero cascades.
            case ShadowQualityLevels.Disabled:
                Instance.allLights.ForEach(x => { x.enabled = false; });
                Instance.MainLight = Instance.MainLightLowQuality;
                QualitySettings.shadowCascades = 0;
                Instance.MainLight.shadows = LightShadows.None;
                break;
            case ShadowQualityLevels.Low:
                Instance.allLights.ForEach(x => { x.enabled = false; });
                Instance.MainLight = Instance.MainLightLowQuality;
                QualitySettings.shadowCascades = 2;
                Instance.MainLight.shadows = LightShadows.Hard;
                break;
            case ShadowQualityLevels.Medium:
                Instance.allLights.ForEach(x => { x.enabled = false; });
                Instance.MainLight = Instance.MainLightMediumQuality;
                QualitySettings.shadowCascades = 2;
                Instance.MainLight.shadows = LightShadows.Hard;
                break;
            case ShadowQualityLevels.High:
                Instance.allLights.ForEach(x => { x.enabled = false; });
                Instance.MainLight = Instance.MainLightHighQuality;
                QualitySettings.shadowCascades = 2;
                Instance.MainLight.shadows = LightShadows.Hard;
                break;
            case ShadowQualityLevels.VeryHigh:
                Instance.allLights.ForEach(x => { x.enabled = false; });
                Instance.MainLight = Instance.MainLightVeryHighQuality;
                // Only VeryHigh uses four cascades. Low, Medium and High share two cascades and
                // differ only in which variant is chosen.
                QualitySettings.shadowCascades = 4;
                Instance.MainLight.shadows = LightShadows.Hard;
                break;
        }

        Instance.MainLight.enabled = wasEnabled;

        Instance.shadowQualityLevel = level;
    }

    /// <summary>
    /// Returns the last level passed to SetShadowQuality, or Medium if none has been passed.
    /// </summary>
    public static ShadowQualityLevels GetShadowQuality()
    {
        return Instance.shadowQualityLevel;
    }

    /// <summary>
    /// Toggles enabled flags immediately and leaves intensities alone. A light that LightAnimator
    /// faded to zero therefore comes back enabled but dark. Each menu setup lights only its own
    /// hologram, while InGame lights the main light, spotlight and ambience and turns every
    /// hologram off.
    /// </summary>
    public static void SetLightingSetup(LightingSetups setup)
    {
        switch(setup)
        {
            case LightingSetups.MainMenu:
                Instance.MainLight.enabled = false;
                Instance.MainLightAmbience.enabled = false;
                Instance.MainSpotlight.enabled = false;
                Instance.CharacterHologramLight.enabled = false;
                Instance.OptionsHologramLight.enabled = false;
                Instance.MainMenuHologramLight.enabled = true;
                break;
            case LightingSetups.CharacterGeneration:
                Instance.MainLight.enabled = false;
                Instance.MainLightAmbience.enabled = false;
                Instance.MainSpotlight.enabled = false;
                Instance.MainMenuHologramLight.enabled = false;
                Instance.OptionsHologramLight.enabled = false;
                Instance.CharacterHologramLight.enabled = true;
                break;
            case LightingSetups.OptionsMenu:
                Instance.MainLight.enabled = false;
                Instance.MainLightAmbience.enabled = false;
                Instance.MainSpotlight.enabled = false;
                Instance.MainMenuHologramLight.enabled = false;
                Instance.CharacterHologramLight.enabled = false;
                Instance.OptionsHologramLight.enabled = true;
                break;
            case LightingSetups.InGame:
                Instance.MainMenuHologramLight.enabled = false;
                Instance.CharacterHologramLight.enabled = false;
                Instance.OptionsHologramLight.enabled = false;
                Instance.MainLight.enabled = true;
                Instance.MainSpotlight.enabled = true;
                Instance.MainLightAmbience.enabled = true;
                break;
        }
    }

    /// <summary>
    /// Uses the compile-time type arguments, so T and X must be the exact state classes the
    /// dispatcher compares against.
    /// </summary>
    public static void TransitionBetweenGameStates<T, X>()
        where T : GameState
		where X : GameState
    {
        System.Type fromState = typeof(T);
        System.Type toState = typeof(X);

        TransitionBetweenGameStates(fromState, toState);
    }

    /// <summary>
    /// Uses each object's runtime type. Because the dispatcher compares types with ==, an instance
    /// of a subclass of a listed state matches no branch and produces no transition.
    /// </summary>
    public static void TransitionBetweenGameStates(GameState fromState, GameState toState)
    {
        System.Type fromStateType = fromState.GetType();
        System.Type toStateType = toState.GetType();
        TransitionBetweenGameStates(fromStateType, toStateType);
    }

	public static void TransitionBetweenGameStates(System.Type fromState, System.Type toState)
	{
		// A call made while a transition is running is dropped, not queued.
		if (IsTransitioning)
			return;
		
		// Calling the From/To methods only creates iterator objects. Their bodies do not run until
		// they are started, so returning early below leaves every light unchanged.
		IEnumerator from = null;
		IEnumerator to = null;

        if (fromState == typeof(MainMenuGameState))
        {
            from = Instance.FromMainMenu();
        }
        else if (fromState == typeof(UniverseGameState))
        {
            // UniverseGameState shares the main-menu exit, which fades out the main-menu hologram.
            from = Instance.FromMainMenu();
        }
        else if (fromState == typeof(MidMissionGameState))
        {
            from = Instance.FromMidMissionGameState();
        }
        else if (fromState == typeof(OptionsMenuGameState))
        {
            from = Instance.FromOptionsMenu();
        }
        else if (fromState == typeof(EscapeMenuGameState))
        {
            from = Instance.FromEscapeMenu();
        }
        else if (fromState == typeof(MapGameState))
        {
            from = Instance.FromMapGameState();
        }
        else if (fromState == typeof(StartupGameState))
        {
            from = Instance.FromStartup();
        }
        else if (fromState == typeof(CharacterGenerationGameState))
        {
            from = Instance.FromCharacterGenScreen();
        }
        else if (fromState == typeof(GameWinGameState))
        {
            from = Instance.FromGameWin();
        }

        if (toState == typeof(MidMissionGameState))
        {
            to = Instance.ToMidMissionGameState();
        }
        else if (toState == typeof(EscapeMenuGameState))
        {
            to = Instance.ToEscapeMenu();
        }
        else if (toState == typeof(OptionsMenuGameState))
        {
            to = Instance.ToOptionsMenu();
        }
        else if (toState == typeof(MapGameState))
        {
            to = Instance.ToMapGameState();
        }
		else if (toState == typeof(MainMenuGameState))
		{
			to = Instance.ToMainMenu();
        }
        else if (toState == typeof(CharacterGenerationGameState))
        {
            to = Instance.ToCharacterGenScreen();
        }
        else if (toState == typeof(GameOverGameState))
        {
            to = Instance.ToGameOver();
        }
        else if (toState == typeof(GameWinGameState))
        {
            to = Instance.ToGameWin();
        }

		// Both ends must be recognised. For example, going from StartupGameState to
		// UniverseGameState has no "to" branch, so the lights stay as they are.
		if (from == null || to == null)
            return;

        Instance.StartCoroutine(Instance.TransitionLights(from, to));
	}

	/// <summary>
	/// Runs the "from" phase to completion before starting the "to" phase. The phases only start
	/// fades and report back through transitionComplete.
	/// </summary>
	IEnumerator TransitionLights(IEnumerator from, IEnumerator to)
	{
		// Set before anything yields, so a second call made in the same frame already sees
		// IsTransitioning.
		isTransitioning = true;

		// The registered predicate becomes true once this coroutine clears isTransitioning at the
		// end.
		TransitionManager.AddRunningTransitionEffect("lights", delegate(){ return !IsTransitioning; });

		// transitionComplete is the only handshake between this loop and each phase: it is reset
		// before a phase starts, set by the phase as its last step, and polled here once per
		// frame. Sharing one flag works only because the IsTransitioning guard allows a single
		// transition at a time.
		transitionComplete = false;
		StartCoroutine(from);
		// If a phase never sets the flag, this loop never ends and IsTransitioning stays true, so
		// every later transition request is ignored.
		while (!transitionComplete)
			yield return null;
		
		transitionComplete = false;
		StartCoroutine(to);
		while (!transitionComplete)
			yield return null;

		isTransitioning = false;
	}

    // These utility coroutines trigger the object to become animated to a non-zero value, or to zero (which turns them off)
    void FadeOutLight(Light light, float speed, float min = 0.0f)
    {
        // No point going further...
        if (light.intensity == min)
            return;

        // The early return above comes before this write. A light whose intensity already equals
        // min therefore keeps whatever target a running animator holds. Otherwise the target and
        // speed are written first, so an animator that is already running picks them up on its
        // next frame.
        targetLightIntensity[light] = min;
        lightAnimationSpeed[light] = speed;

        // Already running? Don't trigger a new one
        if (isLightAnimating[light])
            return;

        // The flag is raised before the coroutine starts, which keeps it to one animator per
        // light. LightAnimator clears the flag when it finishes.
        isLightAnimating[light] = true;
        StartCoroutine(LightAnimator(light));
    }

    void FadeInLight(Light light, float speed)
    {
        // Throws KeyNotFoundException for any light that Start did not register.
        float originalLightIntensity = originalLightIntensities[light];

        // No point going further...
        if (light.intensity == originalLightIntensity && light.enabled)
            return;

        // Original is above 0 (zero means off)
        targetLightIntensity[light] = originalLightIntensities[light];
        lightAnimationSpeed[light] = speed;

        // Already running? Don't trigger a new one
        if (isLightAnimating[light])
            return;

        // A light is enabled only when a new animator starts; a call that merely retargets a
        // running animator leaves the enabled flag as it is. A disabled light already at its
        // original intensity switches on at once, because the animator finds no difference and
        // exits on its first pass.
        light.enabled = true;
        isLightAnimating[light] = true;
        StartCoroutine(LightAnimator(light));
    }

    // Object animator loop - animates light(s) to maintain their targets
    IEnumerator LightAnimator(Light light)
    {
        // Reads target and speed afresh every frame, with speed in intensity units per second.
        // MoveTowards never overshoots, so the exact equality check ends the loop. Example: at
        // speed 10, going from 0 to 2 at 60 fps moves about 0.167 per frame and arrives in 12
        // frames, about 0.2 s.
        while (true)
        {
            float currentIntensity = light.intensity;
            float targetIntensity = targetLightIntensity[light];

            if (currentIntensity == targetIntensity)
                break;

            float speed = lightAnimationSpeed[light];
            light.intensity = Mathf.MoveTowards(currentIntensity, targetIntensity, Time.deltaTime * speed);
            yield return null;
        }

        // Disable lights that have faded out
        if (light.intensity == 0)
            light.enabled = false;

        // Checks intensity rather than target, so a fade to a nonzero min (as in ToGameWin) leaves
        // the light enabled. Clearing the flag lets AreLightsAnimating return false, which
        // releases the waiting phase.
        isLightAnimating[light] = false;
    }

    bool transitionComplete = false;
	/// <summary>
	/// Static so that the guard in the static dispatcher can read it directly.
	/// </summary>
	static bool isTransitioning = false;
	
	public static bool IsTransitioning
	{
		get
		{
			return isTransitioning;
		}
	}

    /// <summary>
    /// Fades out the main-menu hologram that ToEscapeMenu faded in, then polls every 0.1 s until no
    /// registered light is animating.
    /// </summary>
    IEnumerator FromEscapeMenu()
    {
        // Fade out the main menu light
        FadeOutLight(Instance.MainMenuHologramLight, hologramLightSpeed, 0);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
        yield return null;
    }

    /// <summary>
    /// Leaving mid-mission changes no light, and the "to" phase does all the work. The flag is set
    /// before the first yield, so this phase completes in the frame it starts.
    /// </summary>
    IEnumerator FromMidMissionGameState()
    {
        transitionComplete = true;
        yield return null;
    }

    IEnumerator FromMapGameState()
    {
        transitionComplete = true;
        yield return null;
    }

    IEnumerator FromStartup()
    {
        transitionComplete = true;
        yield return null;
    }

    /// <summary>
    /// Speed for hologram fades, in intensity per second. For example, a hologram at intensity 2
    /// fades fully in 0.2 s.
    /// </summary>
    const float hologramLightSpeed = 10.0f;
    IEnumerator FromMainMenu()
    {
        // Fade out the main menu light
        FadeOutLight(Instance.MainMenuHologramLight, hologramLightSpeed, 0);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    IEnumerator FromOptionsMenu()
    {
        // Fade out the options light
        FadeOutLight(Instance.OptionsHologramLight, hologramLightSpeed, 0);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    IEnumerator FromCharacterGenScreen()
    {
        // Fade out the main character generation light
        FadeOutLight(Instance.CharacterHologramLight, hologramLightSpeed, 0);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    /// <summary>
    /// Undoes ToGameWin's dimming by fading the main light and ambience to zero at 1 per second
    /// from wherever they were left. It also drops the spotlight and brings the main-menu hologram
    /// back.
    /// </summary>
    IEnumerator FromGameWin()
    {
        FadeOutLight(Instance.MainLight, 1, 0);
        FadeOutLight(Instance.MainLightAmbience, 1, 0);
        // With no min given, the spotlight still fades to zero. Speed 100 makes this almost
        // instant: an intensity of 8 is gone in 0.08 s.
        FadeOutLight(Instance.MainSpotlight, 100);
        FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    /// <summary>
    /// Brings the main light, spotlight and ambience back to their startup intensities at 4 per
    /// second.
    /// </summary>
    IEnumerator ToMapGameState()
    {
        FadeInLight(Instance.MainLight, 4);
        FadeInLight(Instance.MainSpotlight, 4);
        FadeInLight(Instance.MainLightAmbience, 4);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    IEnumerator ToMainMenu()
    {
        FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    IEnumerator ToEscapeMenu()
    {
        FadeOutLight(Instance.MainLight, 4, 0);
        FadeOutLight(Instance.MainLightAmbience, 4, 0);
        FadeOutLight(Instance.MainSpotlight, 100);
        FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    /// <summary>
    /// During cinematics every light fades at 1 per second, and the hologram begins half a second
    /// later. Otherwise the scene lights drop at 4 per second, the spotlight almost instantly, and
    /// the hologram fades in at once.
    /// </summary>
    IEnumerator ToGameOver()
    {
        if (SimpleSmoothMouseLook.DoingCinematics)
        {
            FadeOutLight(Instance.MainLight, 1, 0);
            FadeOutLight(Instance.MainLightAmbience, 1, 0);
            FadeOutLight(Instance.MainSpotlight, 1, 0);
            // This delay means the hologram starts only after the scene lights have begun dimming.
            yield return new WaitForSeconds(0.5f);
            FadeInLight(Instance.MainMenuHologramLight, 1);
        }
        else
        {
            FadeOutLight(Instance.MainLight, 4, 0);
            FadeOutLight(Instance.MainLightAmbience, 4, 0);
            FadeOutLight(Instance.MainSpotlight, 100);
            FadeInLight(Instance.MainMenuHologramLight, hologramLightSpeed);
        }

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    /// <summary>
    /// Dims the main light and ambience to 20% of their current intensity, not their original, and
    /// does so slowly. An intensity of 1 falls to 0.2, covering 0.8 at 0.2 per second, which takes
    /// 4 s.
    /// </summary>
    IEnumerator ToGameWin()
    {
        FadeOutLight(Instance.MainLight, 0.2f, Instance.MainLight.intensity * 0.2f);
        FadeOutLight(Instance.MainLightAmbience, 0.2f, Instance.MainLightAmbience.intensity * 0.2f);
        FadeOutLight(Instance.MainSpotlight, 100);
        FadeInLight(Instance.MainMenuHologramLight, 1);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    IEnumerator ToOptionsMenu()
    {
        FadeInLight(Instance.OptionsHologramLight, hologramLightSpeed);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    IEnumerator ToCharacterGenScreen()
    {
        FadeInLight(Instance.CharacterHologramLight, hologramLightSpeed);

        while (AreLightsAnimating())
            yield return new WaitForSeconds(0.1f);

        transitionComplete = true;
    }

    /// <summary>
    /// A normal entry fades the three scene lights back in at 4 per second and asks the camera to
    /// undo blur and saturation. The introduction instead plays a flicker that this method drives
    /// directly.
    /// </summary>
    IEnumerator ToMidMissionGameState()
    {
        if (!MidMissionGameState.DoingIntroduction)
        {
            FadeInLight(Instance.MainLight, 4);
            FadeInLight(Instance.MainLightAmbience, 4);
            FadeInLight(Instance.MainSpotlight, 4);
            CameraManager.UndoBlurAndSaturationEffect(5);

            while (AreLightsAnimating())
                yield return new WaitForSeconds(0.1f);
        }
        else
        {
            // Looks up the originals for the current MainLight variant, which Start registered
            // along with the other variants.
            float mainLightIntensity = originalLightIntensities[Instance.MainLight];
            float mainSpotlightIntensity = originalLightIntensities[Instance.MainSpotlight];
            // Sets intensities directly, bypassing LightAnimator, so AreLightsAnimating does not
            // see these lights. The loop below is the only wait for them.
            Instance.MainLight.intensity = 0;
            Instance.MainSpotlight.intensity = 0;
            Instance.MainLightAmbience.intensity = 0;
            Instance.MainLight.enabled = true;
            Instance.MainSpotlight.enabled = true;
            Instance.MainLightAmbience.enabled = true;

            // The main light steps through 45%, 10%, 85%, 65% and then 100% of its original, each
            // at the matching speed times 0.5 per second. With an original of 1: 0→0.45 takes 0.9
            // s, →0.1 takes 0.35 s, →0.85 takes 0.6 s, →0.65 takes 0.4 s and →1 takes about 0.23
            // s, roughly 2.5 s in all.
            float[] mainLightTargets = new float[]
            {
                mainLightIntensity   * 0.45f,
                mainLightIntensity   * 0.1f,
                mainLightIntensity   * 0.85f,
                mainLightIntensity   * 0.65f,
                mainLightIntensity
            };

            float[] mainLightTargetSpeeds = new float[]
            {
                1,
                2,
                2.5f,
                1,
                3
            };

            // The first target is loaded here, so the index starts at 1 and points at the next
            // step.
            float lightTarget = mainLightTargets[0];
            float lightSpeed = mainLightTargetSpeeds[0];
            int lightTargetsIndex = 1;
            float worldCamSaturation = 0;
            float worldCamBlur = 0;
            // Blur and saturation start from the camera's current values.
            CameraManager.GetWorldCameraBlurAndSaturation(out worldCamBlur, out worldCamSaturation);

            while (true)
            {
                Instance.MainLight.intensity = Mathf.MoveTowards(Instance.MainLight.intensity, lightTarget, lightSpeed * Time.deltaTime * 0.5f);
                // The spotlight rises at 0.5 per second regardless of the main light's steps. A
                // bright spotlight can therefore outlast the flicker: an original of 4 needs 8 s.
                Instance.MainSpotlight.intensity = Mathf.MoveTowards(Instance.MainSpotlight.intensity, mainSpotlightIntensity, 1 * Time.deltaTime * 0.5f);
                // Ambience follows the main light in proportion, so it sits at 10% of its own
                // original while the main light is at 10%. Lerp clamps the fraction to the range 0
                // to 1.
                Instance.MainLightAmbience.intensity = Mathf.Lerp(0, originalLightIntensities[Instance.MainLightAmbience], Instance.MainLight.intensity / mainLightIntensity);

                worldCamBlur = Mathf.MoveTowards(worldCamBlur, 0, 1 * Time.deltaTime);
                worldCamSaturation = Mathf.MoveTowards(worldCamSaturation, 1, 1 * Time.deltaTime);

                // While a popup state is active the camera is left alone, but the local blur and
                // saturation values keep moving.
                if (!GameStateManager.IsGameStateActive<PopupGameState>())
                    CameraManager.SetWorldCameraBlurAndSaturation(worldCamBlur, worldCamSaturation);

                // Exact equality works here because MoveTowards lands exactly on its target.
                if (Instance.MainLight.intensity == lightTarget)
                {
                    if (lightTargetsIndex < mainLightTargets.Length)
                    {
                        lightTarget = mainLightTargets[lightTargetsIndex];
                        lightSpeed = mainLightTargetSpeeds[lightTargetsIndex];
                        lightTargetsIndex++;
                    }
                    else if (worldCamBlur == 0 && worldCamSaturation == 1 && Instance.MainSpotlight.intensity == mainSpotlightIntensity)
                    {
                        // Finishing requires the last step to be reached and blur, saturation and
                        // spotlight all to have settled. The effect is then switched off unless a
                        // popup is active.
                        if (!GameStateManager.IsGameStateActive<PopupGameState>())
                            CameraManager.ToggleWorldCameraBlurAndSaturation(false);
                        break;
                    }
                }

                yield return null;
            }
        }

        // Both branches end here, so completion is flagged only after the chosen path has settled.
        transitionComplete = true;
    }
}
