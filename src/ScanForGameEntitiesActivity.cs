/*
 * Every 0.2 seconds, decides which entities of the registered types the owning agent can see. For
 * each entity it walks the points the entity is visible from, giving up at the first point out of
 * range, and tests line of sight with the location's visibility cache switched on for the whole
 * pass. With detection profiles on, agents of another type build up an awareness score that must
 * reach 0.9 before they count as seen; all other entities count as seen at the first clear point.
 * Seen entities are passed to SeeGameEntity, unseen ones to UnSeeGameEntity with their score
 * decayed. Recognition spreads to other agents' instances through MakeAwareOfEntityImmediately.
 * OnStart must run before OnUpdate, because it caches the agent and builds the type arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Scans visible game entities and determines which ones are worth reporting to the player.
/// </summary>
public class ScanForGameEntitiesActivity : Activity<AgentGameEntity>
{
    #region Fields
    /// <summary>
    /// The maximum distance to see stuff.
    /// </summary>
    private const float maximumDistance = 10f;
    
    /// <summary>
    /// Bit mask for the default physics layer; it is stored as the layer value for any type
    /// registered without a non-negative layer.
    /// </summary>
    private int layerMask = 1 << PhysicsExtensions.Layers.DefaultLayer;
    
    /// <summary>
    /// The scannable game entities.
    /// </summary>
    private Dictionary<Type, int> scannableGameEntities = new Dictionary<Type, int>(ReflectionUtilities.TypeComparer.Comparer);
    
    /// <summary>
    /// Same as scannableGameEntities, but array.
    /// </summary>
    private Type[] scannableGameEntitiesArray;
    
    /// <summary>
    /// The game entity layer mask array.
    /// </summary>
    private int[] gameEntityLayerMaskArray;

    /// <summary>
    /// The agent.
    /// </summary>
    private AgentGameEntity agent;
    
    // Scores how aware agents are of the player
    // Should only be used with detection profiles on
    private Dictionary<AgentGameEntity, float> awarenessScores = new Dictionary<AgentGameEntity, float>();
    /// <summary>
    /// The detection rate is divided by this value, so a rate of 0.001 with a deltaTime of 0.2 adds
    /// 0.001 / 0.008 * 0.2 = 0.025 to a score.
    /// </summary>
    public const float AwarenessScoreMultiplier = 0.008f;
    /// <summary>
    /// Score lost per unit of deltaTime while an entity is out of sight; a score of 0.5 with a
    /// deltaTime of 0.2 drops to 0.494.
    /// </summary>
    private const float awarenessDecay = 0.03f;

    /// <summary>
    /// When false, any entity in clear view is recognised at once, and both MakeAwareOfEntity
    /// methods leave the scores untouched.
    /// </summary>
    private bool useAgentDetectionProfiles;
    #endregion

    #region Constructor(s)
    /// <summary>
    /// Initializes a new instance of the <see cref="ScanForGameEntitiesActivity"/> class.
    /// </summary>
    /// <param name="useDetectionProfiles">If set to <c>true</c> use detection profiles.</param>
    public ScanForGameEntitiesActivity(bool useDetectionProfiles)
    {
        useAgentDetectionProfiles = useDetectionProfiles;
    }
    #endregion

    #region Type check for max detection score
    /// <summary>
    /// Gets the highest awareness score for type.
    /// </summary>
    /// <returns>The highest awareness score for type.</returns>
    public float GetHighestAwarenessScoreForType<T>()
        where T : GameEntity
    {
        // Starts at 0, so 0 is returned when no stored agent is a live T.
        float highest = 0f;
        
        foreach (var pair in awarenessScores)
        {
            // Entries below the best found so far are skipped before the more costly type and
            // existence checks.
            if (highest > pair.Value)
            {
                continue;
            }
            
            // Casting through object lets the agent key be tested against the type parameter;
            // agents that are not a T, or that no longer exist, are ignored.
            var gameEntity = (object)pair.Key as T;
            
            if (gameEntity == null || !EntityManager.DoesEntityExist(gameEntity))
            {
                continue;
            }
            
            highest = pair.Value;
        }
        
        return highest;
    }
    #endregion

    #region Get awareness score
    /// <summary>
    /// Gets the awareness score for agent.
    /// </summary>
    /// <returns>The awareness score for agent.</returns>
    /// <param name="entity">Entity.</param>
    public float GetAwarenessScoreForAgent(AgentGameEntity entity)
    {
        // Agents never scored return 0, because the failed lookup leaves the default in place.
        float score = 0f;
        awarenessScores.TryGetValue(entity, out score);
        return score;
    }
    #endregion

    /// <summary>
    /// Adds a scannable game entity.
    /// </summary>
    /// <param name="layer">Layer.</param>
    public void AddScannableGameEntity<T>(int layer = -1) 
        where T : GameEntity
    {
        // A negative layer means the caller gave none, so the default layer mask is used.
        Type t = typeof(T);
        
        if (layer < 0)
        {
            layer = layerMask;
        }
        
        // Registering a type twice keeps the first layer it was given.
        if (!scannableGameEntities.ContainsKey(t))
        {
            scannableGameEntities.Add(t, layer);
        }
        
        // Before start, OnStart builds the arrays; after start they are rebuilt here so that the
        // next update scans the new type.
        if (HasStarted)
        {
            UpdateArrays();
        }
    }
    
    /// <summary>
    /// Updates the arrays.
    /// </summary>
    private void UpdateArrays() 
    {
        // Both arrays are filled from the same enumeration, so index i in each belongs to the same
        // type.
        scannableGameEntitiesArray = new Type[scannableGameEntities.Count];
        gameEntityLayerMaskArray = new int[scannableGameEntities.Count];
        int i = 0;
        foreach (var pair in scannableGameEntities)
        {
            scannableGameEntitiesArray[i] = pair.Key;
            gameEntityLayerMaskArray[i] = pair.Value;
            i++;
        }
    }
    
    /// <summary>
    /// Raises the initialisation event.
    /// </summary>
    /// <param name="blocking">If set to <c>true</c> blocking.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="startDelay">Start delay.</param>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.2f;
        startDelay = 0f;
    }
    
    /// <summary>
    /// Raises the start event.
    /// </summary>
    /// <param name="list">List.</param>
    /// <param name="activityTarget">Activity target.</param>
    /// <param name="time">Time.</param>
    /// <param name="deltaTime">Delta time.</param>
    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // The agent is cached here; OnUpdate reads its position and records sightings on it, and
        // uses activityTarget for the type checks.
        agent = activityTarget;
        UpdateArrays();
    }
    
    /// <summary>
    /// Raises the update event.
    /// </summary>
    /// <returns><c>true</c> if the activity has finished, <c>false</c> otherwise.</returns>
    /// <param name="list">List.</param>
    /// <param name="activityTarget">Activity target.</param>
    /// <param name="time">Time.</param>
    /// <param name="deltaTime">Delta time.</param>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        Vector3 startPosition = agent.transform.position;
        
        var currentLocation = LocationGameEntity.CurrentLocation;
        
        var ui = currentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
        
        float AgentVisualRange = activityTarget.GetVisualRange();
        
        // Caching is switched on only for this pass and switched off again after the loops.
        currentLocation.EnableCachedVisibilityChecks();
        
        var agentIsInFormation = false;
        
        // Formation only matters for Deadnauts and later multiplies awareness gain by 1.5.
        if (activityTarget is DeadnautAgentGameEntity && (activityTarget as DeadnautAgentGameEntity).InFormation())
        {
            agentIsInFormation = true;
        }
        
        // First loop through and handle entity awareness of game entities
        for (var i = 0; i < scannableGameEntitiesArray.Length; i++)
        {
            foreach (var entity in EntityManager.GetEntitiesOfType(scannableGameEntitiesArray[i]))
            {
                if (entity == agent)
                {
                    continue;
                }
                
                // Has this agent seen this entity
                bool hasSeen = false;
                
                // True if this entity (player agent) is now aware of observed entity
                bool hasRecognised = false;
				
                AgentGameEntity entityAsAgentGameEntity = entity as AgentGameEntity;

                // Treating these agent kinds as non-agents sends them down the plain branch, where
                // they are recognised as soon as any point is in clear view, and no score is kept
                // for them.
                if (entityAsAgentGameEntity is AlienAgentGameEntity || entityAsAgentGameEntity is GhostAgentGameEntity || entityAsAgentGameEntity is LureAgentGameEntity || entityAsAgentGameEntity is CapturedDeadnautAgentGameEntity)
                {
                    entityAsAgentGameEntity = null;
                }
                    
                // The loop stops at the first point at or beyond the visual range or more than 10
                // units away, so points after it are never tested.
                foreach (var entityPoint in entity.GetPointsVisibleFrom())
                {
                    bool isBlocked = false;
                    
                    float distance = Vector3.Distance(startPosition, entityPoint);
                    
                    if (distance >= AgentVisualRange || distance > maximumDistance)
                        break;
                        
                    // A point counts only when the check succeeds and reports no blocker.
                    bool shouldSee = currentLocation.AreWorldPointsVisible(startPosition, entityPoint, out isBlocked);
                    
                    bool recognisedEntity = false;
                    
                    if (shouldSee && !isBlocked)
                    {
                        // Only agents of a different type from the observer go through the
                        // awareness score; same-type agents and non-agents are recognised at once.
                        if (useAgentDetectionProfiles && entityAsAgentGameEntity != null && entityAsAgentGameEntity.GetType() != agent.GetType())
                        {
                            // Determine agent awareness of the player

                            if (entityAsAgentGameEntity != null && entityAsAgentGameEntity.GetGameModel<AgentGameModel>() != null)
                            {
                                float currentRecognitionScore = 0f;

                                // Set the score
                                bool hasScanItem = awarenessScores.TryGetValue(entityAsAgentGameEntity, out currentRecognitionScore);
                                
                                if (!hasScanItem)
                                {
                                    // Ensures that a first sighting starts its score from zero.
                                    awarenessScores.Add(entityAsAgentGameEntity, 0f);
                                }
                                
                                float recognitionAmount = AgentGameEntity.GetDetectionRate(agent.GetDetectionThreshold(), entityAsAgentGameEntity) / ScanForGameEntitiesActivity.AwarenessScoreMultiplier * deltaTime;

                                // Very close targets are noticed faster: a distance of 0 gives 2.5
                                // times the gain, 0.125 gives 1.75 times, and 0.25 or more gives
                                // no bonus.
                                if (distance <= 0.25f)
                                {
                                    recognitionAmount *= Mathf.Lerp(2.5f,1f,distance / 0.25f);
                                }

                                // The bonuses stack, so a moving target seen by a Deadnaut in
                                // formation gains 1.25 * 1.5 = 1.875 times as much.
                                if (entityAsAgentGameEntity.IsMoving)
                                {
                                    recognitionAmount *= 1.25f;
                                }

                                if (agentIsInFormation)
                                {
                                    recognitionAmount *= 1.5f; // Multi-agent spotting bonus
                                }

                                // The score is capped at 1; 0.95 plus a gain of 0.1 stays at 1.
                                currentRecognitionScore = Mathf.Min(1f, currentRecognitionScore + recognitionAmount);
                                awarenessScores[entityAsAgentGameEntity] = currentRecognitionScore;

                                // Uses the same 0.9 threshold as MakeAwareOfEntity.
                                if (currentRecognitionScore >= 0.9f)
                                {
                                    recognisedEntity = true;
                                }
                                else
                                {
                                    recognisedEntity = false;
                                }

                                // Alert player user interface with flashes of enemies
                                if (!recognisedEntity && currentRecognitionScore >= 0.1f && activityTarget is DeadnautAgentGameEntity && entityAsAgentGameEntity is EnemyAgentGameEntity)
                                {                            
                                    // Pulses run only while a Deadnaut's score for an enemy is
                                    // between 0.1 and 0.9. At a score of 0.5 the two values are
                                    // 0.55 and 0.3, so the pulse grows stronger as the score rises
                                    // and the second value shrinks.
                                    ui.PlayAgentBriefPulse(activityTarget, entityAsAgentGameEntity, Mathf.Lerp(0.25f, 0.85f, currentRecognitionScore), Mathf.Lerp(0.5f, 0.1f, currentRecognitionScore));
                                }

                                // Detection spread between Deadnaut and Alien agents if one has spotted the opposing agent
                                else if (recognisedEntity && activityTarget is DeadnautAgentGameEntity)
                                {
                                    // Every Deadnaut, including this one, gets the entity's score
                                    // set to 1 and a full sighting. This repeats on each tick that
                                    // the entity is recognised here.
                                    foreach (DeadnautAgentGameEntity otherDeadnaut in EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>())
                                    {
                                        var otherDeadnaut_ScanScript = otherDeadnaut.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                                        
                                        if (otherDeadnaut_ScanScript != null)
                                        {
                                            otherDeadnaut_ScanScript.MakeAwareOfEntityImmediately(entityAsAgentGameEntity); // Alert deadnaut of spotted thing    
                                        }
                                        
                                        otherDeadnaut.SeeGameEntity(entity, -1f, GameEntity.SeenStates.Full);
                                    }
                                }
                                else if (recognisedEntity && activityTarget is EnemyAgentGameEntity)
                                {
                                    foreach (EnemyAgentGameEntity otherEnemy in EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>())
                                    {
                                        // Only enemies within half the maximum distance (5 units)
                                        // are alerted, and only if they pass their own visibility
                                        // check to the entity.
                                        if (Vector3.Distance(otherEnemy.transform.position, activityTarget.transform.position) <= maximumDistance / 2)
                                        {
                                            var otherEnemy_ScanScript = otherEnemy.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                                        
                                            if (otherEnemy_ScanScript != null)
                                            {
                                                if (currentLocation.AreWorldPointsVisible(otherEnemy.transform.position, entity.transform.position, out isBlocked))
                                                {
                                                    otherEnemy_ScanScript.MakeAwareOfEntityImmediately(entityAsAgentGameEntity);
                                                    otherEnemy.SeeGameEntity(entity, -1f, GameEntity.SeenStates.Full);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            recognisedEntity = true;
                        }

                        if (recognisedEntity)
                        {
                            // hasRecognised takes the result of SeeGameEntity, and the break stops
                            // checking further points once one point has recognised the entity.
                            hasRecognised = agent.SeeGameEntity(entity, -1f, GameEntity.SeenStates.Full);
                            hasSeen = true;
                            if (activityTarget is EnemyAgentGameEntity && entity is DeadnautAgentGameEntity)
                            {
                                // The alert sound plays on every tick in which an enemy recognises
                                // a Deadnaut.
                                activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().PlayAlertSound();
                            }
                            break;
                        }
                    }
                }
                
                // This also runs when the entity was in view but its score is still below 0.9, so
                // that tick's gain is reduced by the decay.
                if (!hasSeen)
                {
                    agent.UnSeeGameEntity(entity);
                    
                    float currentRecognitionScore;
                    
                    // Reduce the score if the agent is no longer visible
                    if (useAgentDetectionProfiles && entityAsAgentGameEntity != null && awarenessScores.TryGetValue(entityAsAgentGameEntity, out currentRecognitionScore))
                    {
                        // Decay stops at 0 and only touches entities that already have a score.
                        awarenessScores[entityAsAgentGameEntity] = Mathf.Max(0f, currentRecognitionScore - (ScanForGameEntitiesActivity.awarenessDecay * deltaTime)); 

                    }
                }
                // if we see them, do some reactions
                else if (hasSeen && hasRecognised)
                {
                    DeadnautAgentGameEntity deadnaut = activityTarget as DeadnautAgentGameEntity;
                    
                    // A threat response fires only when a Deadnaut recognises a non-Deadnaut that
                    // its ReactToEnemiesActivity judges to be an enemy.
                    if (deadnaut != null && !(entity is DeadnautAgentGameEntity) && list.GetPerformingActivity<ReactToEnemiesActivity>().IsEnemy(deadnaut, entity))
                    {                                                                                          
                        deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.THREAT_DETECTED, entity);
                    }
                }
            }
        }

        currentLocation.DisableCachedVisibilityChecks();
        
        return false;
    }

    /// <summary>
    /// Makes aware of entity immediately.
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void MakeAwareOfEntityImmediately(AgentGameEntity entity)
    {
        // Remove then Add sets the score to 1 whether or not the entity already had one.
        if (useAgentDetectionProfiles)
        {
            awarenessScores.Remove(entity);
            awarenessScores.Add(entity, 1f);
        }
    }

    /// <summary>
    /// Makes aware of entity.
    /// </summary>
    /// <returns><c>true</c>, if aware of entity was made, <c>false</c> otherwise.</returns>
    /// <param name="entity">Entity.</param>
    public bool MakeAwareOfEntity(AgentGameEntity entity, float awareness)
    {
        // Example: a score of 0.7 plus an awareness of 0.3 reaches 1 and returns true; 0.5 plus
        // 0.2 gives 0.7 and returns false.
        if (useAgentDetectionProfiles)
        {
            float currentScore = 0f;

            awarenessScores.TryGetValue(entity, out currentScore);
            awarenessScores.Remove(entity);

            currentScore = Mathf.Min(1f, currentScore + awareness);
            awarenessScores.Add(entity, currentScore);

            if (currentScore >= 0.9f)
                return true;
        }
        
        // Always false while detection profiles are off.
        return false;
    }
}
