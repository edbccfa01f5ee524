using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Combat;

/// <summary>
/// The Sentinel turret game entity.
/// </summary>
public class SentinelGameEntity : GameEntity, IGameEntityInteractable, IGameEntityHackable, IGameEntityPathCollider, ICombatAttacker, ICombatTarget, IGameEntityPowered
{
    #region Fields
    private const float startingHealth = 50f;
    private const float healthMultiplier = 0.35f;

    // Health scales with mission completion.
    private float currentHealth = startingHealth;
    private float maximumHealth = startingHealth;

    // Sentinel strength follows the power available in its partition.
    private const float sentinelStrengthModifier = 2500f;
    private float sentinelStrength = 1f;

    // Current attackers.
    private ICombatAttacker[] attackers = new ICombatAttacker[0];

    // Current activities this entity is performing.
    private ActivityList<SentinelGameEntity> activities = null;

    // Cached attack used by this sentinel.
    private Combat.Attack cachedAttack = null;
    #endregion

    #region Properties

    /// <summary>
    /// The current sentinel strength in the location (from 1 to 6).
    /// </summary>
    public float SentinelStrength
    {
        get
        {
            // sentinelStrength runs from 0.1 to 1 once the update loop has run, so this yields
            // about 1.5 to 6; before that it stays at its initial 1, giving 6.
            return 1f + Mathf.Lerp(0f, 5f, sentinelStrength);
        }
    }

    /// <summary>
    /// The scaled strength of the Sentinel from 0 to 1.
    /// </summary>
    public float SentinelStrengthScaled
    {
        get
        {
            // Dividing by 6 maps the top strength to 1; a strength of 3 gives 0.5. The clamp
            // guards values above 6 if sentinelStrength ever leaves 0..1.
            return Mathf.Clamp01(SentinelStrength / 6f);
        }
    }
    #endregion

    #region Activities
    /// <summary>
    /// Gets the activities.
    /// </summary>
    /// <value>The activities.</value>
    public ActivityList<SentinelGameEntity> Activities
    {
        get
        {
            return this.activities;
        }
    }
    #endregion

    #region Lifecycle methods
    /// <summary>
    /// Called when this engineered artifact has been inserted into the game.  Can be used as a constructor.
    /// </summary>
    protected override void OnStart()
    {
        //Construct the activities and initiate with the default activity.
        if (this.activities == null)
        {
            this.activities = new ActivityList<SentinelGameEntity>(this, TimeManager.Instance, 2);
        }
        // Clearing before adding makes OnStart repeatable when an entity is reused, so activities
        // from a previous lifetime do not carry over.
        this.activities.Clear();
        // Scanning is added before attacking; GetCurrentTarget, HasLineOfSight and IsInRange read
        // the scan activity, so the attack activity depends on it.
        activities.Add(new SentinelScanActivity(), 1, ActivityList<SentinelGameEntity>.AddActivityRules.UniqueAndOverwrite);
        activities.Add(new SentinelAttackEnemiesActivity(), 1, ActivityList<SentinelGameEntity>.AddActivityRules.UniqueAndOverwrite);

        // Compute health as a function of mission completed.
        this.maximumHealth = startingHealth;
        if (DomainGameEntity.CurrentDomain != null)
        {
            float numMissionsCompleted = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;
            // Each completed mission adds 35% of the base health: at mission index 4, 50 * (1 +
            // 0.35 * 4) = 120.
            this.maximumHealth *= 1f + healthMultiplier * numMissionsCompleted;
        }
        // The sentinel always starts at full health for its scaled maximum.
        this.currentHealth = maximumHealth;

        // Start a coroutine that will update the Sentinel Strength every so often.
        this.StartEntityLifetimeCoroutine(UpdateSentinelStrength());
    }

    IEnumerator UpdateSentinelStrength()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);
        while (true)
        {
            // Only run this while the location is loaded.
            if (didSentinelUpdate && LocationGameEntity.IsLocationLoaded)
            {
                // Compute the fraction of power available in the current location as an indicator to the current Sentinel strength.
                PartitionGameEntity p = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
                float fraction = LocationGameEntity.CurrentLocation.GetPowerInPartitionAsPercentage(p);
                // Lerp clamps its third argument to 0..1, so the result never drops below 0.1 or
                // exceeds 1. With 50% power and a location modifier of 100, the argument is 0.5
                // and strength is 0.55.
                this.sentinelStrength = Mathf.Lerp(0.1f, 1f, fraction * (LocationGameEntity.CurrentLocation.GetSentinelStrengthModifier() / 100f));
            }
            // The WaitForSeconds instance is created once and reused, so each pass waits about one
            // second without allocating a new yield object.
            yield return wait;
        }
    }

    private bool didSentinelUpdate = false;

    /// <summary>
    /// Called every game tick when the entity should update.
    /// </summary>
    protected override void OnGameTick()
    {
        // Only update the sentinels when one is near.
        if (activities != null)
        {
            // This is reset every tick so that the strength loop sees it true only when this tick
            // found an agent nearby.
            didSentinelUpdate = false;
            var hasBeenSpottedOrNear = false;
            var agents = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
            var position = transform.position;
            foreach (var agent in agents)
            {
                var distance = Vector3.Distance(agent.transform.position, position);
                // 8 is the proximity radius in world units; agents further away leave the
                // sentinel's activities idle.
                if (distance <= 8)
                {
                    hasBeenSpottedOrNear = true;
                    // One nearby agent is enough, so the search stops at the first match.
                    break;
                }
            }
            
            if (hasBeenSpottedOrNear)
            {
                didSentinelUpdate = true;
                activities.UpdateActivities();
            }
        }
    }
    #endregion

    #region Location Methods
    /// <summary>
    /// Adds the sentinels to location.  
    /// </summary>
    /// <param name="location">Location.</param>
    public static void AddSentinelsToLocation(LocationGameEntity location)
    {
        // Add the Sentinels.
        foreach (KeyValuePair<Point, ArtifactGameModel> sentinelLoc in location.GetSentinelsAtPoints())
        {
            Point point = sentinelLoc.Key;
            ArtifactGameModel sentinelModel = sentinelLoc.Value;
            PartitionGameEntity partition = location.GetPartitionForModelPoint(point);
            // Sentinels are never placed in corridors or in partitions that cannot be reached.
            if (!partition.IsCorridor && partition.IsAccessible)
            {
                EntityManager.GetNewGameEntityForWorld<SentinelGameEntity>(location.EntityAnchor.transform, location.ModelToWorldPosition(point), sentinelModel);
            }
        }
    }
    #endregion

    #region Player Viewing methods
    /// <summary>
    /// Called when this artifact is first sighted by the player.
    /// </summary>
    public override void OnFirstSightingByPlayer()
    {
        this.GetUserInterfaceObject<SentinelUserInterfaceObject>().RevealSentinel();
    }
    #endregion

    #region Hack Methods
    public bool IsHackedSentinel
    {
        get
        {
            ArtifactGameModel model = this.GetGameModel<ArtifactGameModel>();
            if (model == null)
            {
                return false;
            }
            return model.GetHackState() == HackableStates.FRIENDLY;
        }
    }

    /// <summary>
    /// Gets a valid value indicating whether the entity is presently interactable.
    /// </summary>
    /// <value><c>true</c> if this instance is interactable; otherwise, <c>false</c>.</value>
    bool IGameEntityInteractable.IsInteractable
    {
        get { return true; }
    }

    /// <summary>
    /// Gets the interaction text.
    /// </summary>
    /// <returns>The interaction text.</returns>
    string IGameEntityInteractable.UpdateInteractionText()
    {
        // Any hack state other than NOT_FRIENDLY, including the broken transition states, offers
        // "Release".
        if (this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.NOT_FRIENDLY)
        {
            return "Control";
        }
        return "Release";
    }

    /// <summary>
    /// Processes the interaction option.
    /// </summary>
    /// <returns>The interaction option.</returns>
    /// <param name="option">Option.</param>
    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        // Interaction does nothing outside the map hacking state; null means no follow-up options.
        if (GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
        }
        return null;
    }

    /// <summary>
    /// Gets the valid game states that this entity might respond to.  Return null for any state transition.
    /// </summary>
    /// <returns>The valid game states.</returns>
    Type[] IGameEntityInteractable.GetValidGameStates()
    {
        return new Type[1] { typeof(MapHackingGameState) };
    }

    /// <summary>
    /// Called when the mouse hovers over this artifact.
    /// </summary>
    void IGameEntityInteractable.OnInteractionMouseOver()
    {
        if (GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            NetworkNodeUserInterfaceObject.SetCurrentHackableEntity(this);
        }
    }

    /// <summary>
    /// Called when the mouse exits the hover area of this artifact.
    /// </summary>
    void IGameEntityInteractable.OnInteractionMouseExit()
    {
        if (GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            NetworkNodeUserInterfaceObject.ClearCurrentHackableEntity();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is cursor interactor only.
    /// </summary>
    /// <value><c>true</c> if this instance is cursor interactor only; otherwise, <c>false</c>.</value>
    bool IGameEntityInteractable.IsCursorInteractorOnly
    {
        get { return false; }
    }

    /// <summary>
    /// Gets the default interaction.
    /// </summary>
    /// <returns>The default interaction.</returns>
    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get { return null; }
    }

    /// <summary>
    /// Returns an enumerator containing the possible interactions on this game ent
    /// </summary>
    /// <returns>The possible interactions.</returns>
    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        return null;
    }

    /// <summary>
    /// Gets the possible unoccupied positions to operate this artifact in.
    /// </summary>
    /// <returns>The accessible points.</returns>
    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        return null;
    }

    /// <summary>
    /// Gets the interactor world origin.
    /// </summary>
    /// <value>The interactor world origin.</value>
    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        get { return new Vector3(0f, 0.115f, 0f); }
    }

    /// <summary>
    /// Called when a hack is successfully executed on this node.
    /// </summary>
    /// <param name="hackSkill">The effective hacking skill.</param>
    void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
    {
        HackableStates currentState = this.GetGameModel<ArtifactGameModel>().GetHackState();
        // A hack switches the sentinel's side directly, so IsHacked follows at once.
        this.GetGameModel<ArtifactGameModel>().SetHackState(currentState == HackableStates.NOT_FRIENDLY ? HackableStates.FRIENDLY : HackableStates.NOT_FRIENDLY, false);
    }

    /// <summary>
    /// Called when a hack is successfully undone on this node.
    /// </summary>
    void IGameEntityHackable.OnUndoneHack()
    {
        // Do nothing.
    }
        
    /// <summary>
    /// Gets the partition that this node is physically located in for purposes of reputation change mechanics.
    /// </summary>
    /// <value>The occupied partition.</value>
    PartitionGameEntity IGameEntityHackable.OccupiedPartition
    {
        get { return LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position); }
    }

    /// <summary>
    /// Gets a value indicating whether the hack's center point should be set to a specified overriden position.  Useful for artifacts that don't have their actual position at their center (e.g. the sweep node)
    /// </summary>
    /// <value><c>true</c> if use hack position override; otherwise, <c>false</c>.</value>
    bool IGameEntityHackable.UseHackPositionOverride
    {
        get { return false; }
    }

    /// <summary>
    /// Gets the hack position override.
    /// </summary>
    /// <value>The hack position override.</value>
    Vector3 IGameEntityHackable.HackPositionOverride
    {
        get { return Vector3.zero; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is hacked.
    /// </summary>
    /// <value><c>true</c> if this instance is hacked; otherwise, <c>false</c>.</value>
    bool IGameEntityHackable.IsHacked
    {
        get { return this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.FRIENDLY; }
    }

    /// <summary>
    /// Resets the hack to its original state.
    /// </summary>
    void IGameEntityHackable.ResetHack()
    {
        ArtifactGameModel model = this.GetGameModel<ArtifactGameModel>();
        HackableStates originalState = model.GetDefaultHackState();
        model.SetHackState(originalState, false);
    }

    /// <summary>
    /// Gets the hack challenge score for this artifact.
    /// </summary>
    /// <value>The hack challenge score.</value>
    float IGameEntityHackable.HackChallengeScore
    {
        get
        {
            int timesToDot;
            // Only the out count is used as the challenge score; the return value of
            // GetHackChallenge is ignored.
            ArtifactGameEntity.GetHackChallenge(this, out timesToDot);
            return timesToDot;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this network node can be hacked.
    /// </summary>
    /// <value><c>true</c> if this instance can be hacked; otherwise, <c>false</c>.</value>
    bool IGameEntityHackable.CanBeHacked
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets or sets the hack resistance override.
    /// </summary>
    /// <value>The hack resistance.</value>
    float IGameEntityHackable.HackResistance
    {
        get;
        set;
    }
    #endregion

    #region Path Collision
    /// <summary>
    /// Gets a valid value indicating whether the entity is presently collidable
    /// </summary>
    /// <value><c>true</c> if this instance is collidable; otherwise, <c>false</c>.</value>
    bool IGameEntityPathCollider.IsCollidable
    {
        get { return true; }
    }

    /// <summary>
    /// Gets a valid value indicating whether the entity's position is static for the entirety of the game.  Certain collision optimizations can be made for static objects.
    /// </summary>
    /// <value><c>true</c> if this instance is static; otherwise, <c>false</c>.</value>
    bool IGameEntityPathCollider.IsStatic
    {
        get { return true; }
    }

    /// <summary>
    /// Gets the position of the collider prop.
    /// </summary>
    /// <value>The position.</value>
    Point IGameEntityPathCollider.Position
    {
        get { return LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position); }
    }

    /// <summary>
    /// Check whether or not this interactable should be visible or interactable right now
    /// </summary>
    /// <returns><c>true</c>, if interaction visibility was checked, <c>false</c> otherwise.</returns>
    bool IGameEntityInteractable.CheckInteractionVisibility()
    {
        // Once friendly, the sentinel offers no interaction and cannot be hacked back through the
        // cursor.
        if (this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.FRIENDLY)
        {
            return false;
        }
        return true;
    }
    #endregion

    #region Combat

    Combat.Attack ICombatAttacker.GetAttack()
    {
        if (cachedAttack == null)
        {
            // The attack is built once from the artifact model and reused for the entity's
            // lifetime, so later model changes do not reach it.
            cachedAttack = AgentGameEntity.CreateAttackFromArtifact(this.GetGameModel<ArtifactGameModel>());

            // It's nicer if the beams start at the origin of the turret base.
            var beam = cachedAttack as Combat.BeamAttack;
            if (beam != null)
            {
                beam.UseStartingOrigin = true;
            }
        }
        return cachedAttack;
    }

    bool ICombatAttacker.HasLineOfSight(ICombatTarget target)
    {
        if (activities == null)
        {
            return false;
        }

        var game_entity = target as GameEntity;
        if (game_entity == null)
        {
            return false;
        }

        // This assumes the scan activity is being performed; a null result here would throw,
        // unlike GetCurrentTarget, which checks for it.
        var scanner = activities.GetPerformingActivity<SentinelScanActivity>();
        return scanner.CanSee(game_entity);
    }

    bool ICombatAttacker.IsInRange(ICombatTarget target, out float distance)
    {
        distance = Vector3.Distance(this.transform.position, target.Position);
        // Range is governed by line of sight alone; the distance is reported but not limited.
        return (this as ICombatAttacker).HasLineOfSight(target);
    }

    float ICombatAttacker.GetThreatAssessment(ICombatTarget target)
    {
        // Threat is the distance weighted by the target's health.
        var distance = Vector3.Distance((this as ICombatAttacker).Position, target.Position);
        var health = target.Health;
        // Near, weakened targets score lowest, e.g. 4 units * 10 health = 40 against 2 units * 50
        // = 100.
        return distance * health;
    }

    Vector3 ICombatAttacker.Position
    {
        get { return this.transform.position; }
    }

    bool ICombatAttacker.HasAttackChanged
    {
        get { return false;}
    }

    void ICombatAttacker.AcceptAttackChange()
    {
    }

    bool ICombatAttacker.IsSafeToAttack(ICombatTarget target)
    {
        return true;
    }

    bool ICombatAttacker.CanAttack(Combat.Attack attack)
    {
        return true;
    }

    void ICombatAttacker.OnPostAttack(Combat.Attack attack)
    {
    }

    Combat.Attack ICombatAttacker.GetCloseCombatAttack()
    {
        // The Sentinel cannot defend itself in melee.
        return null;
    }

    Combat.AttackerReactionRules ICombatAttacker.CurrentAttackReactionRule
    {
        // ShootFirst is always reported and assignments are ignored.
        get { return AttackerReactionRules.ShootFirst; }
        set { /* No reaction change applies to Sentinels. */ }
    }

    IEnumerable<ICombatAttacker> ICombatTarget.Attackers
    {
        get { return this.attackers; }
    }

    void ICombatTarget.AddAttacker(ICombatAttacker attacker)
    {
        // Not interested in attackers.
    }

    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker)
    {
        // Not interested in attackers.
    }

    /// <summary>
    /// The defence profile is built once and cached; bonuses changed on the model afterwards are
    /// not reflected.
    /// </summary>
    private Combat.Defence cachedDefense = null; 
    Combat.Defence ICombatTarget.GetDefence()
    {
        if (cachedDefense == null)
        {
            // Base defence is normal.
            var artifactModel = this.GetGameModel<ArtifactGameModel>(); 

            var defence_profile = new DefaultDefence();
            // All defensive damage-method bonuses are summed into one base value.
            var base_defence = (float)artifactModel.GetDefensiveDamageMethodBonuses().Sum(x => x.Value);
            const float health = 0;
            defence_profile.SetDefenceParameters(base_defence, health);

            // Natural resistances.
            foreach (var effect in artifactModel.GetDefensiveDamageEffectBonuses())
            {
                defence_profile.AddResistanceProfile(effect.Key, effect.Value);
            }
            
            cachedDefense = defence_profile;
        }
        return cachedDefense;
    }

    void ICombatTarget.TakeDamage(float damage)
    {
        // Play a local effect.
        this.GetUserInterfaceObject<SentinelUserInterfaceObject>().DoTakeDamageFlash();

        // Reduce health.
        this.currentHealth = Mathf.Max(0f, currentHealth - damage);

        // Check for a target if we're hacked.
        if (this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.FRIENDLY)
        {
            var deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
            foreach (var deadnaut in deadnauts)
            {
                ICombatTarget current = null;
                // The loop stops after the first match, since one revert is enough.
                if (((ICombatAttacker)deadnaut).GetCurrentTarget(out current) && current == this)
                {
                    this.GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.NOT_FRIENDLY, false);
                    break;
                }
            }
        }

        // Check whether or not we need to destroy it.
        if (this.currentHealth == 0f)
        {
            // Do a bunch of damage to the room.
            PartitionGameEntity p = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
            // Ten blast hits are applied in turn, so the room takes ten times the structural
            // damage of a single blast.
            for (int i = 0; i < 10; i++)
            {
                p.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
            }

            // Untagging and removing the placed artifact happen before Recycle, matching Delete,
            // so no tag or artifact record outlives the entity.
            TagViewControl.UntagGameObject(this.gameObject);
            ArtifactGameEntity.RemovePlacedArtifactFromLocation(this.GetGameModel<ArtifactGameModel>());

            // Fade out the turret and its base.
            var locationInterface = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
            var sentinelInterface = this.GetUserInterfaceObject<SentinelUserInterfaceObject>();

            // Shared materials are read so the fade copies the turret's current alpha and colour
            // rather than creating a new material instance.
            var turretMaterial = sentinelInterface.Turret.GetComponent<MeshRenderer>().sharedMaterial;
            locationInterface.PlayFadeOutAnimationForMeshAndMaterial(
                sentinelInterface.Turret.GetComponent<MeshFilter>().sharedMesh,
                turretMaterial,
                turretMaterial.GetFloat("_Alpha"),
                turretMaterial.GetColor("_Color"),
                sentinelInterface.Turret.transform.position,
                sentinelInterface.Turret.transform.rotation);

            var baseMaterial = sentinelInterface.Base.GetComponent<MeshRenderer>().sharedMaterial;
            locationInterface.PlayFadeOutAnimationForMeshAndMaterial(
                sentinelInterface.Base.GetComponent<MeshFilter>().sharedMesh,
                baseMaterial,
                baseMaterial.GetFloat("_Alpha"),
                baseMaterial.GetColor("_Color"),
                sentinelInterface.Base.transform.position,
                sentinelInterface.Base.transform.rotation);

            // Recycle comes last because the fade setup above still reads this entity's interface
            // objects.
            Recycle(false);
        }
    }

    /// <summary>
    /// Applies any effects that this attack might inflict.
    /// </summary>
    /// <param name="attack">Attack.</param>
    void ICombatTarget.ApplyAttackEffects(Combat.Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile)
    {
    }

    bool ICombatTarget.IsValidTarget
    {
        get
        {
            // A destroyed sentinel stops being a target at once, even before it is recycled.
            if (this.currentHealth == 0f)
            {
                return false;
            }
            if (!EntityManager.DoesEntityExist(this))
            {
                return false;
            }

            return true;
        }
    }

    bool ICombatAttacker.IsValidAttacker
    {
        // The sentinel can attack only while it is itself a valid target.
        get { return (this as ICombatTarget).IsValidTarget; }
    }

    Vector3 ICombatTarget.Position
    {
        get
        {
            // The aim point is raised 0.08 along the sentinel's up axis, above its base origin.
            return this.transform.position + this.transform.up * .08f;
        }
    }

    bool ICombatTarget.DoHitCheck(Projectile projectile)
    {
        var collider = GetComponent<BoxCollider>();
        if (collider == null)
        {
            return false;
        }

        // If the projectile is within this bounds of the collider, it is always true.
        if (collider.bounds.Contains(projectile.Position))
        {
            return true;
        }

        // Check if any part of the projectile line segment may intersect in-flight.
        var end = projectile.Position + projectile.Direction*projectile.CollisionPositionOffset;
        var length = Vector3.Distance(projectile.PreviousPosition, end);
        // A zero-length segment cannot be raycast and is treated as a miss.
        if (length > 0)
        {
            // Construct the collision ray.
            var hit_ray = new Ray(end, projectile.ReverseDirection);
            if (hit_ray.direction == Vector3.zero)
            {
                return false;
            }
            
            // Check whether or not the point overlaps this collider.
            RaycastHit hit;
            return collider.Raycast(hit_ray, out hit, length);
        }

        return false;
    }

    float ICombatTarget.Health
    {
        get { return currentHealth; }
    }

    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker)
    {
        // If we're hacked, then deadnaut agents are not hostile.
        if (this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.FRIENDLY && attacker is DeadnautAgentGameEntity)
        {
            return false;
        }

        // Normal mode, sentinel units are NOT hostile to other sentinel units.
        if (this.GetGameModel<ArtifactGameModel>().GetHackState() != HackableStates.FRIENDLY && attacker is SentinelGameEntity)    
        {
            return false;
        }

        return true;
    }

    bool ICombatAttacker.GetCurrentTarget(out ICombatTarget target)
    {
        target = null;
        if (this.Activities == null)
        {
            return false;
        }

        var scan_activity = this.Activities.GetPerformingActivity<SentinelScanActivity>();
        if (scan_activity == null)
        {
            return false;
        }

        target = scan_activity.CurrentTarget as ICombatTarget;
        if (target == null)
        {
            return false;
        }

        return true;
    }

    #endregion
    /// <summary>
    /// Delete this game entity.  Also cleans up visual effects and other messy things.
    /// </summary>
    public override void Delete()
    {
        // Deleting twice is a no-op once the entity no longer exists.
        if (!EntityManager.DoesEntityExist(this))
        {
            return;
        }
        TagViewControl.UntagGameObject(this.gameObject);
        ArtifactGameEntity.RemovePlacedArtifactFromLocation(this.GetGameModel<ArtifactGameModel>());
        Recycle(false);
    }

    #region Power Methods

    /// <summary>
    /// Gets the strength of the power source.  Should return value from 0-1.  
    /// </summary>
    float IGameEntityPowered.CurrentPowerLevel
    {
        get
        {
            // An unloaded location or a destroyed entity reports no power.
            if (!LocationGameEntity.IsLocationLoaded || MonoBehaviourBase.IsNullOrDestroyed(this))
            {
                return 0f;
            }

            // NOTE: This has to be negative, in case we are still triggering it during damage events.
            var this_partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
            if (LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(this_partition))
            {
                // A damaged power partition reports -1, below the normal 0 to 1 range, so callers
                // can tell it apart from merely low power.
                return -1f;
            }
            // This is the 0.1 to 1 value from the update loop, not the 1 to 6 SentinelStrength.
            return this.sentinelStrength;
        }
    }

    Vector3 IGameEntityPowered.PowerPointWorldOffset
    {
        get { return Vector3.zero; }
    }

    #endregion
}
