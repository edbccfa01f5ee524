/*
 * Base MonoBehaviour for UI elements: it forwards Unity callbacks to protected virtual hooks and
 * turns hover and clicks into button-down and button-up calls carrying a world hit point. It also
 * keeps a per-object MaterialPropertyBlock; each ApplyPerMaterialProperty call stores a named
 * value in a fixed slot and rebuilds the whole block onto the renderer, unless a
 * Begin/EndMaterialPropertyQueue pair is batching them. Renderer state is set up lazily by
 * InitialiseRendererVariables, which caches the starting colour and alpha used by Fade. UI special
 * effects run on a lazily created two-lane ActivityList updated in LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public delegate void MouseButtonCallback(Vector3 mousePosition);

/// <summary>
/// The following class is used for all User Interface elements.
/// </summary>
public abstract class UserInterfaceObject : MonoBehaviourBase
{
    #region Static Properties
    /// <summary>
    /// Returns the state of the mouse wheel this frame. This is the shared property between all user interface objects. 
    /// The instance variable is this.MouseWheel (same property, same value).
    /// </summary>
    public static float MouseWheel => UserInterfaceManager.MouseWheel;
    /// <summary>
    /// Returns the world space movement of the mouse since the last frame. This is the shared property between all user interface objects. 
    /// The instance variable is this.MouseDelta (same property, same value).
    /// </summary>
    public static Vector2 MouseDelta => UserInterfaceManager.MouseDelta;
    #endregion

    #region Member Types
    /// <summary>
    /// Values match Unity's built-in queues; Default (0) tells CreateOwnMaterial to keep the
    /// material's own queue and only add the modifier.
    /// </summary>
    public enum RenderQueues
    {
        Default     = 0,
        //It seems useless, but Unity does NOT render objects in the correct order in PSX unless you set the render 
        //queue for things that don't have an alpha channel.
        Background  = 1000, //Geometry - 1
        Geometry    = 2000,
        AlphaTest   = 2450,
        Transparent = 3000,
        Overlay     = 4000, //Transparent + 1000
    }

    /// <summary>
    /// ProcessOnMouseOver fills only the button flags and WorldInputPosition; MouseWheel stays at 0
    /// there.
    /// </summary>
    public struct MouseInputState
    {
        public bool LeftMouseButton;
        public bool RightMouseButton;
        public bool MiddleMouseButton;
        public Vector3 WorldInputPosition;
        public float MouseWheel;

        /// <summary>
        /// The wheel does not count as input.
        /// </summary>
        public bool HasInput
        {
            get
            {
                return this.LeftMouseButton || this.RightMouseButton || this.MiddleMouseButton;
            }
        }
    }

    /// <summary>
    /// One property slot. Type flags are only ever set, and FinaliseAndSetMaterialProperties checks
    /// them in the order float, colour, texture, vector, matrix, so a slot uploads as the first of
    /// those types it was ever given.
    /// </summary>
    public struct MaterialPropertyHolder
    {
        public bool isFloat;
        public bool isColour;
        public bool isTexture;
        public bool isVector;
        public bool isMatrix;

        public bool Enabled;
        public string Name;
        public float Float;
        public Texture2D Texture;
        public Color Colour;
        public Vector4 Vector;
        public Matrix4x4 Matrix;
    }
    #endregion

    #region Instance Variables
    #region Public Properties
    /// <summary>
    /// Like the other renderer-backed getters, it initialises renderer state first, so it can be
    /// read before any property is applied; it stays -1 when there is no renderer.
    /// </summary>
    public float StartingMaterialBlockAlpha
    {
        get
        {
            this.InitialiseRendererVariables();
            return this.startingAlpha;
        }
    }

    /// <summary>
    /// Follows the last _Alpha float uploaded to the block, not values still held back by a
    /// property queue.
    /// </summary>
    public float MaterialBlockAlpha
    {
        get
        {
            this.InitialiseRendererVariables();
            return this.alpha;
        }
    }

    public Color OriginalColour
    {
        get
        {
            this.InitialiseRendererVariables();
            return this.originalColour;
        }
    }

    /// <summary>
    /// Is the mouse over this object.
    /// </summary>
    public bool IsMouseOver
    {
        get
        {
            return this.isMouseOver;
        }
    }
    #endregion

    #region Renderer - Material and Block Properties
    private Renderer            uiRenderer;
    private MaterialPropertyBlock uiPropertyBlock;
    /// <summary>
    /// Maps a property name to its slot; slots are never freed, so at most maxUiPropertyCount
    /// distinct names fit.
    /// </summary>
    private Dictionary<string, int> uiPropertyIndex;
    /// <summary>
    /// Number of used slots; uiPropertyIDs and uiPropertyValues are parallel arrays indexed by
    /// slot.
    /// </summary>
    private int                 uiPropertyCount;
    private int[]               uiPropertyIDs;
    private MaterialPropertyHolder[]   uiPropertyValues;
    
    

    /// <summary>
    /// When set, OnValidate clears it and forces renderer state to be rebuilt.
    /// </summary>
    private bool                RefreshPropertyBlock;
    private ActivityList<UserInterfaceObject> uiSpecialEffects;

    private int maxUiPropertyCount = 16;
    #endregion Renderer - Material and Block Properties

    #region Fade
    /// <summary>
    /// -1 means not yet read from the material; Fade treats -1 as 0.
    /// </summary>
    private float alpha = -1.0f;
    private float startingAlpha = -1.0f;
    /// <summary>
    /// Static and shared by every UI object; set to the _Alpha ID on each renderer initialisation.
    /// </summary>
    private static int alphaID = 0;
    #endregion Fade
    #endregion Instance Variables

    #region Private Variables
    private Color originalColour;

    private bool queuingMaterialProperties;
    /// <summary>
    /// Set in Start when there is no renderer; afterwards InitialiseRendererVariables returns false
    /// and the per-material methods do nothing.
    /// </summary>
    private bool disableRenderer;

    private bool isMouseOver;
    
    /// <summary>
    /// Ensures CreateOwnMaterial clones at most once.
    /// </summary>
    private bool isMaterialCloned;
    private bool initialisedRenderer;
    #endregion Private Variables

    #region User Interface Methods
    private void Awake()
    {
        this.OnUserInterfaceObjectAwake();
    }

    /// <summary>
    /// Registers with the UI manager for the active game state and, if the object is glitchable,
    /// with the glitch system before the subclass hook runs.
    /// </summary>
    private void Start()
    {
        UserInterfaceManager.RegisterUserInterfaceObjectForGameState(GameStateManager.GetActiveGameState(), this);

        //Add it to the glitch system.
        GlitchManager.IGlitchableObject glitchableObject = this as GlitchManager.IGlitchableObject;
        if (glitchableObject != null)
        {
            GlitchManager.RegisterGlitchableObject(glitchableObject);
        }

        // Matched by the removal in OnDestroy, so the static event does not keep destroyed objects
        // subscribed.
        UnityEvents.OnResolutionChangedEvent += this.UnityEvents_OnResolutionChangedEvent;
        //A UI object with no renderer can't be disabled properly as Unity will only disable its own component not the code
        //that goes with it.
        if (this.renderer == null)
        {
            this.disableRenderer = true;
        }

        this.OnUserInterfaceObjectStart();
    }

    private void UnityEvents_OnResolutionChangedEvent()
    {
        //Passthrough.
    }

    private void OnDestroy()
    {
        UnityEvents.OnResolutionChangedEvent -= this.UnityEvents_OnResolutionChangedEvent;
        this.OnUserInterfaceObjectDestroy();
    }

    private void OnValidate()
    {
        if (this.RefreshPropertyBlock)
        {
            this.RefreshPropertyBlock = false;
            // Clearing the flag makes the next call rebuild every slot and re-read colour and
            // alpha from the material.
            this.initialisedRenderer = false;
            this.InitialiseRendererVariables();
        }
        this.OnUserInterfaceObjectValidate();
    }

    private void Update()
    {
        this.OnUserInterfaceObjectUpdate();
    }

    /// <summary>
    /// Effects update after every Update call, so they draw from positions set this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (this.uiSpecialEffects != null && this.uiSpecialEffects.Count > 0)
        {
            this.uiSpecialEffects.UpdateActivities();
        }

        this.OnUserInterfaceObjectLateUpdate();
    }

    private void OnDrawGizmos()
    {
        this.OnUserInterfaceDrawGizmos();
    }

    private void OnDrawGizmosSelected()
    {
        this.OnUserInterfaceDrawGizmosSelected();
    }

    private void OnRenderObject()
    {
        this.OnUserInterfaceRenderObject();
    }

    private void OnEnable()
    {
        this.OnUserInterfaceEnable();
    }

    private void OnDisable()
    {
        // Cleared so a disabled object is not left reported as hovered.
        this.isMouseOver = false;
        this.OnUserInterfaceDisable();
    }

    private void OnMouseOver()
    {
        this.ProcessOnMouseOver(Input.mousePosition);
    }

    /// <summary>
    /// Public so callers can drive hover with their own position. It marks the pointer as over UI,
    /// and only when selection is possible and the object is valid for the game state does it
    /// collect this frame's presses and releases.
    /// </summary>
    public void ProcessOnMouseOver(Vector3 mousePosition)
    {
        UserInterfaceManager.SetOverUserInterfaceElementState(true);
        this.isMouseOver = true;

        this.OnUserInterfaceObjectMouseOver();
        //InputState is for determining whether or not we need to detemine where the 3D point on the mesh was clicked.
        if (UserInterfaceManager.IsSelectionPossible() && UserInterfaceManager.IsUserInterfaceObjectValidForGameState(this))
        {
            // Holds buttons pressed this frame; rightInputState below holds buttons released this
            // frame.
            MouseInputState leftInputState = new MouseInputState()
            {
                LeftMouseButton     = Input.GetMouseButtonDown(0),
                RightMouseButton    = Input.GetMouseButtonDown(1),
                MiddleMouseButton   = Input.GetMouseButtonDown(2)
            };

            MouseInputState rightInputState = new MouseInputState()
            {
                LeftMouseButton     = Input.GetMouseButtonUp(0),
                RightMouseButton    = Input.GetMouseButtonUp(1),
                MiddleMouseButton   = Input.GetMouseButtonUp(2)
            };

            //If the user isn't clicking anything no point doing a raycast.
            if (leftInputState.HasInput || rightInputState.HasInput)
            {
                Ray ray = CameraManager.Camera.ScreenPointToRay(mousePosition);
                RaycastHit hitInfo;
                // Casts only against this object's collider, up to 2048 units; on a miss hitInfo
                // is left at its default, so the point reported is the zero vector.
                this.collider.Raycast(ray, out hitInfo, 2048.0f);

                leftInputState.WorldInputPosition = hitInfo.point;
                rightInputState.WorldInputPosition = hitInfo.point;

                if (leftInputState.HasInput)
                {
                    // Down is reported before up when both happen in the same frame.
                    this.OnUserInterfaceObjectMouseButtonDown(leftInputState);
                }

                if (rightInputState.HasInput)
                {
                    this.OnUserInterfaceObjectMouseButtonUp(rightInputState);
                }
            }            
        }
    }

    private void OnMouseExit()
    {
        this.ProcessOnMouseExit();
    }

    /// <summary>
    /// Clears the manager's over-UI state and the hover flag before calling the subclass hook.
    /// </summary>
    public void ProcessOnMouseExit()
    {
        UserInterfaceManager.SetOverUserInterfaceElementState(false);
        this.isMouseOver = false;

        this.OnUserInterfaceObjectMouseExit();
    }

    #region Clone
    /// <summary>
    /// Gives this object its own copy of its material with a chosen render queue; e.g. Transparent
    /// with modifier 5 gives 3005, and Default with modifier 2 on a material at 2000 gives 2002.
    /// The flag is set before the renderer check, so a renderer-less object never retries.
    /// </summary>
    public void CreateOwnMaterial(RenderQueues renderQueue, int queueModifier)
    {
        if (!this.isMaterialCloned)
        {
            this.isMaterialCloned   = true;
            this.InitialiseRendererVariables();
            //If more than the renderer is removed then it would return true but the fact that sometimes
            //everything is removed means we can't assume every UI element has a renderer like we normally could.
            if(this.Renderer == null)
            {
                return;
            }

            // The copy replaces the shared material on this renderer only, so later queue changes
            // leave other objects untouched.
            Material newMaterial    = Instantiate(this.Renderer.sharedMaterial);
            this.Renderer.sharedMaterial = newMaterial;

            //Apply based on a static number?
            int queue = queueModifier;
            if (renderQueue == RenderQueues.Default)
            {
                queue += newMaterial.renderQueue;
            }
            else
            {
                queue += (int)renderQueue;
            }

            newMaterial.renderQueue = queue;
        }
    }
    #endregion
    #endregion User Interface Methods

    #region Initialisation
    /// <summary>
    /// Returns whether a renderer is available, creating the property storage and reading the
    /// material's colour and alpha on first use.
    /// </summary>
    private bool InitialiseRendererVariables()
    {
        if (this.disableRenderer)
        {
            return false;
        }

        // With no renderer, initialisedRenderer is still set but uiPropertyIndex stays null, so
        // this branch runs again on each call until a renderer appears.
        if(!this.initialisedRenderer || this.uiPropertyIndex == null)
        {
            if (this.renderer != null)
            {
                this.uiPropertyCount        = 0;
                this.uiRenderer             = this.renderer;
                this.uiPropertyBlock        = new MaterialPropertyBlock();
                this.uiPropertyIndex        = new Dictionary<string, int>();
                alphaID                     = Shader.PropertyToID("_Alpha");

                this.uiPropertyIDs          = new int[this.maxUiPropertyCount];
                this.uiPropertyValues       = new MaterialPropertyHolder[this.maxUiPropertyCount];

                // Colour comes from _Color when the shader has it, otherwise white.
                if (this.uiRenderer.sharedMaterial.HasProperty("_Color"))
                {
                    this.originalColour = this.uiRenderer.sharedMaterial.color;
                }
                else
                {
                    this.originalColour = Color.white;
                }

                // Alpha comes from _Alpha when present, otherwise from the colour's alpha; that
                // value becomes the floor Fade uses by default.
                if (this.uiRenderer.sharedMaterial.HasProperty(alphaID))
                {
                    this.alpha = this.uiRenderer.sharedMaterial.GetFloat(alphaID);
                }
                else
                {
                    this.alpha = this.originalColour.a;
                }

                this.startingAlpha = this.alpha;
            }

            this.initialisedRenderer = true;
        }
        return this.uiRenderer != null;
    }
    #endregion
    #region Fade
    //If the min alpha is not passed in we need to multirender this by its original colour.a or this.alpha setting.
    public void Fade(float delta, float minAlpha = float.NaN, float maxAlpha = float.NaN)
    {
        // Adds delta to the alpha within [minAlpha, maxAlpha], defaulting to [startingAlpha, 1];
        // e.g. with startingAlpha 0.3 and alpha 0.3, a delta of -0.1 clamps back to 0.3 and writes
        // nothing, while 0.2 writes 0.5.
        this.InitialiseRendererVariables();
        if(this.uiRenderer == null)
        {
            return;
        }

        if (float.IsNaN(minAlpha))
        {
            minAlpha = this.startingAlpha;
        }

        if (float.IsNaN(maxAlpha))
        {
            maxAlpha = 1.0f;
        }

        if(this.alpha == -1.0f)
        {
            this.alpha = 0.0f;
        }

        float newAlpha = Mathf.Clamp(this.alpha + delta, minAlpha, maxAlpha);
        // Writes only on change; this.alpha itself is updated when the block is rebuilt, so during
        // a property queue repeated fades start from the old value.
        if (this.alpha != newAlpha)
        {
            this.ApplyPerMaterialProperty("_Alpha", newAlpha);
        }
    }
    #endregion

    #region Per-Material
    /// <summary>
    /// Holds back block uploads until EndMaterialPropertyQueue, which uploads everything at once.
    /// </summary>
    public void BeginMaterialPropertyQueue()
    {
        this.queuingMaterialProperties = true;
    }

    public void EndMaterialPropertyQueue()
    {
        this.queuingMaterialProperties = false;
        this.FinaliseAndSetMaterialProperties();
    }

    /// <summary>
    /// Rebuilds the whole block from every enabled slot on each call, so removed properties drop
    /// out; with no slots, nothing is uploaded.
    /// </summary>
    private void FinaliseAndSetMaterialProperties()
    {
        if (this.queuingMaterialProperties)
        {
            return;
        }

        if (this.uiPropertyCount > 0)
        {
            this.uiPropertyBlock.Clear();
            //Restore/refresh property block if destroyed or changed.
            for (int iIndex = 0; iIndex < this.uiPropertyCount; iIndex++)
            {
                int nameID                      = this.uiPropertyIDs[iIndex];
                MaterialPropertyHolder holder   = this.uiPropertyValues[iIndex];
                if (holder.Enabled)
                {
                    if (holder.isFloat)
                    {
                        this.uiPropertyBlock.AddFloat(nameID, holder.Float);
                        // Keeps MaterialBlockAlpha in step with the uploaded _Alpha.
                        if(nameID == alphaID)
                        {
                            this.alpha = holder.Float;
                        } 
                    }
                    else if (holder.isColour)
                    {
                        this.uiPropertyBlock.AddColor(nameID, holder.Colour);
                    }
                    else if (holder.isTexture)
                    {
                        this.uiPropertyBlock.AddTexture(nameID, holder.Texture);
                    }
                    else if (holder.isVector)
                    {
                        this.uiPropertyBlock.AddVector(nameID, holder.Vector);
                    }
                    else if (holder.isMatrix)
                    {
                        this.uiPropertyBlock.AddMatrix(nameID, holder.Matrix);
                    }
                }
            }
            this.uiRenderer.SetPropertyBlock(this.uiPropertyBlock);
        }
    }

    /// <summary>
    /// Allocates a slot for an unknown name, so Get and Remove also create an empty, disabled slot.
    /// </summary>
    private int GetMaterialPropertyIndex(string name)
    {
        int index = 0;

        if (!this.uiPropertyIndex.TryGetValue(name, out index))
        {
            index = this.uiPropertyCount;
            this.uiPropertyCount++;

            //New.
            this.uiPropertyIndex.Add(name, index);
            this.uiPropertyIDs[index]       = Shader.PropertyToID(name);
            this.uiPropertyValues[index]    = new MaterialPropertyHolder();
        }

        return index;
    }

    /// <summary>
    /// Disables the slot but keeps it; a later Apply with the same name re-enables it.
    /// </summary>
    public void RemovePerMaterialProperty(string name)
    {
        if (!this.InitialiseRendererVariables())
        {
            return;
        }

        int index                           = this.GetMaterialPropertyIndex(name);
        this.uiPropertyValues[index].Enabled = false;
        this.FinaliseAndSetMaterialProperties();
    }

    /// <summary>
    /// Returns false only without a renderer; an unknown name yields the zeroed default colour.
    /// </summary>
    public bool GetPerMaterialProperty(string name, out Color value)
    {
        value = Color.black;
        if (!this.InitialiseRendererVariables())
        {
            return false;
        }

        int index = this.GetMaterialPropertyIndex(name);
        value = this.uiPropertyValues[index].Colour;
        return true;
    }

    /// <summary>
    /// Like the colour overload, an unknown name yields 0 and still returns true.
    /// </summary>
    public bool GetPerMaterialProperty(string name, out float value)
    {
        value = 0.0f;
        if (!this.InitialiseRendererVariables())
        {
            return false;
        }

        int index = this.GetMaterialPropertyIndex(name);
        value = this.uiPropertyValues[index].Float;
        return true;
    }

    /// <summary>
    /// Checks the name map without allocating; removed names still count.
    /// </summary>
    public bool HasPerMaterialProperty(string name)
    {
        if (!this.InitialiseRendererVariables())
        {
            return false;
        }

        return this.uiPropertyIndex.ContainsKey(name);
    }

    /// <summary>
    /// Each Apply overload stores the value, enables the slot and rebuilds the block unless a queue
    /// is open.
    /// </summary>
    public void ApplyPerMaterialProperty(string name, float value)
    {
        if (!this.InitialiseRendererVariables())
        {
            return;
        }

        int index                            = this.GetMaterialPropertyIndex(name);
        this.uiPropertyValues[index].Enabled = true;
        this.uiPropertyValues[index].isFloat = true;
        this.uiPropertyValues[index].Float   = value;
        this.FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Color value)
    {
        if (!this.InitialiseRendererVariables())
        {
            return;
        }

        int index                               = this.GetMaterialPropertyIndex(name);
        this.uiPropertyValues[index].Enabled    = true;
        this.uiPropertyValues[index].isColour   = true;
        this.uiPropertyValues[index].Colour     = value;
        this.FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Texture2D value)
    {
        if (!this.InitialiseRendererVariables())
        {
            return;
        }

        int index                               = this.GetMaterialPropertyIndex(name);
        this.uiPropertyValues[index].Enabled    = true;
        this.uiPropertyValues[index].isTexture  = true;
        this.uiPropertyValues[index].Texture    = value;
        this.FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Vector4 value)
    {
        if (!this.InitialiseRendererVariables())
        {
            return;
        }

        int index                               = this.GetMaterialPropertyIndex(name);
        this.uiPropertyValues[index].Enabled    = true;
        this.uiPropertyValues[index].isVector   = true;
        this.uiPropertyValues[index].Vector     = value;
        this.FinaliseAndSetMaterialProperties();
    }

    public void ApplyPerMaterialProperty(string name, Matrix4x4 value)
    {
        if (!this.InitialiseRendererVariables())
        {
            return;
        }

        int index                               = this.GetMaterialPropertyIndex(name);
        this.uiPropertyValues[index].Enabled    = true;
        this.uiPropertyValues[index].isMatrix   = true;
        this.uiPropertyValues[index].Matrix     = value;
        this.FinaliseAndSetMaterialProperties();
    }
    #endregion

    #region Getters/Setters
    /// <summary>
    /// Initialises renderer state before returning it; null when the object has none.
    /// </summary>
    public Renderer Renderer
    {
        get
        {
            this.InitialiseRendererVariables();
            return this.uiRenderer;
        }
    }
    #endregion
    #region Special Effects
    /// <summary>
    /// Creates the effect list on first use; alternateLane puts the effect on lane 1 instead of 0,
    /// added with the UniqueAndOverwrite rule.
    /// </summary>
    public void PlayUISpecialEffect(Activity<UserInterfaceObject> effect, bool alternateLane = false)
    {
        if(this.uiSpecialEffects == null)
        {
            this.uiSpecialEffects = new ActivityList<UserInterfaceObject>(this, UnityEvents.Instance, 2);
            //Currently our activity list is just a normal bucket, but for special effects we may want to do something
            //here.
            this.uiSpecialEffects.OnActivityEnd += delegate (Activity<UserInterfaceObject> a)
            {

            };
        }

        this.uiSpecialEffects.Add(effect, alternateLane ? 1 : 0, ActivityList<UserInterfaceObject>.AddActivityRules.UniqueAndOverwrite, 0);
    }

    /// <summary>
    /// Does nothing if no effect has ever been played.
    /// </summary>
    public void StopUISpecialEffect<T>() where T : Activity<UserInterfaceObject>
    {
        if(this.uiSpecialEffects == null)
        {
            return;
        }

        this.uiSpecialEffects.RemoveAllActivitiesOfType<T>();
    }

    public bool IsUISpecialEffectPlaying<T>() where T : Activity<UserInterfaceObject>
    {
        if (this.uiSpecialEffects == null)
        {
            return false;
        }

        return this.uiSpecialEffects.IsPerformingActivity<T>();
    }

    /// <summary>
    /// Returns null when no effect has been played or none of type T is running.
    /// </summary>
    public T GetUISpecialEffect<T>() where T : Activity<UserInterfaceObject>
    {
        if (this.uiSpecialEffects == null)
        {
            return default(T);
        }

        return this.uiSpecialEffects.GetPerformingActivity<T>();
    }
    #endregion Special Effects

    #region Virtual Methods
    protected virtual void OnUserInterfaceObjectMouseExit()
    {

    }

    protected virtual void OnUserInterfaceObjectMouseOver()
    {

    }

    protected virtual void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
    {

    }

    protected virtual void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
    {
    
    }

    protected virtual void OnUserInterfaceObjectAwake()
    {
        
    }

    protected virtual void OnUserInterfaceObjectStart()
    {
        
    }

    protected virtual void OnUserInterfaceObjectDestroy()
    {
        
    }

    protected virtual void OnUserInterfaceObjectLateUpdate()
    {
        
    }

    protected virtual void OnUserInterfaceObjectUpdate()
    {

    }

    protected virtual void OnUserInterfaceObjectValidate()
    {
        
    }

    protected virtual void OnUserInterfaceDrawGizmos()
    {
        
    }

    protected virtual void OnUserInterfaceDrawGizmosSelected()
    {
        
    }

    protected virtual void OnUserInterfaceRenderObject()
    {
        
    }

    protected virtual void OnUserInterfaceEnable()
    {
        
    }

    protected virtual void OnUserInterfaceDisable()
    {
        
    }

    protected virtual void OnResolutionChange()
    {
        
    }
    #endregion Virtual Methods

    #region Public User Interface Object Methods
    /// <summary>
    /// Select and Deselect just forward to the overridable hooks below.
    /// </summary>
    public void Select()
    {
        this.OnUserInterfaceObjectSelection();
    }

    public void Deselect()
    {
        this.OnUserInterfaceObjectDeselection();
    }
    #endregion
    #region Overridable Methods (Instance Based)
    protected virtual void OnUserInterfaceObjectSelection()
    {

    }

    protected virtual void OnUserInterfaceObjectDeselection()
    {

    }

    //We've had to add this, as the DestroyAll is run when we go back to the crew select screen, but
    //we don't destroy and recreate them all. So we need a way to reset them back to nothing any time
    //we go back to a screen they were the parent of, to save time and prefabbing everything.
    public virtual void ResetUserInterfaceObject()
    {
        
    }
    #endregion
}
