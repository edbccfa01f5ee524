using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransitionManager:Singleton<TransitionManager>
{
  [SerializeField]
  LabelViewControl portholeLabelViewControl;
  [SerializeField]
  ParticleSystem starParticleSystem;
  [SerializeField]
  ParticleSystem[] jumpParticleSystems;

  AudioSource scannerSound;
  [SerializeField]
  AudioClip scannerSoundClip;
  [SerializeField]
  AudioClip scannerPing;

  float secondsUntilArrival = -1;

  Dictionary<string, Func<bool>> runningTransitionEffects = new(32);

  bool atDestination = false;
  bool coursePlotted = false;
  Vector3 jumpFieldOriginalPosition;

  // track game camera back to where it was going in to KOTN when things like camera shake exit
  Vector3 gameCameraPosition;
  Quaternion gameCameraRotation;

  // state
  bool inTransit;
  bool haveDestination;
  bool doingExtraction;
  bool missionCompleted;
  bool performingScan;
  static ScalableMesh scannerMesh;

  int deploymentStage;
  bool doingDeployment;

  int extractionStage;

  Vector3 worldCameraStartPosition;
  Vector3 gameCameraStartPosition;
  bool shakingCamera;

  public static void DumpCurrentTransitionStates()
  {
    #if LEVDEBUG
    Debug.Log($"Transition Manager\n---\nAT DESTINATION: {Instance.atDestination}\nCOURSE REQUESTED: {Instance.coursePlotted}\nTRANSIT DETECTED: {Instance.inTransit}\nCURRENT DEPLOY STATE: {Instance.deploymentStage}\nDO DEPLOYMENT: {Instance.doingDeployment}\nDO EXTRACTION: {Instance.doingExtraction}\nEXTRACT STATE: {Instance.extractionStage}\nHAVE DESTINATION: {Instance.haveDestination}\nMISSION COMPLETE: {Instance.missionCompleted}\nPERFORM SCAN: {Instance.performingScan}\n---");
    #endif
  }

  public static void ResetTransitions()
  {
    Instance.atDestination = false;
    Instance.coursePlotted = false;
    Instance.inTransit = false;

    Instance.deploymentStage = 0;
    Instance.doingDeployment = false;

    Instance.doingExtraction = false;
    Instance.extractionStage = 0;

    Instance.haveDestination = false;
    Instance.missionCompleted = false;
    Instance.performingScan = false;
  }

  public static void AddRunningTransitionEffect(string name, Func<bool> effectCompleter)
  {
    // no overriding of in progress effect
    Instance.runningTransitionEffects.Remove(name);

    Instance.runningTransitionEffects.Add(name, effectCompleter);
  }

  public static bool AreTransitionsRunning => Instance.runningTransitionEffects.Count > 0;

  public static bool IsTransitionRunning(string name)
  {
    return Instance.runningTransitionEffects.ContainsKey(name);
  }

  void Start()
  {
    if (scannerSound == null)
    {
      GameObject soundGO = new ("Scanner Sound Player");
      scannerSound = soundGO.AddComponent<AudioSource>();
      scannerSound.clip = scannerSoundClip;

      soundGO.transform.parent = CameraManager.Camera.transform;
      soundGO.transform.localPosition = Vector3.zero;
      soundGO.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
    }

    StartCoroutine(CheckRunningTransitions());

    for (int i = 0; i < jumpParticleSystems.Length; i++)
    {
      ParticleSystem particleSystem = jumpParticleSystems[i];
      float distance = Vector3.Distance(CameraManager.Camera.transform.position, particleSystem.transform.position);

      Vector3 worldPosition = CameraManager.Camera.transform.forward * distance;
      if (i == 1)
      {
        jumpFieldOriginalPosition = worldPosition;
      }
      particleSystem.transform.position = worldPosition;
      particleSystem.transform.LookAt(CameraManager.Camera.transform);
    }

    gameCameraPosition = CameraManager.Camera.transform.position;
    gameCameraRotation = CameraManager.Camera.transform.rotation;

    worldCameraStartPosition = CameraManager.WorldCamera.transform.position;
    gameCameraStartPosition = CameraManager.Camera.transform.position;
  }

  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape) && GameStateManager.IsGameStateActive<MidMissionGameState>())
    {
      if (InTransit || PerformingScan || (DoingDeployment && DeploymentStage == 0))
      {
        SkipTransition();
      }
    }

    if (Input.GetKeyDown(KeyCode.KeypadPeriod))
    {
      DumpCurrentTransitionStates();
    }
  }

  public static void FixCameras()
  {
    CameraManager.Camera.transform.position = Instance.gameCameraPosition;
    CameraManager.Camera.transform.rotation = Instance.gameCameraRotation;
  }

  public static void ResetTransition()
  {
    Instance.atDestination = false;
    Instance.inTransit = false;
    Instance.secondsUntilArrival = -1;
    Instance.coursePlotted = false;

    MidMissionGameState.DisableNewCampaignIntroduction();
  }

  public static void DebugAtDestination()
  {
    Instance.atDestination = true;
  }

  public static bool IsCoursePlotted => Instance.coursePlotted;

  public static void MarkCourseAsPlotted()
  {
    if (!Instance.coursePlotted)
    {
      MFDWorldControl.FlashDeployButton();
    }

    Instance.coursePlotted = true;
  }

  public static bool AtDestination => Instance.atDestination;

  public static bool InTransit => Instance.inTransit;

  public static float SecondsUntilArrival => Instance.secondsUntilArrival;

  public static bool HaveDestination => Instance.haveDestination;

  public static bool DoingExtraction => Instance.doingExtraction;

  public static void DoIntroText()
  {
    Instance.StartCoroutine(Instance.DoJump(true));
    AddRunningTransitionEffect("jump", delegate {
      return !InTransit && AtDestination && !Instance.shakingCamera;
    });
  }

  public static void DoNormalJump()
  {
    Instance.StartCoroutine(Instance.DoJump());
    AddRunningTransitionEffect("jump", delegate {
      return !InTransit && AtDestination && !Instance.shakingCamera;
    });
  }

  public static void DoShipScan()
  {
    Instance.StartCoroutine(Instance.DoScan());
    AddRunningTransitionEffect("scanforship", () => !PerformingScan);
  }

  public static void DoDeadnautExtraction()
  {
    Instance.StartCoroutine(Instance.DoExtraction());
    AddRunningTransitionEffect("extraction", delegate {
      return !DoingExtraction;
    });
  }

  public static void DoDeadnautDeployment()
  {
    Instance.StartCoroutine(Instance.DoDeployment());
    AddRunningTransitionEffect("deployment", delegate {
      return !DoingDeployment;
    });
  }

  public static bool MissionCompleted => Instance.missionCompleted;

  public static void MarkMissionCompleted()
  {
    Instance.missionCompleted = true;
    Instance.atDestination = false;
    Instance.haveDestination = false;
    Instance.coursePlotted = false;
  }

  public static void SkipTransition()
  {
    System.Action skipCompleteAction = null;

    // jump
    if (InTransit)
    {
      skipCompleteAction = delegate {
        Instance.atDestination = true;
        Instance.haveDestination = true;
        Instance.coursePlotted = true;

        DoShipScan();
      };
    }

    // scan
    if (PerformingScan)
    {
      skipCompleteAction = delegate {
        Instance.atDestination = true;
        Instance.haveDestination = true;
        Instance.coursePlotted = true;
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseLocation(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location);

        Instance.scannerSound.Stop();
        Instance.DoPostScanButtonFlashes();
      };
    }

    // deploy
    if (DoingDeployment)
    {
      skipCompleteAction = delegate {
        Instance.atDestination = true;
        Instance.haveDestination = true;
        Instance.coursePlotted = true;
        Instance.deploymentStage = 1;

        DoDeadnautDeployment();
      };
    }

    if (InTransit || DoingDeployment || PerformingScan)
    {
      Instance.StopAllCoroutines();

      Instance.portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", 0);
      foreach (ParticleSystem particleSystem in Instance.jumpParticleSystems)
        particleSystem.Stop();

      Instance.starParticleSystem.Play();

      Instance.secondsUntilArrival = -2;
      Instance.inTransit = false;
      Instance.atDestination = false;
      Instance.shakingCamera = false;
      Instance.coursePlotted = false;

      Instance.performingScan = false;
      Instance.doingDeployment = false;
      Instance.doingExtraction = false;
      Instance.missionCompleted = false;
      Instance.haveDestination = false;

      Instance.deploymentStage = 0;
      Instance.extractionStage = 0;

      CameraManager.WorldCamera.transform.position = Instance.worldCameraStartPosition;
      CameraManager.Camera.transform.position = Instance.gameCameraStartPosition;

      LibraryWorldControl.UpdateCurrentStarMapLocation(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex);
      MidMissionGameState.DisableNewCampaignIntroduction();

      Instance.StartCoroutine(Instance.CheckRunningTransitions());
    }

    // Catch the skip completion actions, last so that if they replay transitions we don't
    // lose any in progress state (e.g. stopping coroutines after we reset, scrubbing states we just setup)
    skipCompleteAction?.Invoke();
  }

  IEnumerator CheckRunningTransitions()
  {
    WaitForSeconds wfs = new (0.1f);
    List<KeyValuePair<string, Func<bool>>> transitionList = new (8);

    while (true)
    {
      if (runningTransitionEffects.Count > 0)
      {
        transitionList.Clear();
        transitionList.AddRange(runningTransitionEffects);

        for (int i = 0; i < transitionList.Count; i++)
        {
          if (transitionList[i].Value())
            runningTransitionEffects.Remove(transitionList[i].Key);
        }
      }

      yield return wfs;
    }
  }

  void DoPostScanButtonFlashes()
  {
    if (MidMissionGameState.DoingIntroduction)
      MFDWorldControl.FlashEquipButton();
    else
    {
      foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
      {
        string reasonRequired;
        if (!deadnaut.CanBeDeployed(out reasonRequired))
        {
          MFDWorldControl.FlashEquipButton();
          break;
        }
      }
    }

    MFDWorldControl.FlashDeployButton();
  }

  public static bool PerformingScan => Instance.performingScan;

  IEnumerator DoScan()
  {
    performingScan = true;

    yield return new WaitForSeconds(3.5f);

    portholeLabelViewControl.Text = "";
    portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", 1);
    portholeLabelViewControl.Renderer.enabled = true;

    Material scanMaterial = SpecialEffectsManager.GetMaterial("ScannerMaterial", false);

    Vector3 startingScannerPosition = CameraManager.UserInterfaceCamera.transform.position + CameraManager.UserInterfaceCamera.transform.forward * 1f;
    Vector3 scannerPosition = startingScannerPosition;

    Func<Vector3> newScanTarget = delegate {
      return new Vector3(startingScannerPosition.x + UnityEngine.Random.Range(-0.5f, 0.5f), startingScannerPosition.y + UnityEngine.Random.Range(-0.5f, 0.5f), startingScannerPosition.z);
    };
    Vector3 scannerTarget = newScanTarget();

    float startingScale = 5.5f;
    float scaleTarget = startingScale + UnityEngine.Random.Range(-0.4f, 0.4f);

    MaterialPropertyBlock propertyBlock = new();

    if (scannerMesh == null)
    {
      scannerMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), true);
      scannerMesh.Scale(startingScale);
    }

    List<string> scanningStrings = new List<string> {
      "SCANNING FOR DERELICTS...",
      "SEARCHING FOR STRUCTURAL COMPOUNDS...",
      "ANAYLSING LOCAL METALLIC DEBRIS...",
      "ALIGNING SENSORS FOR ORGANIC SIGNATURES...",
      "SAMPLING BACKGROUND RADIATION FOR ANOMALIES..."
    };

    portholeLabelViewControl.Text += NumericUtilities.Random(scanningStrings);

    Vector3 scanVelocity = Vector3.zero;
    float timeToScan = Vector3.Distance(scannerPosition, scannerTarget);

    int scansToPerform = UnityEngine.Random.Range(3, 5);

    float meshScale = startingScale;
    float scanAlpha = 0f;
    float scanAlphaTarget = 1f;
    float scanVolume = 1f;

    scannerSound.pan = 0;
    scannerSound.time = 0;
    scannerSound.volume = 0.2f * scanVolume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
    scannerSound.Play();

    while (true)
    {
      timeToScan = Vector3.Distance(scannerPosition, scannerTarget);

      propertyBlock.Clear();
      propertyBlock.AddFloat("_Alpha", scanAlpha);

      scanAlpha = Mathf.MoveTowards(scanAlpha, scanAlphaTarget, 1f * Time.deltaTime);

      scannerPosition = Vector3.SmoothDamp(scannerPosition, scannerTarget, ref scanVelocity, 1f);
      meshScale = Mathf.MoveTowards(meshScale, scaleTarget, 0.95f * Time.deltaTime);

      scannerMesh.Scale(meshScale);
      Graphics.DrawMesh(scannerMesh.Mesh, scannerPosition, Quaternion.identity, scanMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, propertyBlock);

      timeToScan = Vector3.Distance(scannerPosition, scannerTarget);
      if (timeToScan <= 0.05f && scansToPerform > 0)
      {
        scannerTarget = newScanTarget();

        scaleTarget = startingScale + UnityEngine.Random.Range(-0.4f, 0.4f);

        timeToScan = Vector3.Distance(scannerPosition, scannerTarget);

        scansToPerform--;
      }
      else if (scansToPerform <= 0)
      {
        break;
      }

      yield return null;
    }

    portholeLabelViewControl.Text += "\nSHIP DETECTED, GATHERING DATA...";
    scanAlpha = 1f;
    scanAlphaTarget = 0.5f;

    float scanDuration = Time.time + UnityEngine.Random.Range(5f, 6.5f);
    bool fadeScan = false;

    while (true)
    {
      if (!fadeScan && Time.time >= scanDuration)
      {
        fadeScan = true;
        scanAlphaTarget = 0;
      }
      else if (fadeScan && scanAlpha == 0 && scanVolume == 0)
      {
        scannerSound.Stop();
        break;
      }

      scannerSound.volume = 0.2f * scanVolume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
      scanVolume = Mathf.MoveTowards(scanVolume, 0, 0.5f * Time.deltaTime);

      propertyBlock.Clear();
      propertyBlock.AddFloat("_Alpha", scanAlpha);

      scanAlpha = Mathf.MoveTowards(scanAlpha, scanAlphaTarget, 1.5f * Time.deltaTime);

      Graphics.DrawMesh(scannerMesh.Mesh, scannerPosition, Quaternion.identity, scanMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, propertyBlock);

      if (scanAlpha == scanAlphaTarget)
      {
        if (scanAlpha == 1)
          scanAlphaTarget = 0.5f;
        else
          scanAlphaTarget = 1f;
      }
      
      yield return null;
    }

    portholeLabelViewControl.Text += "\n\nSCAN COMPLETE, RESULTS DOWNLOADED TO DATABASE";

    float labelAlpha = 1;
    float labelTargetAlpha = 0;

    DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseLocation(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location);

    scannerSound.pan = 0.95f;
    scannerSound.volume = 1f;
    scannerSound.PlayOneShot(scannerPing, 0.15f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
    yield return new WaitForSeconds(0.5f);

    while (true)
    {
      portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", labelAlpha);
      labelAlpha = Mathf.MoveTowards(labelAlpha, labelTargetAlpha, 0.5f * Time.deltaTime);

      if (labelAlpha == 0)
      {
        portholeLabelViewControl.Renderer.enabled = false;
        break;
      }

      yield return null;
    }

    DoPostScanButtonFlashes();

    performingScan = false;
  }

  public static int DeploymentStage => Instance.deploymentStage;

  public static bool DoingDeployment => Instance.doingDeployment;

  IEnumerator DoDeployment()
  {
    doingDeployment = true;
    CharacterBezelWorldControl.ConfigureEquipScreenForMap();

    if (deploymentStage == 0)
    {
      portholeLabelViewControl.Text = "";
      portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", 1);
      portholeLabelViewControl.Renderer.enabled = true;
      deploymentStage = 0;
      
      string[] deployStrings = new string[6] {
      "DEADNAUTS DISEMBARKING...",
      "RELEASING DOCKING CLAMPS...",
      "",
      "SHUTTLE IS NOW ENROUTE... STANDBY",
      "",
      "BREACH SUCCESSFUL, SWITCHING TO DEEP SCANNER...",
    };

        float[] stringDelays = new float[6] { 2f, 1.75f, 0f, 6.5f, 0f, 2f };

        string introString = "";
      for (int i = 0; i < deployStrings.Length; i++)
      {
        if (i == 1)
        {
          StartCoroutine(CameraShake(0.75f, 0.008f, false, false));
          UserInterfaceManager.PlayDockingClampSound();
        }

        introString += deployStrings[i] + "\n";
        portholeLabelViewControl.Text = introString;

        yield return new WaitForSeconds(stringDelays[i]);
      }
    }

    GlitchManager.SetSpikeGlitchingState(false);

    float currentGlitchLevel = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data);
    float targetGlitchLevel = 0.75f;

    float black = 0;
    float blackTarget = 1f;

    float speed = 0.75f * 0.6f;

    while (true)
    {
      currentGlitchLevel = Mathf.MoveTowards(currentGlitchLevel, targetGlitchLevel, speed * Time.deltaTime);
      GlitchManager.SetSignalOverride(currentGlitchLevel);

      black = Mathf.MoveTowards(black, blackTarget, speed * Time.deltaTime);
      VirtualScreenManager.BlackLevel = black;

      if (currentGlitchLevel == targetGlitchLevel && black == blackTarget)
        break;

      yield return null;
    }

    deploymentStage = 1;

    MapGameState.PrepareNextMissionDuringActivation();
    GameStateManager.SetGameState<MapGameState>();

    blackTarget = 0;

    yield return new WaitForSeconds(0.75f);

    while (true)
    {
      black = Mathf.MoveTowards(black, blackTarget, 1.25f * speed * Time.deltaTime);
      VirtualScreenManager.BlackLevel = black;

      if (black == blackTarget)
      {
        break;
      }

      yield return null;
    }

    deploymentStage = 0;
    portholeLabelViewControl.Renderer.enabled = false;

    GlitchManager.SetSignalOverride();
    GlitchManager.SetSpikeGlitchingState(true);

    doingDeployment = false;
  }

  public static int ExtractionStage => Instance.extractionStage;

  IEnumerator DoExtraction()
  {
    doingExtraction = true;

    extractionStage = 0;

    GlitchManager.SetSpikeGlitchingState(false);

    float currentGlitchLevel = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data);
    float targetGlitchLevel = 0.75f;

    portholeLabelViewControl.Text = "";
    portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", 1);
    portholeLabelViewControl.Renderer.enabled = true;

    portholeLabelViewControl.Text = "EXTRACTION IN PROGRESS\nPLEASE STAND BY...";

    float black = 0;
    float blackTarget = 1f;

    float speed = 0.65f;

    while (true)
    {
      currentGlitchLevel = Mathf.MoveTowards(currentGlitchLevel, targetGlitchLevel, speed * Time.deltaTime);
      GlitchManager.SetSignalOverride(currentGlitchLevel);

      black = Mathf.MoveTowards(black, blackTarget, speed * Time.deltaTime);
      VirtualScreenManager.BlackLevel = black;

      if (black == blackTarget && currentGlitchLevel == targetGlitchLevel)
        break;

      yield return null;
    }

    extractionStage = 1;
    float extractionDuration = Time.time + 7f;

    float labelAlpha = 1;
    float labelAlphaTarget = 0.5f;
    blackTarget = 0;

    while (true)
    {
      black = Mathf.MoveTowards(black, blackTarget, speed * 1.5f * Time.deltaTime);
      VirtualScreenManager.BlackLevel = black;

      labelAlpha = Mathf.MoveTowards(labelAlpha, labelAlphaTarget, speed * 1.4f * Time.deltaTime);
      portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", labelAlpha);

      if (labelAlpha == labelAlphaTarget)
      {
        if (labelAlpha == 1)
          labelAlphaTarget = 0.5f;
        else
          labelAlphaTarget = 1f;
      }

      if (Time.time >= extractionDuration && labelAlpha == 1 && black == blackTarget)
        break;

      yield return null;
    }

    targetGlitchLevel = 0.95f;
    labelAlphaTarget = 0;
    blackTarget = 0;

    extractionStage = 2;
    speed *= 0.35f;

    portholeLabelViewControl.Text = "EXTRACTION IN PROGRESS\nPLEASE STAND BY...\n\nEXTRACTION SUCCESSFUL\nRESTORING EXTERNAL SENSORS";

    while (true)
    {
      currentGlitchLevel = Mathf.MoveTowards(currentGlitchLevel, targetGlitchLevel, speed * Time.deltaTime);
      GlitchManager.SetSignalOverride(currentGlitchLevel);

      labelAlpha = Mathf.MoveTowards(labelAlpha, labelAlphaTarget, speed * 1.5f * Time.deltaTime);
      black = Mathf.MoveTowards(black, blackTarget, speed * Time.deltaTime);

      VirtualScreenManager.BlackLevel = black;
      portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", labelAlpha);

      if (currentGlitchLevel == targetGlitchLevel && labelAlpha == labelAlphaTarget && black == blackTarget)
        break;

      yield return null;
    }

    extractionStage = 0;
    portholeLabelViewControl.Renderer.enabled = false;

    GlitchManager.SetSignalOverride();
    GlitchManager.SetSpikeGlitchingState(true);

    atDestination = false;
    doingExtraction = false;

    if (!GameStateManager.IsGameStateActive<GameWinGameState>())
    {
      StartCoroutine(CameraShake(1.0f, 0.01f, false, false));
      UserInterfaceManager.PlayDockingClampSound();

      yield return new WaitForSeconds(0.25f);
      MFDWorldControl.FlashDeployButton();
    }
  }

  IEnumerator DoJump(bool intro = false)
  {
    CameraManager.MakeWorldCameraLookAhead(0.55f);
    missionCompleted = false;

    portholeLabelViewControl.Text = "";
    portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha", 1);
    portholeLabelViewControl.Renderer.enabled = true;

    string[] introStrings = new string[5] {
      "RECEIVING COORDINATES FROM EARTH",
      "DATA UPLOADED, PLOTTING COURSE",
      "INITIATING JUMP SYSTEMS...",
      "",
      "JUMPING...",
    };

    float[] stringDelays = new float[5] { 1f, 1f, 1f, 0f, 1f };

    if (!intro)
    {
      introStrings = new string[5] {
        "ADJUSTING INERTIAL DAMPENERS",
        "COMPENSATING FOR STELLAR DRIFT",
        "INITIATING JUMP SYSTEMS...",
        "",
        "JUMPING...",
      };
      stringDelays = new float[5] { 1f, 1f, 1f, 0f, 1f };
    }

    inTransit = true;
    LibraryWorldControl.HidePlotCourseButton();

    string introString = "";
    for (int i = 0; i < introStrings.Length; i++)
    {
      if (i > 0) haveDestination = true;
      if (i == 2)
      {
        UserInterfaceManager.PlayShipShake();
        StartCoroutine(CameraShake(3.5f, 0.03f, false, false));
      }

      introString += introStrings[i] + "\n";
      portholeLabelViewControl.Text = introString;

      yield return new WaitForSeconds(stringDelays[i]);
    }

    int missionIndex = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;
    secondsUntilArrival = 8f + UnityEngine.Random.Range(missionIndex * 1f, missionIndex * 1.5f);

    jumpParticleSystems[1].transform.position = jumpFieldOriginalPosition;
    foreach (ParticleSystem particleSystem in jumpParticleSystems)
      particleSystem.Play();

    starParticleSystem.Stop();
    starParticleSystem.Clear();

    StartCoroutine(CountdownETA());

    while (portholeLabelViewControl.MaterialBlockAlpha > 0)
    {
      portholeLabelViewControl.Fade(-1f * Time.deltaTime);
      yield return null;
    }
  }

  public static void DoGameCameraShake(float duration, float magnitude)
  {
    if (Instance.shakingCamera)
      return;
    
    Instance.shakingCamera = true;
    Instance.StartCoroutine(Instance.CameraShake(duration, magnitude, true, true));
  }

  public static void DoWorldCameraShake(float duration, float magnitude)
  {
    if (Instance.shakingCamera)
      return;

    Instance.shakingCamera = true;
    Instance.StartCoroutine(Instance.CameraShake(duration, magnitude, true, false));
  }

  IEnumerator CameraShake(float cameraShakeTime, float magnitude, bool useCurrentCameraPositions, bool gameCameraOnly)
  {
    GameState currentState = GameStateManager.GetActiveGameState();
    float tick = 0.04f;
    float duration = cameraShakeTime;

    WaitForSeconds wfs = new WaitForSeconds(tick);

    Vector3 gameCamPos = CameraManager.Camera.transform.position;
    Vector3 worldCamPos = CameraManager.WorldCamera.transform.position;

    if (!useCurrentCameraPositions)
    {
      gameCamPos = gameCameraStartPosition;
      worldCamPos = worldCameraStartPosition;
    }

    while (cameraShakeTime > 0f)
    {
      float shakeTime = cameraShakeTime / duration;
      if (shakeTime <= 0.4f)
        shakeTime = Mathf.Lerp(0, 1, shakeTime / 0.4f);
      else if (shakeTime >= 0.6f)
        shakeTime = Mathf.Lerp(0, 1, (1 - shakeTime) / 0.4f);
      else
        shakeTime = 1;

      float shakeOffsetX = UnityEngine.Random.value * 2f - 1f;
      float shakeOffsetY = UnityEngine.Random.value * 2f - 1f;
      shakeOffsetX *= magnitude * shakeTime;
      shakeOffsetY *= magnitude * shakeTime;

      if (!gameCameraOnly)
        CameraManager.WorldCamera.transform.position = new Vector3(worldCamPos.x + shakeOffsetX, worldCamPos.y + shakeOffsetY, worldCamPos.z);
      CameraManager.Camera.transform.position = new Vector3(gameCamPos.x + shakeOffsetX, gameCamPos.y + shakeOffsetY, gameCamPos.z);

      cameraShakeTime = Mathf.Max(0, cameraShakeTime - tick);
      yield return wfs;
    }

    if (!gameCameraOnly)
      CameraManager.WorldCamera.transform.position = worldCamPos;
    CameraManager.Camera.transform.position = gameCamPos;
    shakingCamera = false;
  }

  IEnumerator CountdownETA()
  {
    WaitForSeconds wfs = new WaitForSeconds(0.1f);
    bool shakeTriggered = false;
    bool moveJumpTriggered = false;

    while (true)
    {
      secondsUntilArrival = Mathf.Max(0f, secondsUntilArrival - 0.1f);
      if (!shakeTriggered && secondsUntilArrival <= 2)
      {
        StartCoroutine(CameraShake(3f, 0.03f, false, false));
        UserInterfaceManager.PlayShipShakeJumpExit();
        shakeTriggered = true;
      }

      if (!moveJumpTriggered)
      {
        StartCoroutine(MoveJumpEffect());
        moveJumpTriggered = true;
      }

      if (secondsUntilArrival == 0)
      {
        foreach (ParticleSystem particleSystem in jumpParticleSystems)
          particleSystem.Stop();
        starParticleSystem.Play();

        secondsUntilArrival = -2;
        inTransit = false;
        atDestination = true;

        MidMissionGameState.DisableNewCampaignIntroduction();
        LibraryWorldControl.UpdateCurrentStarMapLocation(DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex);

        DoShipScan();
        break;
      }

      yield return wfs;
    }
  }

  IEnumerator MoveJumpEffect()
  {
    float duration = secondsUntilArrival;
    Vector3 velocity = Vector3.zero;

    Vector3 target = CameraManager.Camera.transform.position - (CameraManager.Camera.transform.forward * 1.5f);

    while (true)
    {
      float timeDivision = secondsUntilArrival / duration;
      timeDivision = timeDivision * timeDivision * 5f;

      jumpParticleSystems[1].transform.position = Vector3.SmoothDamp(jumpParticleSystems[1].transform.position, target, ref velocity, duration * timeDivision);

      if (secondsUntilArrival <= 0)
        break;

      yield return null;
    }
  }
}
