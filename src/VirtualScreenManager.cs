/*
 * Sets up a virtual screen. The game and UI cameras get a fixed aspect ratio, a screen mesh is
 * scaled to that ratio, and a render texture is handed, with an instanced effects material, to a
 * VisualEffectsController on the effects camera. Setup waits for CameraManager's
 * post-initialisation event. After that, coroutines drive the material every 0.07 seconds with
 * random offsets, noise and distortion, decay glitch spikes each frame, and on horror missions
 * briefly swap the screen source for a horror image. GlitchManager feeds in video signal strength
 * and spikes through the IGlitchableObject members.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class VirtualScreenManager : Singleton<VirtualScreenManager>, GlitchManager.IGlitchableObject {
	[SerializeField] private float virtualScreenWidth = 32.0f;
	[SerializeField] private bool disableVisualEffects = false;

	[SerializeField] private Material visualEffectsMaterial;
	[SerializeField] private Material virtualScreenMaterial;
	[SerializeField] private Camera visualEffectsCamera;
	[SerializeField] private GameObject virtualScreenGameObject;

	private float currentAspectRatio = 0f;
	/// <summary>
	/// Both arrays are indexed by the AspectRatios value, so their order must match the enum. For
	/// Aspect16x9, the reverse value 0.5625 makes a 32-unit-wide screen 18 units tall.
	/// </summary>
	private float[] aspectRatioValues = new float[] { (16f/9f), (16f/10f), (4f/3f), (1f/1f) };
	private float reverseAspectRatio = 0f;
	private float[] reverseAspectRatioValues = new float[] { (9f/16f), (10f/16f), (3f/4f), (1f/1f) };

	private enum AspectRatios {
		Aspect16x9,
		Aspect16x10,
		Aspect4x3,
		Aspect1x1,
	}
	[SerializeField] private AspectRatios screenAspectRatio;
	private const int maximumVirtualScreenVerticalResolution = 1080;

	// Cameras
	private Camera gameCamera;
	private Camera uiCamera;
	private Camera worldCamera;

	// Render Textures
	private RenderTexture virtualScreenRenderTexture;

	// Visual Effects
	private VisualEffectsController visualEffectsController;

	// Virtual Screen
	private Mesh virtualScreenMesh;

	[SerializeField] private Texture2D[] horrorTextures;
	[SerializeField, Range(0f, 1f)] private float customNoiseValue = 0f;

	List<Texture2D> horrorTextureShuffleBag = new List<Texture2D>(8);

	/// <summary>
	/// Added to noiseStrength when no custom noise is set, and decayed by the glitching coroutine.
	/// The setter does not clamp.
	/// </summary>
	public static float PassiveNoiseLevel {
		get { return Instance.passiveNoiseLevel; }
		set { Instance.passiveNoiseLevel = value; }
	}

	/// <summary>
	/// Clamped to 0..1 and pushed straight to the effects material's _Black value.
	/// </summary>
	public static float BlackLevel {
		get { return Instance.blackLevel; }
		set { Instance.blackLevel = Mathf.Clamp01(value); Instance.visualEffectsMaterial.SetFloat("_Black", Instance.blackLevel); }
	}
	/// <summary>
	/// Set to 1 by a glitch spike and lowered by DecaySignalSpike. While above zero, it scales the
	/// distortion values.
	/// </summary>
	private float spikeSignalValue = 0.0f;

	/// <summary>
	/// Set from the video signal strength to between 0.05 and 0.6. It raises both the screen noise
	/// and the horror trigger chance.
	/// </summary>
	private float noiseStrength = 0.0f;

	private float blackLevel = 0.0f;
	private float passiveNoiseLevel = 0.0f;

	private bool horrorTextureActive = false;

	void Awake() {
		CameraManager.OnPostCameraInitialisation += CameraManager_OnPostCameraInitialisation;
	}

	/// <summary>
	/// Aspect ratios must be set first, because ConfigureVirtualScreen and
	/// CreateVirtualScreenRenderTexture both read the values it stores.
	/// </summary>
	void CameraManager_OnPostCameraInitialisation() {
		gameCamera = CameraManager.Camera;
		uiCamera = CameraManager.UserInterfaceCamera;
		worldCamera = CameraManager.WorldCamera;

		SetScreenCameraAspectRatios();
		ConfigureVirtualScreen();
		CreateVirtualScreenRenderTexture();

		visualEffectsController = visualEffectsCamera.GetComponent<VisualEffectsController>();
		if (visualEffectsController == null) {
			visualEffectsController = visualEffectsCamera.gameObject.AddComponent<VisualEffectsController>();
		}

		// A copy of the material is made, so the SetFloat and SetVector calls below do not change
		// the shared asset.
		visualEffectsMaterial = Instantiate(visualEffectsMaterial);
		visualEffectsController.SetVisualEffectsParameters(visualEffectsMaterial, virtualScreenMaterial, virtualScreenRenderTexture);
		visualEffectsController.hideFlags = HideFlags.NotEditable;

		InvokeRepeating("CheckVisualEffectsState", 0f, 0.5f);

		GlitchManager.RegisterGlitchableObject(this);
		StartCoroutine(CheckForHorrorTexture());
		StartCoroutine(UpdateVirtualScreenGlitching());
		StartCoroutine(DecaySignalSpike());
	}

	void CheckVisualEffectsState() {
		visualEffectsController.DisableVisualEffects = disableVisualEffects;
	}

	void SetScreenCameraAspectRatios() {
		currentAspectRatio = aspectRatioValues[(int)screenAspectRatio];
		reverseAspectRatio = reverseAspectRatioValues[(int)screenAspectRatio];
		gameCamera.aspect = currentAspectRatio;
		uiCamera.aspect = currentAspectRatio;
	}


	void CreateVirtualScreenRenderTexture() {
		// Height is capped at 1080 and width follows the aspect ratio, truncated. A 768-pixel-high
		// world camera at 4:3 gives a 1024x768 texture.
		int height = Mathf.Min(maximumVirtualScreenVerticalResolution, worldCamera.pixelHeight);
		int width = (int)(height * currentAspectRatio);
		virtualScreenRenderTexture = new RenderTexture(width, height, 0);
		virtualScreenRenderTexture.filterMode = FilterMode.Trilinear;
		virtualScreenRenderTexture.anisoLevel = 9;
		virtualScreenRenderTexture.Create();
		virtualScreenRenderTexture.name = "Virtual screen RT";
	}


	void ConfigureVirtualScreen() {
		Transform theTransform = virtualScreenGameObject.transform;
		MeshFilter meshFilter = theTransform.GetComponent<MeshFilter>();
		Collider  collider = theTransform.collider;

		float width = virtualScreenWidth;
		float height = width * reverseAspectRatio;

		// Scale is reset so the mesh itself carries the size. The copied mesh is scaled, leaving
		// the shared mesh as it was, and any existing collider is replaced by a MeshCollider built
		// on the new mesh.
		theTransform.localScale = Vector3.one;
		virtualScreenMesh = Instantiate(meshFilter.sharedMesh);
		virtualScreenMesh.name = "Virtual screen mesh";
		MeshUtilities.ScaleMesh(ref virtualScreenMesh, null, new Vector3(width, height,1.0f));
		meshFilter.mesh = virtualScreenMesh;

		if (collider != null) {
			Destroy(collider);
		}

		virtualScreenGameObject.AddComponent<MeshCollider>();
	}

	/// <summary>
	/// Polls once a second. Leaving a location sets checkCampaign again, so the next mission is
	/// checked. After a check finds no horror enemy, the loop idles until the location unloads.
	/// </summary>
	private IEnumerator CheckForHorrorTexture() {
		WaitForSeconds wfs = new WaitForSeconds(1f);
		bool isHorrorCampaign = false;
		bool onMission = false;
		bool checkCampaign = true;

		while (true) {
			if (!LocationGameEntity.IsLocationLoaded) {
				checkCampaign = true;
				yield return wfs;
				continue;
			}

			if (!checkCampaign) {
				if (!isHorrorCampaign) {
					yield return wfs;
					continue;
				}
			}

			onMission = GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>();

			if (!onMission) {
				yield return wfs;
				continue;
			}

			// Check if it's a horror campaign
			if (checkCampaign) {
				// The campaign is judged by one enemy's base variant, HORROR or POSSESSED. With no
				// enemy, the location counts as non-horror until it unloads.
				yield return new WaitForSeconds(0.1f);
				checkCampaign = false;
				isHorrorCampaign = false;
				var enemyAgent = EntityManager.GetSingleEntityOfType<EnemyAgentGameEntity>();
				if (enemyAgent != null) {
					if (enemyAgent.GetGameModel<EnemyAgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.HORROR || enemyAgent.GetGameModel<EnemyAgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.POSSESSED) {
						isHorrorCampaign = true;
					}
				}
			}

			if (isHorrorCampaign && onMission) {
				if (horrorTextureShuffleBag.Count == 0) {
					// Textures are taken from the front of a shuffled bag and removed only when
					// shown, so each appears once before any repeats. The bag refills when empty.
					horrorTextureShuffleBag.AddRange(horrorTextures.Shuffle());
				}

				// The wait is 4.5 to 8.5 times 60 units of TimeManager.Time. Each one-second tick
				// near the artifact pulls the deadline 25 units closer, and unloading the location
				// ends the wait early.
				float nextTriggerTime = TimeManager.Time + Random.Range(4.5f, 8.5f) * 60f;
				WaitForSeconds tick = new WaitForSeconds(1f);
				while (TimeManager.Time < nextTriggerTime && LocationGameEntity.IsLocationLoaded) {
					if (MysteriousArtifactUserInterfaceObject.IsDeadnautCloseToArtifact) {
						nextTriggerTime -= 25f;
					}
					yield return tick;
				}

				// Chance is 0.5 plus noiseStrength, clamped: 0.05 gives 0.55 and 0.6 gives 1. The
				// image appears 0.4 seconds after the sound and stays for 0.95 to 1.25 seconds,
				// while horrorTextureActive drives stronger glitching.
				float chance = Mathf.Clamp01(0.5f + noiseStrength);
				float roll = Random.Range(0f, 1f);
				if (onMission) {
					if (LocationGameEntity.IsLocationLoaded) {
						if (!TransitionManager.AreTransitionsRunning) {
							if (roll <= chance) {
								Texture2D horrorTexture = horrorTextureShuffleBag[0];
								horrorTextureShuffleBag.RemoveAt(0);

								UserInterfaceManager.PlayHorrorScreenSound();

								yield return new WaitForSeconds(0.4f);

								visualEffectsController.SetAlternateSourceTexture(horrorTexture);
								horrorTextureActive = true;
								yield return new WaitForSeconds(Random.Range(0.95f, 1.25f));
								horrorTextureActive = false;

								visualEffectsController.ResetSourceTexture();
							}
						}
					}
				}
			}
		}
	}

	private IEnumerator DecaySignalSpike() {
		while (true) {
			if (spikeSignalValue > 0) {
				// Falls at 0.25 per unit of TimeManager.DeltaTime, so a spike of 1 lasts four
				// units.
				spikeSignalValue = Mathf.Max(0f, spikeSignalValue - 0.25f * TimeManager.DeltaTime);
			}
			yield return null;
		}
	}


	private IEnumerator UpdateVirtualScreenGlitching() {
		WaitForSeconds wfs = new WaitForSeconds(0.07f);

		while (true) {
			Vector4 randomVector = new  Vector4(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f),0.0f, 0.0f);
			visualEffectsMaterial.SetVector("_Random4", randomVector);

			// Noise is set in this order: the horror flash first, then signal noise plus passive
			// noise when customNoiseValue is zero, otherwise the custom value. Passive noise only
			// decays in the middle branch, by 0.1 times TimeManager.DeltaTime per step.
			if (horrorTextureActive) {
				visualEffectsMaterial.SetFloat("_Noise", Random.Range(0.35f, 0.6f));
			} else if (customNoiseValue == 0f) {
				visualEffectsMaterial.SetFloat("_Noise", noiseStrength + passiveNoiseLevel);
				passiveNoiseLevel = Mathf.Max(0f, passiveNoiseLevel - 0.1f * TimeManager.DeltaTime);
			} else {
				visualEffectsMaterial.SetFloat("_Noise", customNoiseValue);
			}


			// Distortion is strong and random during a horror flash, scales with spikeSignalValue
			// during a spike, and is zero otherwise.
			if (horrorTextureActive) {
				visualEffectsMaterial.SetFloat("_DistortionLow", Mathf.Lerp(0f, 3f, Random.Range(0.8f, 1f)));
				visualEffectsMaterial.SetFloat("_DistortionHigh", Mathf.Lerp(0f, 4f, Random.Range(0.8f, 1f)));
				visualEffectsMaterial.SetFloat("_DistortionHorizontalSpeed", Mathf.Lerp(0f, 5f, Random.Range(0.25f, 0.45f)));
				visualEffectsMaterial.SetFloat("_DistortionVerticalSpeed",  Mathf.Lerp(0f, 3.5f, Random.Range(0f, 0f)));
			} else if (spikeSignalValue > 0) {
				visualEffectsMaterial.SetFloat("_DistortionLow", Mathf.Lerp(0f, 3f, spikeSignalValue));
				visualEffectsMaterial.SetFloat("_DistortionHigh", Mathf.Lerp(0f, 4f, spikeSignalValue));
				visualEffectsMaterial.SetFloat("_DistortionHorizontalSpeed", Mathf.Lerp(0f, 5f, spikeSignalValue));
				visualEffectsMaterial.SetFloat("_DistortionVerticalSpeed",  Mathf.Lerp(0f, 3.5f, spikeSignalValue));
			} else {
				visualEffectsMaterial.SetFloat("_DistortionLow", 0f);
				visualEffectsMaterial.SetFloat("_DistortionHigh", 0f);
				visualEffectsMaterial.SetFloat("_DistortionHorizontalSpeed", 0f);
				visualEffectsMaterial.SetFloat("_DistortionVerticalSpeed",  0f);
			}
			yield return wfs;
		}
	}

	#region IGlitchableObject Members

	void GlitchManager.IGlitchableObject.UpdatePassiveSignalStrengthTarget(GlitchManager.SignalTypes signal, float strength) {
		if (signal == GlitchManager.SignalTypes.Video) {
			// Lower strength means more noise: strength 0.8 gives 0.2, and anything at or above
			// 0.95 gives the 0.05 floor.
			noiseStrength = Mathf.Clamp(1f - strength, 0.05f, 0.6f);
		}
	}

	void GlitchManager.IGlitchableObject.DoGlitchSpike(GlitchManager.SignalTypes signal) {
		if (signal == GlitchManager.SignalTypes.Video) {
			spikeSignalValue = 1;

		}
	}

	bool GlitchManager.IGlitchableObject.IsValid {
		get { return true; }
	}

	bool GlitchManager.IGlitchableObject.CanSpike {
		// A new spike is accepted only once the previous one has decayed to 0.01 or less.
		get { return spikeSignalValue <= 0.01f; }
	}

	#endregion

}
