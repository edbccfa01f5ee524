/*
 * Runs one squad member's side of the mission: its spoken reactions, squad relationship and
 * formation buffs, equipment queries, combat hooks and death handling. Triggered reactions are
 * pushed onto a stack, held for 0.1 s by a coroutine, and only the newest is passed to
 * DoDirectResponse. That method filters them through Wait, using static timestamps and per-agent
 * history queues shared by all instances, before anything is spoken through the Say overloads.
 * HeartBeat expires buffs, rebuilds group buffs at most once per 5.5 s across the whole squad,
 * then may pick a weighted passive remark. Every spoken line is garbled on a weak audio signal and
 * appended to the mission chat log and transcript.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Combat;
using UnityEngine;
using UserResources;
using Random = UnityEngine.Random;

public class DeadnautAgentGameEntity : AgentGameEntity, ICombatAttacker, ICombatTarget
{
    /// <summary>
    /// Events an agent can voice. Crits, dragging, room damage, decompression, objectives, ghost
    /// and zombie sightings are handled at once. The rest go through the hold stack and Wait. The
    /// six reflection and check values are used only as passive reactions.
    /// </summary>
    public enum Reactions : int
    {
        ORDER_RECEIVED,
        DESTINATION_REACHED,
        THREAT_DETECTED,
        NEW_ROOM_DISCOVERED,
        TARGET_ACQUIRED,
        TARGET_LOST,
        DOOR_CLOSED_TO_ROOM,
        HACK_COMPLETE_ON_OBJECT,
        REFLECT_OWN_STABILITY,
        REFLECT_OTHER_STABILITY,
        CHECK_INTUTITION,
        REACT_TO_GROUP,
        HEALTH_CHECK_SELF,
        HEALTH_CHECK_OTHER,
        CRIT_ON_DN,
        CRIT_FROM_DN_ON_THREAT,
        OBJECTIVES_MET,
        ROOM_DECOMPRESSED,
        TAKING_DAMAGE_FROM_ROOM,
        DRAG_STARTED,
        WATCHER_RESETS_SOMETHING,
        PORTAL_REVEALED,
        ARTIFACT_REVEALED,
        ATTACKER_DN_SEES_TELEPORT,
        POWER_COMMENT,
        POWER_CHANGE_BOOST,
        POWER_CHANGE_REDUCE,
        POWER_REPAIR,
        RECEIVED_COMBAT_HELP,
        GAVE_COMBAT_HELP,
        WATCHED_DIE,
        RESCUE,
        SEES_TELEPORT,
        IS_TELEPORTED,
        FIRST_SEEN_GHOST,
        SEES_ZOMBIE_DN_FIRST,
    }

    /// <summary>
    /// Shared by every instance: the reaction most recently voiced by any agent. Wait compares each
    /// new reaction against it to stop the squad repeating one another.
    /// </summary>
    private static Reactions _lastReaction = Reactions.NEW_ROOM_DISCOVERED;
    /// <summary>
    /// The agent that voiced _lastReaction. Wait uses it to suppress the same reaction from a
    /// different agent standing in the same partition.
    /// </summary>
    private static DeadnautAgentGameEntity _lastReactionBy;
    /// <summary>
    /// Holds the TimeManager time of the last voiced reaction by any agent, not a duration. Elapsed
    /// time is computed as now minus this value.
    /// </summary>
    private static float _anyLastReactionMillisecondsAgo = 0f;
    /// <summary>
    /// This agent's TimeManager time of its last triggered or passive reaction.
    /// TryTriggerPassiveResponse stays silent until 15000 ms have passed since it.
    /// </summary>
    private float _myLastReactionMillisecondsAgo = 0f;
    /// <summary>
    /// TimeManager time of the last passive attempt by any agent. It starts at 1000, so the first
    /// passive remark can come once time exceeds 16000 ms.
    /// </summary>
    private static float _anyPassiveReactionMillisecondsAgo = 1000f;

    /// <summary>
    /// Length cap on _myLastReactions. Wait drops the oldest entry when the count equals this
    /// value, so the next enqueue keeps the queue at five.
    /// </summary>
    private static int _personalTriggeredReactionHistory = 5;
    /// <summary>
    /// Length cap on _myLastPassiveReactions. With three of the six passive kinds excluded at most,
    /// at least three remain for the weighted pick.
    /// </summary>
    private static int _personalPassiveReactionHistory = 3;

    /// <summary>
    /// Collects triggered reactions that arrive during the 0.1 s hold. HoldStack acts only on the
    /// top entry, the last one pushed, and discards the rest.
    /// </summary>
    private Stack<Tuple<Reactions, GameEntity>> _triggerReactionStack = new Stack<Tuple<Reactions, GameEntity>>();
    /// <summary>
    /// The reaction DoDirectResponse works on. It must be set just before each call, because the
    /// method reads it rather than taking a parameter.
    /// </summary>
    private Tuple<Reactions, GameEntity> _currentReaction;

    /// <summary>
    /// This agent's recently voiced triggered reactions. Wait suppresses a repeat of any of them
    /// within 3000 ms of the squad's last reaction.
    /// </summary>
    private Queue<Reactions> _myLastReactions = new Queue<Reactions>();
    /// <summary>
    /// Passive reaction kinds recently completed by this agent. They are excluded from the next
    /// weighted pick, and the queue is cleared after 60000 ms of silence.
    /// </summary>
    private Queue<Reactions> _myLastPassiveReactions = new Queue<Reactions>();

    /// <summary>
    /// Per-agent multipliers on _passiveReactionBaseWeights. They must cover every key there,
    /// because the weighted pick indexes this dictionary directly. Only CHECK_INTUTITION is
    /// rewritten, to 1 + intuition bonus / 10, on each passive pass.
    /// </summary>
    private Dictionary<Reactions, float> _myPassiveReactionModifiers = new Dictionary<Reactions, float>()
    {
        {Reactions.CHECK_INTUTITION, 1f},
        {Reactions.HEALTH_CHECK_SELF, 1f},
        {Reactions.HEALTH_CHECK_OTHER, 1f},
        {Reactions.REACT_TO_GROUP, 1f},
        {Reactions.REFLECT_OWN_STABILITY, 1f},
        {Reactions.REFLECT_OTHER_STABILITY, 1f},
    };

    /// <summary>
    /// Scratch map from agent to the agents it can see, shared by all instances.
    /// GetDeadnautVisibilityGroups refills it, so its contents only hold right after the refill.
    /// </summary>
    private static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();

    // SITUATION -> weights
    private static Dictionary<Reactions, float> _passiveReactionBaseWeights = new Dictionary<Reactions, float>()
    {
        {Reactions.CHECK_INTUTITION, 10f},
        {Reactions.HEALTH_CHECK_SELF, 10f},
        {Reactions.HEALTH_CHECK_OTHER, 10f},
        {Reactions.REACT_TO_GROUP, 10f},
        {Reactions.REFLECT_OWN_STABILITY, 10f},
        {Reactions.REFLECT_OTHER_STABILITY, 10f},
    };
    /// <summary>
    /// TimeManager time of the last group buff rebuild, shared by all instances. HeartBeat rebuilds
    /// once more than 5500 ms have passed, so the first rebuild comes after time exceeds 10500 ms.
    /// </summary>
    private static float relChangeMillisecondsAgo = 5000f;

    /// <summary>
    /// TimeManager time of the last enemy research result for the whole squad. TryDiscoverOnEnemy
    /// refuses further rolls for 1000 ms after it.
    /// </summary>
    private static float enemyDiscoverMillisecondsAgo = 1000f;
    private static List<LocationGameModel> initialIntuitedLocations = new List<LocationGameModel>();
    /// <summary>
    /// Number of names in AgentTemplate.Morphologies, computed once when the type loads.
    /// </summary>
    private static int morphologiesCount = Enum.GetNames(typeof(AgentTemplate.Morphologies)).Length;

    /// <summary>
    /// One builder reused by GetBuffsText across all instances. It is emptied by setting Length to
    /// 0 at each call.
    /// </summary>
    private static StringBuilder stringBuilder = new StringBuilder(128);

    /// <summary>
    /// Kinds of player action on a target. DoActionOnTarget acts only on Primary.
    /// </summary>
    public enum ActionTypes : int
    {
        Primary,
        Secondary,
        Passive,
    }
    
    /// <summary>
    /// True while a HoldStack coroutine is waiting. It keeps later triggers from starting a second
    /// coroutine, so they only add to the stack.
    /// </summary>
    private bool _holding;
    private bool cinemaDead = false;
    /// <summary>
    /// Agents ordered together with this one. BaseMovementSpeed matches their pace while they are
    /// in formation.
    /// </summary>
    private HashSet<DeadnautAgentGameEntity> adhocOrderGroup = new HashSet<DeadnautAgentGameEntity>();

    /// <summary>
    /// A value of -1 means no penalty. OnAgentStart consumes any positive value once and then
    /// restores -1.
    /// </summary>
    public float StartingHealthPenaltyAsPercentage = -1f;

    /// <summary>
    /// Set by every Say call and cleared by AcceptChat, so a caller learns of new chatter once.
    /// </summary>
    private bool chatted = false;
    /// <summary>
    /// Read by GetAttack for the melee reach check and cleared at the end of every GetAttack call.
    /// It must be set again before each attack for the check to apply.
    /// </summary>
    public GameEntity CurrentAttackTarget;
    /// <summary>
    /// Last target announced by any agent. TARGET_ACQUIRED and THREAT_DETECTED stay quiet about the
    /// same entity, so a threat is called out once per squad until another target is acquired.
    /// </summary>
    private static GameEntity _lastTargetAcquired;
    private HashSet<ICombatAttacker> attackers = new HashSet<ICombatAttacker>();
    /// <summary>
    /// Who landed the most recent hit, taken from the projectile. It is null for hits without a
    /// projectile. OnAgentDeath passes it to the death text.
    /// </summary>
    private ICombatAttacker lastAttackerFromHit;
    /// <summary>
    /// Damage method of the most recent hit, derived in ApplyAttackEffects. It defaults to MELEE
    /// and OnAgentDeath uses it to word the death entry.
    /// </summary>
    private ArtifactTemplateManager.DamageMethods lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.MELEE;
    
    #region Cached State of Calculated Equipment Items

    /// <summary>
    /// Memo for DoesDeadnautPreferStealth. Null means not yet computed, and ResetStealthCache
    /// forces recomputation.
    /// </summary>
    private bool? cachedStealth;

    #endregion

    #region AgentGameEntity

    /// <summary>
    /// Marks the model dead without adding a death entry, unlike the overloads below.
    /// </summary>
    public void Kill()
    {
        GetGameModel<DeadnautAgentGameModel>().Kill();
    }

    /// <summary>
    /// Appends "[year] text" to the model's DeathStrings before killing it. The year comes from the
    /// current mission's discovery date, and the wording comes from the damage method, the attacker
    /// and the partition.
    /// </summary>
    public void Kill(ArtifactTemplateManager.DamageMethods method, GameEntity attacker, PartitionGameEntity partition)
    {
        var year = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.DeadnautDiscoveryDate.Year;
        var deathText = ChatterBox.GetDeathTextOnDeadnaut(method, attacker, partition);

        var model = GetGameModel<DeadnautAgentGameModel>();
        
        model.DeathStrings.Add($"[{year}] {deathText}");
        model.Kill();
    }
    
    /// <summary>
    /// Same pattern as the damage overload, but with a fixed line naming the current location as
    /// the place the agent was left.
    /// </summary>
    public void KillByLeaveOnShip()
    {
        var year = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.DeadnautDiscoveryDate.Year;
        var deathText = $"Left to die on the {LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Name}. ";

        var model = GetGameModel<DeadnautAgentGameModel>();

        model.DeathStrings.Add($"[{year}] {deathText}");
        model.Kill();
    }

    /// <summary>
    /// True while any FormationBuff is on the model. These buffs are stripped and reapplied on
    /// every group rebuild, so the answer can change at each rebuild.
    /// </summary>
    public bool InFormation()
    {
        return GetGameModel<AgentGameModel>().Buffs.Any(b => b is FormationBuff);
    }
    
    #endregion

    /////////////////////////////////////////////////////////
    
    public bool CanBeDeployed(out string reason)
    {
        var model = GetGameModel<DeadnautAgentGameModel>();
        ArtifactGameModel primary = null;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary);
        ArtifactGameModel suit = null;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.SUIT, out suit);
        
        // With both items missing, the suit message wins because suit is checked first. With only
        // the primary missing, the reason is "Must equip primary item".
        reason = "";

        if (primary != null && suit != null)
        {
            return true;
        }
        else
        {
            if (suit == null)
            {
                reason = "Must equip suit and primary item";
            }
            else if (primary == null)
            {
                reason = "Must equip primary item";
            }
            return false;
        }
    }

    /// <summary>
    /// Returns the set the domain knowledge holds for the slot. A slot with no known items gets a
    /// new empty set, so callers can enumerate without a null check.
    /// </summary>
    public HashSet<ArtifactGameModel> GetKnownItemsForEquipSlot(ArtifactTemplateManager.EquipTypes equipType)
    {
        var itemsDict = DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItemsInCategories();

        if (itemsDict.ContainsKey(equipType))
        {
            return itemsDict[equipType];
        }
        else
        {
            return new HashSet<ArtifactGameModel>();
        }
    }
    
    public HashSet<ArtifactGameModel> GetKnownAttachableItemsForEquipSlot(ArtifactTemplateManager.EquipTypes equipType, bool filterOnOccupied = true)
    {
        var deadnautModel = GetGameModel<DeadnautAgentGameModel>();

        // STIM items skip the occupancy check, so a stim stays offered even when the slot holds
        // something. Any other occupied slot yields an empty set.
        if (filterOnOccupied && equipType != ArtifactTemplateManager.EquipTypes.STIM && !deadnautModel.IsSlotFree(equipType))
        {
            //  Can't equip
            return new HashSet<ArtifactGameModel>();
        }

        // Keeps only items for which the model still has attach points, collected into a new set.
        return GetKnownItemsForEquipSlot(equipType).Where(item => deadnautModel.AttachPointsAvailableForItem(item)).ToHashSet();
    }

    public void GenerateDeadnaut(DeadnautAgentGameModel deadnaut)
    {
        // The model must be assigned before finalisation runs, because FinaliseEntityGeneration
        // reads the portrait data from the model.
        AssignModel(deadnaut);

        FinaliseGeneration();
    }

    /// <summary>
    /// Averages every relationship score that group members hold toward other members, rounds up,
    /// and buckets the result. An average of 2.2 rounds to 3, giving MED; 3.1 rounds to 4, giving
    /// HIGH; anything rounding to 2 or less gives LOW. A group whose members hold no scores for
    /// each other leaves Average an empty sequence, which throws.
    /// </summary>
    public static REL_STATUS GetRelationshipStatus(HashSet<DeadnautAgentGameEntity> grp)
    {
        int total = Mathf.CeilToInt((float)
            grp.SelectMany(dnEntity => dnEntity.GetRelationships())
            .Where(a => grp.Contains((DeadnautAgentGameEntity)a.Key))
            .Select(a => a.Value)
            .Average());

        REL_STATUS status;

        if (total < 3)
        {
            status = REL_STATUS.LOW;
        }
        else if (total >= 4)
        {
            status = REL_STATUS.HIGH;
        }
        else
        {
            status = REL_STATUS.MED;
        }

        return status;
    }

    #region Direct Responses to Reactions

    //  This takes effect IMMEDIATELY
    public void TriggerDirectResponse(Reactions reaction, ArtifactTemplateManager.DamageCriticals crit, GameEntity entity, float durationInSeconds = -1f)
    {
        // A crit landing on this agent becomes a CombatBuff lasting durationInSeconds × 1000 ms,
        // with text chosen from the crit. CRIT_ON_DN with a duration of 0 or less falls through
        // both checks and does nothing.
        if (reaction == Reactions.CRIT_ON_DN && durationInSeconds > 0)
        {
            var critBuff = new CombatBuff(GetGameModel<AgentGameModel>(), ChatterBox.GetCritBuffText(crit), -1, durationInSeconds * 1000, crit);
            GetGameModel<AgentGameModel>().TryApplyBuff(critBuff);
            return;
        }

        // A crit dealt to an enemy is voiced at once, except knockback. Reactions other than these
        // two are ignored by this overload.
        if (reaction == Reactions.CRIT_FROM_DN_ON_THREAT && crit != ArtifactTemplateManager.DamageCriticals.KNOCKBACK)
        {
            var chatType = ChatterBox.GetCritOnEnemyText(crit, entity as EnemyAgentGameEntity);
            Say(chatType);
        }
    }

    //  This takes effect IMMEDIATELY
    public void TriggerDirectResponse(Reactions reaction, DeadnautAgentGameModel model)
    {
        // Dead agents stay silent for every reaction in this overload.
        if (IsDead)
        {
            return;
        }

        // Ghost and zombie sightings skip the hold stack and Wait, but still record the
        // bookkeeping. This lets Wait throttle what other agents say next.
        if (reaction == Reactions.FIRST_SEEN_GHOST)
        {
            Say(ChatType.SEES_GHOST_INITIAL, model);

            _myLastReactions.Enqueue(reaction);

            _lastReaction = reaction;
            _anyLastReactionMillisecondsAgo = TimeManager.TimeInMilliseconds;
            _myLastReactionMillisecondsAgo = _anyLastReactionMillisecondsAgo;
            _lastReactionBy = this;
        }
        else if (reaction == Reactions.SEES_ZOMBIE_DN_FIRST)
        {
            Say(ChatType.SEES_ZOMBIE_DN_ONCE, model);

            _myLastReactions.Enqueue(reaction);

            _lastReaction = reaction;
            _anyLastReactionMillisecondsAgo = TimeManager.TimeInMilliseconds;
            _myLastReactionMillisecondsAgo = _anyLastReactionMillisecondsAgo;
            _lastReactionBy = this;
        }
    }
    
    public void TriggerDirectResponse(Reactions reaction, GameEntity entity = null)
    {
        if (IsDead)
        {
            return;
        }

        // Objective completion is handled immediately, without the 0.1 s hold, so it cannot be
        // displaced by a later trigger.
        if (reaction == Reactions.OBJECTIVES_MET)
        {
            _currentReaction = new Tuple<Reactions, GameEntity>(reaction, entity);
            DoDirectResponse();
            return;
        }

        if (reaction == Reactions.DRAG_STARTED)
        {
            // The dragged line is always spoken. Half the time a second line follows about the
            // missing equipment.
            Say(ChatType.GETTING_DRAGGED);

            //  Percentage dialogue
            if (Coin.Toss())
            {
                //  Blade/shield dialogue
                if (GetBestMeleeWeapon() == null && !IsFieldedOrShielded())
                {
                    if (Coin.Toss())
                    {
                        Say(ChatType.GETTING_DRAGGED_NO_BLADE);
                    }
                    else
                    {
                        Say(ChatType.GETTING_DRAGGED_NO_SHIELD);
                    }
                }
                else if (GetBestMeleeWeapon() == null)
                {
                    Say(ChatType.GETTING_DRAGGED_NO_BLADE);
                }
                else if (!IsFieldedOrShielded())
                {
                    Say(ChatType.GETTING_DRAGGED_NO_SHIELD);
                }
            }
            
            return;
        }

        if (reaction == Reactions.ROOM_DECOMPRESSED)
        {
            Say(ChatType.ROOM_DECOMPRESSION);
            return;
        }

        if (reaction == Reactions.TAKING_DAMAGE_FROM_ROOM)
        {
            var model = GetGameModel<AgentGameModel>();

            // Only one TakingDamageBuff at a time. Repeated room damage ticks do not stack, and
            // each buff lasts 1000 ms.
            if (model.Buffs.Any(b => b is TakingDamageBuff) == false)
            {
                var takingDamageBuff = new TakingDamageBuff(model, "Taking damage from room", -1, 1000);
                model.TryApplyBuff(takingDamageBuff);
            }
            return;
        }

        // Every other reaction is buffered. Several triggers within 0.1 s collapse into the last
        // one pushed.
        _triggerReactionStack.Push(new Tuple<Reactions, GameEntity>(reaction, entity));
        if (_holding == false)
        {
            StartCoroutine(HoldStack(.1f));
        }
    }
    
    /// <summary>
    /// Waits wfs seconds, clears _holding, then runs only the newest queued reaction and drops the
    /// others. A trigger arriving after the pop starts a new hold.
    /// </summary>
    private IEnumerator<WaitForSeconds> HoldStack(float wfs)
    {
        _holding = true;
        yield return new WaitForSeconds(wfs);
        _holding = false;

        if (_triggerReactionStack.Any())
        {
            _currentReaction = _triggerReactionStack.Pop();
            _triggerReactionStack.Clear();
            DoDirectResponse();
        }
    }

    /// <summary>
    /// Returns true when a reaction should be dropped, and trims this agent's history as a side
    /// effect. For example, A says THREAT_DETECTED at t=0 and B, in the same partition, triggers it
    /// at t=1500: 1500 &lt; 2000, so B waits. Any agent repeating the last reaction within 1000 ms
    /// also waits. So does a reaction already in this agent's history within 3000 ms of the squad's
    /// last one.
    /// </summary>
    private bool Wait(Reactions reaction)
    {
        var millisAgoNow = TimeManager.TimeInMilliseconds;
        var millisAgoAny = millisAgoNow - _anyLastReactionMillisecondsAgo;

        var shouldWait = false;
        if (reaction == _lastReaction)
        {
            if (_lastReactionBy != null && _lastReactionBy != this)
            {
                if (_lastReactionBy.OccupiedPartitionIdentifier == OccupiedPartitionIdentifier && millisAgoAny < 2000f)
                {
                    shouldWait = true;
                }
            }
            
            if (TimeManager.TimeInMilliseconds - _anyLastReactionMillisecondsAgo < 1000f)
            {
                shouldWait = true;
            }
        }

        if (_myLastReactions.Contains(reaction) && millisAgoAny < 3000f)
        {
            shouldWait = true;
        }

        // The history is cleared after 10000 ms without any squad reaction. Otherwise it drops one
        // entry when full, even when the reaction is suppressed.
        if (millisAgoAny > 10000f)
        {
            _myLastReactions.Clear();
        }
        else if (_myLastReactions.Count == _personalTriggeredReactionHistory)
        {
            _myLastReactions.Dequeue();
        }

        return shouldWait;
    }
    
    private void DoDirectResponse()
    {
        var first = _currentReaction.First;
        var second = _currentReaction.Second;

        // This part runs before Wait, so the objective line and hatch search happen even if the
        // reaction is then throttled. The enum value has no switch case below.
        if (first == Reactions.OBJECTIVES_MET)
        {
            Say("Objective met. Now to find an escape hatch ");

            var locModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();

            var hatches = TryFindHatches(locModel);
            if (hatches.Any())
            {
                // The living agent with the highest intuition bonus announces the hatches, which
                // may not be this agent. First throws if no living agent is in the location's
                // list.
                var bestOfBunch = EntityManager.ModelToEntity<DeadnautAgentGameEntity>(locModel.Deadnauts
                        .Where(dn => dn.Key.IsDead == false)
                        .OrderByDescending(dn => dn.Key.SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value)
                        .First().Key);

                if (hatches.Count == 1)
                {
                    bestOfBunch.Say("We'll find another hatch in " + hatches.First().FullName);
                }
                else
                {
                    bestOfBunch.Say("There are more hatches in " + hatches
                                        .Select(r => r.FullName)
                                        .JoinAsString());
                }

                // TryFindHatches leaves out rooms already in HatchRooms, so flagged rooms are not
                // offered again on a later call.
                locModel.FlagRoomForHatch(hatches);
            }
        }

        // A suppressed reaction is dropped, not retried later.
        if (Wait(first))
        {
            return;
        }

        // The bookkeeping is recorded before speaking, so the timestamps and _lastReactionBy cover
        // even reactions that end up silent.
        _myLastReactions.Enqueue(first);

        _lastReaction = first;
        _anyLastReactionMillisecondsAgo = TimeManager.TimeInMilliseconds;
        _myLastReactionMillisecondsAgo = _anyLastReactionMillisecondsAgo;
        _lastReactionBy = this;

        switch (first)
        {
            // Most cases below read second.GameModel, so these reactions must be triggered with a
            // non-null entity.
            case Reactions.FIRST_SEEN_GHOST:
                Say(ChatType.SEES_GHOST_INITIAL, second.GameModel);
                break;
            case Reactions.IS_TELEPORTED:
                Say(ChatType.IS_TELEPORTED);
                break;
            case Reactions.SEES_TELEPORT:
                Say(ChatType.SEES_TELEPORT, second.GameModel);
                break;
            case Reactions.WATCHED_DIE:
                Say(ChatType.SEES_DEATH, second.GameModel);
                break;
            case Reactions.SEES_ZOMBIE_DN_FIRST:
                Say(ChatType.SEES_ZOMBIE_DN_ONCE, second.GameModel);
                break;
            case Reactions.RESCUE:
                Say(ChatType.RESCUES_DN, second.GameModel);
                break;
            case Reactions.WATCHER_RESETS_SOMETHING:
                Say(ChatType.WATCHER_RESET);
                break;
            case Reactions.RECEIVED_COMBAT_HELP:
                Say(ChatType.HELPING_HAND_SELF, second.GameModel);
                break;
            case Reactions.GAVE_COMBAT_HELP:
                Say(ChatType.HELPING_HAND_OTHER, second.GameModel);
                break;
            case Reactions.PORTAL_REVEALED:
                Say(ChatType.SEEN_PORTAL);
                break;
            case Reactions.ARTIFACT_REVEALED:
                Say(ChatType.SEEN_ARTIFACT);
                break;
            case Reactions.ATTACKER_DN_SEES_TELEPORT:
                Say(ChatType.SEE_TELEPORT);
                break;
            case Reactions.POWER_CHANGE_BOOST:
                Say(ChatType.POWER_BOOST);
                Say(GetPowerChatType(true));
                break;
            case Reactions.POWER_CHANGE_REDUCE:
                Say(ChatType.POWER_REDUCE);
                Say(GetPowerChatType(false));
                break;
            case Reactions.POWER_REPAIR:
                Say(ChatType.POWER_REPAIRED);
                break;
            case Reactions.DOOR_CLOSED_TO_ROOM:
                Say(ChatType.DOOR_CLOSED, second.GameModel);
                break;
            case Reactions.HACK_COMPLETE_ON_OBJECT:
            {
                // A hack with no target model counts as a placed firewall. A hacked sentinel
                // counts as a conversion. Any other hacked entity is recorded for throttling but
                // not voiced.
                if (second.GameModel == null)
                {
                    Say(ChatType.FIREWALL_PLACED);
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(GetGameModel<AgentGameModel>(), StatTracker.Stats.FIREWALLS_PLACED, 1f);
                }
                else if (second is SentinelGameEntity)
                {
                    Say(ChatType.HACK_COMPLETE, second.GameModel);
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(GetGameModel<AgentGameModel>(), StatTracker.Stats.SENTINELS_CONVERTED, 1f);
                }
                break;
            }

            case Reactions.NEW_ROOM_DISCOVERED:
                Say(ChatType.ROOM_DISCOVER, second.GameModel);
                break;
            case Reactions.TARGET_ACQUIRED:
                
                if (second is EnemyAgentGameEntity)
                {
                    // Each sighting of an enemy is also a research roll at difficulty 1.5, before
                    // and regardless of the announcement.
                    TryDiscoverOnEnemy(second as EnemyAgentGameEntity, 1.5f);
                }

                // The target is announced only if it differs from the squad's last announced
                // target, and then only on a roll of 6 on a six-sided die.
                if (_lastTargetAcquired == null || _lastTargetAcquired != second)
                {
                    _lastTargetAcquired = second;

                    if (Dice.RollD6() == 6)
                    {
                        Say(ChatType.TARGET_ACQUIRED, second.GameModel);
                    }
                }
                break;
            case Reactions.TARGET_LOST:

                if (second is EnemyAgentGameEntity)
                {
                    TryDiscoverOnEnemy(second as EnemyAgentGameEntity, 1.5f);
                }
                break;
            case Reactions.THREAT_DETECTED:
                // Only enemies and sentinels whose hack state is NOT_FRIENDLY count. Unlike
                // TARGET_ACQUIRED, a new threat is always announced, with no dice roll.
                if (second is EnemyAgentGameEntity || (second is SentinelGameEntity && second.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.NOT_FRIENDLY))
                {
                    if (_lastTargetAcquired == null || _lastTargetAcquired != second)
                    {
                        _lastTargetAcquired = second;

                        if (second is EnemyAgentGameEntity)
                        {
                            TryDiscoverOnEnemy(second as EnemyAgentGameEntity, 1.5f);
                        }
                        Say(ChatType.THREAT_DETECTED, second.GameModel);
                    }
                }
                break;
            // Orders and arrivals are recorded for throttling but produce no line.
            case Reactions.ORDER_RECEIVED:
                break;
            case Reactions.DESTINATION_REACHED:
                break;
        }
    }
    
    #endregion
    
    /// <summary>
    /// Averages relationship scores over ordered pairs of living agents, so each pair counts twice,
    /// once in each direction. Three agents give six terms. Fewer than two living agents return 0.
    /// </summary>
    public static float GetAverageRelationships()
    {
        var dns = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn => dn.IsDead == false);
        var p = 0;
        var t = 0;
        foreach(var dn in dns)
        {
            foreach(var dn2 in dns)
            {
                if(dn != dn2)
                {
                    p += dn.GetRelationships()[dn2];
                    t++;
                }
            }
        }
        return t == 0 ? 0f : (float)p / t;
    }

    private static bool DoProximityRelationshipGroupAdjustment()
    {
        // The true argument's effect lives in GetDeadnautVisibilityGroups. The visibility sets are
        // copied into a pooled list, overlapping sets are merged into groups, and the pooled list
        // is returned before the groups are used.
        LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict, true);
        var sets = PooledList<HashSet<DeadnautAgentGameEntity>>.GetFreeCollection(sharedVisDict.Values);
        var groups = sets.MergeSetsAndUnion();
        sets.Dispose();

        //  First remove existing group buffs
        foreach (DeadnautAgentGameEntity dn in EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>())
        {
            if (dn.IsDead == false)
            {
                var model = dn.GetGameModel<AgentGameModel>();
                // Iterates a pooled copy of the buffs so that EndBuff can change model.Buffs
                // without disturbing the loop. Every living agent loses its group buffs, so an
                // agent now alone keeps none.
                using (var buffs = PooledList<BuffData>.GetFreeCollection(model.Buffs))
                {
                    foreach (var buff in buffs)
                    {
                        if (buff is MultiSkillBuff || buff is FormationBuff)
                        {
                            model.EndBuff(buff);
                        }
                    }
                }
            }
        }
        
        //  If deadnaut is close enough, gets relationship level as a boost

        var madeChanges = false;

        foreach (var group in groups)
        {
            // Single-member groups get nothing. After the strip above, isolated agents end with no
            // group or formation buffs.
            if (group.Count > 1)
            {
                var total = 0f;
                var count = 0f;

                foreach (var dn in group)
                {
                    foreach (var others in group)
                    {
                        if (dn != others)
                        {
                            var dict = dn.GetRelationships();
                            if (dict.TryGetValue(others, out var score))
                            {
                                total += score;
                                count++;
                            }
                        }
                    }
                }

                // The average is over directed pairs that have a score. If no pair has one, 0/0
                // gives NaN, every comparison below fails, and no relationship buff is applied.
                var avgRelationship = total / count;
                if (avgRelationship >= 3.5f)
                {
                    foreach (var dn in group)
                    {
                        var model = dn.GetGameModel<AgentGameModel>();
                        // The boost is the average's excess over 3.5, rounded up. An average of
                        // 4.2 gives 1 and an average of 5 gives 2. Exactly 3.5 gives a magnitude
                        // of 0.
                        var pebuff = new MultiSkillBuff(model, "Cooperative group: skills boost", Mathf.CeilToInt(avgRelationship - 3.5f), -1f, group);
                        var hadEffect = model.TryApplyBuff(pebuff);
                        if (!madeChanges)
                        {
                            madeChanges = hadEffect;
                        }
                    }
                }
                else if (avgRelationship < 2.5f)
                {
                    //  Each DN here grudges the rest of the group, slight penalty
                    foreach (var dn in group)
                    {
                        var model = dn.GetGameModel<AgentGameModel>();
                        // The penalty is the shortfall below 2.5, rounded down. An average of 2.0
                        // gives -1 and an average of 1.0 gives -2. Averages from 2.5 up to 3.5
                        // receive neither buff.
                        var ndbuff = new MultiSkillBuff(model, "Uncooperative group: skill drop", Mathf.FloorToInt(avgRelationship - 2.5f), -1f, group);
                        var hadEffect = model.TryApplyBuff(ndbuff);
                        if (!madeChanges)
                        {
                            madeChanges = hadEffect;
                        }
                    }
                }

                //  Formation time!
                //  Must be stable
                if (@group.Average(dn => dn.GetStability()) >= 0.6f)
                {
                    foreach (var dn in group)
                    {
                        var model = dn.GetGameModel<AgentGameModel>();
                        var ndbuff = new FormationBuff(model, "Stable formation", 1, -1f);
                        var hadEffect = model.TryApplyBuff(ndbuff);
                        if (!madeChanges)
                        {
                            madeChanges = hadEffect;
                        }
                    }
                }
            }
        }

        return madeChanges;
    }
    
    /// <summary>
    /// Returns whether new species knowledge was set. The species name is always revealed first,
    /// with no roll and no cooldown, and that return is true. Later rolls are blocked for 1000 ms
    /// after any squad discovery.
    /// </summary>
    private bool TryDiscoverOnEnemy(EnemyAgentGameEntity enemy, float difficulty)
    {
        var enemyModel = enemy.GetGameModel<EnemyAgentGameModel>();
        var mirror = (EnemySpeciesMirror) enemyModel.template.Knowledge;
        if (mirror == null)
        {
            // Every enemy template must carry an EnemySpeciesMirror as its Knowledge. A null value
            // stops processing with an exception.
            throw new Exception("Cannot get enemy mirror; mirror null: " + enemyModel.template.dbRef);
        }
        else if (mirror.SpeciesName == null)
        {
            mirror.SetKnown(this, "SpeciesName");
            enemyDiscoverMillisecondsAgo = TimeManager.TimeInMilliseconds;
            Say("Looks like a new species: " + ChatterBox.MorphologyToName[enemyModel.template.Morphology]);
            return true;
        }
        
        var diff = TimeManager.TimeInMilliseconds - enemyDiscoverMillisecondsAgo;
        if (diff < 1000f)
        {
            return false;
        }

        // The chance is clamp(INVESTIGATE bonus / 100, 0.01, 0.95) × factor. At difficulty 1.5 the
        // factor is 1.5, or 1.5 × 1.125 = 1.6875 for a HIGH-mystery enemy. A bonus of 40 gives 0.6
        // or 0.675, and a bonus of 80 gives 1.2, which always succeeds.
        var interval = Mathf.Clamp(GetActionBonus(ActionManager.ACTIONS.INVESTIGATE) / 100f, .01f, .95f);
        var lifelike =
            enemy.GetCombatAIProfile()[CharacteristicsManager.AgentCharacteristicDimensions.MYSTERY] == AgentTemplate.Biases.HIGH
            ? difficulty * 0.75f
            : 1f;

        var factor = 1f * lifelike * difficulty;
        var chance = interval * factor;

        var check = Random.Range(0f, 1f);
        
        bool know = false;

        // On success the learning line is spoken and the cooldown restarts even if SetKnownRandom
        // finds nothing new. The return value reports SetKnownRandom's result.
        if (chance > check)
        {
            //  Successful research
            know = mirror.SetKnownRandom(this);
            
            Say("We've learned something about the " + ChatterBox.MorphologyToName[enemyModel.template.Morphology] + "s");

            enemyDiscoverMillisecondsAgo = TimeManager.TimeInMilliseconds;
        }
        
        return know;
    }
    
    /// <summary>
    /// Expired buffs end first. Then comes the squad-wide group rebuild, gated by the static
    /// timestamp so whichever agent's heartbeat arrives first after 5500 ms runs it for everyone.
    /// Then comes this agent's passive remark.
    /// </summary>
    public void HeartBeat()
    {
        var model = GetGameModel<AgentGameModel>();
        model.TryEndBuffs();

        var diff = TimeManager.TimeInMilliseconds - relChangeMillisecondsAgo;
        if (diff > 5500f)
        {
            DoProximityRelationshipGroupAdjustment();

            relChangeMillisecondsAgo = TimeManager.TimeInMilliseconds;
        }

        TryTriggerPassiveResponse();
    }

    private void TryLocationIntuition()
    {
        var locModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        // Marked as intuited before any roll, so even a pass that reveals nothing counts.
        locModel.HasBeenIntuited = true;

        //  The squad's combined intuition gives a chance to reveal rooms reachable from the mission origin
        var skillFactor = locModel.Deadnauts.Where(d => d.Key.IsDead == false).Sum(d => d.Key.SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value) / 100f * 0.1f;

        // Candidate rooms are unexplored, not corridors, and flagged accessible. One roll per
        // candidate sets how many rooms to reveal.
        var inaccessible =
            LocationGameEntity.CurrentLocation.Partitions.
            Where(p=> p.Value.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored && p.Value.IsCorridor == false && p.Value.IsAccessible == true);

        var count = 0;
        for (var i = 0; i < inaccessible.Count(); i++)
        {
            var d = Random.Range(0f, 1f);
            if (d < skillFactor)
            {
                count++;
            }
        }

        // Reveals the `count` candidates with the shortest path from the mission origin. The
        // origin itself and rooms with no path are skipped. If fewer rooms remain than `count`,
        // Take returns what there is.
        var revealed = inaccessible
            .Select(room => new
            {
                room,
                roomModel = room.Value.GetGameModel<PartitionGameModel>()
            })
            .Where(a => a.roomModel != locModel.MissionOrigin)
            .Select(a => new
            {
                a.room,
                a.roomModel,
                paths = locModel.GetPathsBetweenPartitions(locModel.MissionOrigin, a.roomModel)
            })
            .Where(a => a.paths.Count > 0)
            .Select(a => new
            {
                a.room,
                a.roomModel,
                shortestPath = a.paths.OrderBy(path => path.Count).First().Count
            })
            .Select(a => new
            {
                a.room,
                shortestPath = a.shortestPath
            })
            .OrderBy(a=>a.shortestPath)
            .Select(a => a.room.Value)
            .Take(count);

        // OrderBy buffers all candidates before the first room is yielded. Marking rooms explored
        // during this loop therefore does not change which rooms are picked.
        foreach (var partition in revealed)
        {
            partition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
        }

        // The announcement depends on `count` from the rolls, not on how many rooms were actually
        // revealed.
        if (count > 0)
        {
            //  Say something
            var best = locModel.Deadnauts.Where(dn => dn.Key.IsDead == false).OrderByDescending(dn => dn.Key.SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value).First();
            var bestDN = EntityManager.ModelToEntity<DeadnautAgentGameEntity>(best.Key);
            bestDN.Say("I'm sensing some nearby rooms");
        }
    }
    
    private void TryTriggerPassiveResponse()
    {
        // Passive chatter stays quiet while any combat record is newer than 15000 ms, and also
        // when antagonism handling reports that it acted.
        if(CombatEvents(15000f))
        {
            return;
        }

        if (AntagonismManager.DoAntagonism(this, false))
        {
            return;
        }

        var millisAgoMine = TimeManager.TimeInMilliseconds - _myLastReactionMillisecondsAgo;

        // Requires 15000 ms since this agent's last reaction and 15000 ms since any agent's
        // passive attempt. Both timestamps are updated below before the outcome is known, so a
        // silent attempt still uses up the window.
        if (millisAgoMine < 15000f || TimeManager.TimeInMilliseconds - _anyPassiveReactionMillisecondsAgo < 15000f)
        {
            return;
        }

        _myLastReactionMillisecondsAgo = TimeManager.TimeInMilliseconds;
        _anyPassiveReactionMillisecondsAgo = _myLastReactionMillisecondsAgo;

        // After more than 60000 ms since this agent's last reaction, every passive kind becomes
        // available again. Otherwise the oldest is dropped when three are held.
        if (millisAgoMine > 60000f)
        {
            _myLastPassiveReactions.Clear();
        }
        else if (_myLastPassiveReactions.Count == _personalPassiveReactionHistory)
        {
            _myLastPassiveReactions.Dequeue();
        }

        var intutionBonus = GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.INTUITION).Value;
        // With an intuition bonus of 20, the weight of CHECK_INTUTITION becomes 10 × 3 = 30
        // against 10 for each other kind.
        _myPassiveReactionModifiers[Reactions.CHECK_INTUTITION] = 1 + intutionBonus / 10f;

        var reaction = _passiveReactionBaseWeights
            .Where(kvp => _myLastPassiveReactions.Contains(kvp.Key) == false)
            .Select(kvp => new { weight = kvp.Value * _myPassiveReactionModifiers[kvp.Key], behaviour = kvp.Key })
            .RandomElementByWeight(a => a.weight)
            .behaviour;

        var reactionDone = false;
        switch (reaction)
        {
            case Reactions.CHECK_INTUTITION:
                reactionDone = SenseManager.TrySense(this);
                break;
            case Reactions.HEALTH_CHECK_SELF:
                var health = ChatterBox.GetHealthAsQualifier(HealthAsPercentage);
                // The enum's default qualifier means there is nothing to report. Any other
                // qualifier marks the reaction done, though only LOW and MED produce a line.
                if (health != default(RelativeDescriptionQualifiers))
                {
                    if (health == RelativeDescriptionQualifiers.LOW)
                    {
                        Say(ChatType.SELF_HEALTH_REPORT_NEAR_DEATH);
                    }
                    else if (health == RelativeDescriptionQualifiers.MED)
                    {
                        Say(ChatType.SELF_HEALTH_REPORT_LOW);
                    }
                    reactionDone = true;
                }

                break;

            case Reactions.HEALTH_CHECK_OTHER:
                LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);
                // This indexer requires the agent to be a key of the refreshed visibility map.
                // Once any living agent with a model is visible, one entry of the visible set is
                // picked at random.
                var visible = sharedVisDict[this];
                if (visible.Any(v => v.IsDead == false && v.GameModel != null))
                {
                    var other = visible.Random();
                    var health2 = ChatterBox.GetHealthAsQualifier(other.HealthAsPercentage);
                    if (health2 != default(RelativeDescriptionQualifiers))
                    {
                        if (health2 == RelativeDescriptionQualifiers.LOW)
                        {
                            Say(ChatType.OTHER_HEALTH_REPORT_NEAR_DEATH, other.GameModel);
                        }
                        else if (health2 == RelativeDescriptionQualifiers.MED)
                        {
                            Say(ChatType.OTHER_HEALTH_REPORT_LOW, other.GameModel);
                        }
                        reactionDone = true;
                    }
                }
                break;

            case Reactions.REFLECT_OWN_STABILITY:
                // Only agents below 0.4 stability reflect aloud. Situational factors are refreshed
                // first, so the comparison uses current values.
                if (GetStability() < 0.4f)
                {
                    var model = GetGameModel<AgentGameModel>();
                    model.UpdateSituationalFactors();
                    // Picks a random situation whose environment value differs from this agent's
                    // preference. A positive environment value selects the positive wording. A
                    // null chat type leaves the reaction undone.
                    var pair = model.SituationEnvironment
                        .Where(kvp => kvp.Value - model.SituationPreference[kvp.Key] != 0)
                        .Random();
                    var pos = pair.Value > 0;
                    var chatType = ChatterBox.MatchSituationToChatType(pair.Key, pos, true);

                    if (chatType != null)
                    {
                        Say((ChatType)chatType);
                        reactionDone = true;
                    }
                }
                break;
            case Reactions.REFLECT_OTHER_STABILITY:
                LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);

                // Chooses at random among visible living agents below 0.4 stability. If Random
                // yields null, nothing is said.
                var other2 = sharedVisDict[this].Where(o => o.IsDead == false && o.GameModel != null && o.GetStability() < 0.4f).Random();
                if (other2 != null)
                {
                    var model = other2.GetGameModel<AgentGameModel>();
                    var pair = model.SituationEnvironment
                        .Where(kvp => kvp.Value - model.SituationPreference[kvp.Key] != 0)
                        .Random();
                    var pos = pair.Value > 0;
                    var chatType = ChatterBox.MatchSituationToChatType(pair.Key, pos, false);

                    if (chatType != null)
                    {
                        Say((ChatType)chatType, model);
                        reactionDone = true;
                    }
                }
                break;
        }

        // Only completed reactions enter the passive history, so a kind that produced nothing can
        // be chosen again next time.
        if (reactionDone)
        {
            _myLastPassiveReactions.Enqueue(reaction);
        }
    }

    private ChatTones GetStabilityAsChatTone()
    {
        // Stability is scaled by 100. Under 20 is DISTRESSED, under 60 is NEUTRAL, otherwise CALM.
        // For example, 0.35 becomes 35, which gives NEUTRAL.
        var stability = GetStability() * 100f;

        if (stability < 20f)
        {
            return ChatTones.DISTRESSED;
        }
        else if (stability < 60f)
        {
            return ChatTones.NEUTRAL;
        }
        else
        {
            return ChatTones.CALM;
        }
    }

    public void Say(ChatEntry chatEntry)
    {
        var sig = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Audio);
        // Below 0.3 audio signal strength the text is garbled in proportion to the signal. Chatter
        // is overwritten, so the log and transcript keep the garbled text too.
        if (sig < 0.3f)
        {
            chatEntry.Chatter = TextGenerator.Garbler.Garble(chatEntry.Chatter, sig);
        }

        AgentConversation.DoImmediateChatter(this, chatEntry.Chatter);

        chatted = true;
        LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.ChatLog.Add(chatEntry);

        // Transcript lines take the form "Speaker full name: text".
        var s = chatEntry.Speaker.FullName + ": " + chatEntry.Chatter;
        LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission.Transcript.Add(s);
    }
    
    /// <summary>
    /// A raw line with no chat type, so it carries no tone and no referenced models, unlike the
    /// ChatType overload.
    /// </summary>
    public void Say(string line)
    {
        var e = new ChatEntry(GetGameModel<AgentGameModel>(), DateTime.Now);
        e.Chatter = line;
        Say(e);
    }
    
    /// <summary>
    /// Builds an entry whose text ChatterBox fills from the type, with the tone taken from current
    /// stability. The primary model is filed by its runtime type into the matching list. A
    /// secondary model is kept only if it is an AgentGameModel.
    /// </summary>
    public void Say(ChatType chatType, GameModel model = null, GameModel secondaryModel = null)
    {
        var e = new ChatEntry(GetGameModel<AgentGameModel>(), DateTime.Now);
        e.ChatType = chatType;
        e.ChatTone = GetStabilityAsChatTone();
        if(model != null)
        {
            if(model is ArtifactGameModel)
            {
                e.ItemsPrimary.Add((ArtifactGameModel) model);
            }
            else if(model is PartitionGameModel)
            {
                e.PartitionsPrimary.Add((PartitionGameModel) model);
            }
            else if(model is AlienAgentGameModel)
            {
                e.OthersPrimaryAliens.Add((AlienAgentGameModel) model);
            }
            else if(model is AgentGameModel)
            {
                e.OthersPrimary.Add((AgentGameModel) model);
            }
        }
        if(secondaryModel != null && secondaryModel is AgentGameModel)
        {
            e.OthersSecondary.Add((AgentGameModel)secondaryModel);
        }
        Singleton<RootTemplateManager>.Instance.agents.ChatterBox.SetChatText(e);
        Say(e);
    }

    public static List<PartitionGameModel> TryFindHatches(LocationGameModel locModel)
    {
        //  Accessible rooms not yet flagged for a hatch, weighted by vertical distance from the centre line
        var relative = locModel.PartitionsAccessibleRoomsOnly
            .Where(p => !locModel.HatchRooms.Contains(p))
            .Select(p => new { p, yDist = Mathf.Abs(p.centrePoint.y - 0f) })
            .OrderByDescending(a => a.yDist)
            .Select(a => new { partition = a.p, a.yDist })
            .ToDictionary(kvp => kvp.partition, kvp => kvp.yDist);

        // The per-room chance is clamp(sum of living intuition bonuses / 100, 0.05, 0.95) × 0.2,
        // so it lies between 0.01 and 0.19. A sum of 60 gives 0.12.
        var maxIntuition = locModel.Deadnauts.Where(dn=>dn.Key.IsDead == false).Sum(d => d.Key.SkillBonuses.First(b => b.Key.label == Skills.INTUITION).Value) / 100f;
        maxIntuition = Mathf.Clamp(maxIntuition, .05f, .95f);

        var factor = 0.2f;
        var multiplier = maxIntuition * factor;

        var hatches = new List<PartitionGameModel>();

        // Count is re-read after each removal, so the number of rolls shrinks as hatches are
        // found. Each success picks a weighted random room, not the room at index i. A room whose
        // centre y is 0 has weight 0. No candidates gives an empty list.
        for (var i = 0; i < relative.Count; i++)
        {
            var check = Random.Range(0f, 1f);

            if (multiplier > check)
            {
                var hatch = relative.RandomElementByWeight(kvp => kvp.Value).Key;
                hatches.Add(hatch);
                relative.Remove(hatch);
            }
        }

        return hatches;
    }

    #region Combat Related Things

    /// <summary>
    /// True if any record in the encounter log has GetTimeSpanSinceStart below the given
    /// milliseconds.
    /// </summary>
    private bool CombatEvents(float withinMillisecondsAgo)
    {
        if (Combat.Encounter.Log.Records.Any(r => r.GetTimeSpanSinceStart().TotalMilliseconds < withinMillisecondsAgo))
        {
            return true;
        }
        return false;
    }
    #endregion

    private ChatType GetPowerChatType(bool onBoost)
    {
        var model = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        if(onBoost)
        {
            // On a boost the factor with the highest value is named, with the first one
            // encountered winning ties. Any factor other than atmosphere, lights or reserve maps
            // to security.
            var fac = model.PowerFactors.OrderByDescending(kvp => kvp.Value).First().Key;
            if(fac == PlacesTemplateManager.PowerFactors.ATMOSPHERE)
            {
                return ChatType.HIGH_ATMOS;
            }
            else if(fac == PlacesTemplateManager.PowerFactors.LIGHTS)
            {
                return ChatType.HIGH_LIGHTS;
            }
            else if(fac == PlacesTemplateManager.PowerFactors.RESERVE)
            {
                return ChatType.HIGH_RESERVE;
            }
            else
            {
                return ChatType.HIGH_SECURITY;
            }
        }
        else
        {
            var maxFactor = model.PowerFactors.Values.Max();
            var minFactor = model.PowerFactors.Values.Min();
            // On a reduction the candidates are factors above the minimum, plus any at the
            // maximum. With atmosphere 3, lights 1, reserve 1 and security 2, the candidates are
            // atmosphere and security. If all are equal, every factor qualifies through the
            // maximum clause.
            var fac = model.PowerFactors.Where(kvp => kvp.Value > minFactor || kvp.Value == maxFactor).Random().Key;
            if(fac == PlacesTemplateManager.PowerFactors.ATMOSPHERE)
            {
                return ChatType.LOW_ATMOS;
            }
            else if(fac == PlacesTemplateManager.PowerFactors.LIGHTS)
            {
                return ChatType.LOW_LIGHTS;
            }
            else if(fac == PlacesTemplateManager.PowerFactors.RESERVE)
            {
                return ChatType.LOW_RESERVE;
            }
            else
            {
                return ChatType.LOW_SECURITY;
            }
        }
    }
    
    #region Cinema Kills

    public bool IsCinemaDead
    {
        get { return cinemaDead; }
    }

    /// <summary>
    /// Only sets the flag. Nothing in this class clears it for the instance.
    /// </summary>
    public void MarkAsCinemaDead()
    {
        cinemaDead = true;
    }
        
    #endregion
    
    #region Activities
    
    protected override void OnAgentStart()
    {
        // Each activity is added at priority 1 with UniqueAndOverwrite. The scan list includes
        // other deadnauts, so squad members can spot one another.
        VisibilityHandling = GameEntityVisibilityHandling.AlwaysVisible;

        var scanAct = new ScanForGameEntitiesActivity(true);
        scanAct.AddScannableGameEntity<EnemyAgentGameEntity>();
        scanAct.AddScannableGameEntity<DoorGameEntity>();
        scanAct.AddScannableGameEntity<ArtifactGameEntity>();
        scanAct.AddScannableGameEntity<AlienAgentGameEntity>();
        scanAct.AddScannableGameEntity<SentinelGameEntity>();
        scanAct.AddScannableGameEntity<PortalGameEntity>();
        scanAct.AddScannableGameEntity<GhostAgentGameEntity>();
        scanAct.AddScannableGameEntity<LureAgentGameEntity>();
        scanAct.AddScannableGameEntity<MineGameEntity>();
        scanAct.AddScannableGameEntity<CapturedDeadnautAgentGameEntity>();
        scanAct.AddScannableGameEntity<MysteriousArtifactGameEntity>();
        scanAct.AddScannableGameEntity<DeadnautAgentGameEntity>();
        scanAct.AddScannableGameEntity<PowerControllerGameEntity>();
        Activities.Add(scanAct, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        var reactActP = new ReactToEnemiesActivity();
        reactActP.AddEnemyType<EnemyAgentGameEntity>();
        reactActP.AddEnemyType<SentinelGameEntity>();
        Activities.Add(reactActP, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        var suitActP = new SuitRechargeActivity();
        Activities.Add(suitActP, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        var responseActP = new DeadnautPassiveResponseActivity();
        Activities.Add(responseActP, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        var pingActP = new PassivePingActivity();
        Activities.Add(pingActP, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        var envActP = new AgentEnvironmentDamageActivity();
        Activities.Add(envActP, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        var helpAct = new DeadanutHelpFriendActivity();
        Activities.Add(helpAct, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        // Scales health once by the given fraction: 0.75 leaves 75% of current health. Values of 0 or
        // below are ignored.
        if (StartingHealthPenaltyAsPercentage > 0f)
        {
            currentHealth *= StartingHealthPenaltyAsPercentage;
            // Restored to -1 so that running start again does not apply the penalty twice.
            StartingHealthPenaltyAsPercentage = -1f;
        }
    }

    public override float BaseMovementSpeed
    {
        get
        {
            // In formation with an ad hoc group of two or more, speed is the median MOVE bonus of
            // this agent and the members it can see. Bonuses of 4, 6 and 9 give 6. If only this
            // agent counts, the base speed is used.
            if (adhocOrderGroup.Count > 1 && InFormation())
            {
                var obtainable = adhocOrderGroup.Where(x => x == this || CanSeeGameEntity(x));
                if (obtainable.Count() > 1)
                {
                    return obtainable.Median(x => x.GetActionBonus(ActionManager.ACTIONS.MOVE));
                }
            }

            return base.BaseMovementSpeed;
        }
    }

    public void SetAdhocOrderGroup(IEnumerable<DeadnautAgentGameEntity> group)
    {
        // Replaces the previous group rather than adding to it.
        adhocOrderGroup.Clear();
        adhocOrderGroup.UnionWith(group);
    }

    public void ClearAdhocGroup()
    {
        adhocOrderGroup.Clear();
    }

    /// <summary>
    /// Returns true once after any Say call, then resets, so each burst of chatter is reported a
    /// single time.
    /// </summary>
    public bool AcceptChat()
    {
        if (chatted)
        {
            chatted = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Filters the candidates, then ranks them. Returns false when the list is empty or the filter
    /// removes everyone.
    /// </summary>
    public static bool GetBestDeadnautForAction(IList<DeadnautAgentGameEntity> deadnauts, ActionManager.ACTIONS action, out DeadnautAgentGameEntity deadnaut, GameEntity target, bool ignoreNeededItem = false)
    {
        deadnaut = null;
        if (deadnauts.Count == 0)
        {
            return false;
        }

        Func<DeadnautAgentGameEntity, bool> selectNotBusy = x => true;

        // For HACK without ignoreNeededItem, only agents carrying a hack item qualify. The door
        // branch below is reached only when ignoreNeededItem is true.
        if (ignoreNeededItem == false &&
            action == ActionManager.ACTIONS.HACK)
        {
            selectNotBusy = x => x.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK) != null;
        }
        else if (deadnauts.Count > 1 &&
            action == ActionManager.ACTIONS.HACK &&
            target != null &&
            target is DoorGameEntity)
        {
            selectNotBusy = x => x.Activities.IsPerformingActivity<InvestigateClueActivity>() == false;
        }
        else if (deadnauts.Count > 1 &&
            action == ActionManager.ACTIONS.INVESTIGATE)
        {
            selectNotBusy = x => x.Activities.IsPerformingActivity<InvestigateClueActivity>() == false &&
                x.Activities.IsPerformingActivity<InvestigateDoorActivity>() == false &&
                x.Activities.IsPerformingActivity<OpenDoorActivity>() == false;
        }

        var ranked = deadnauts.Where(selectNotBusy).ToList();

        if (target != null && ranked.Count > 1)
        {
            var targetPosition = target.transform.position;
            // Within 4 grid increments the score is the plain action bonus. Farther away it is
            // bonus / distance². With an increment of 1, bonus 10 at distance 3 scores 10, while
            // bonus 40 at distance 8 scores 40/64 = 0.625, so the nearer agent wins.
            ranked = ranked.OrderByDescending(dn =>
            {
                float score = dn.GetActionBonus(action);

                var magnitude = Vector3.Distance(dn.transform.position, targetPosition);
                if (magnitude <= LocationGameEntity.GetWorldGridIncrement() * 4)
                {
                    return score;
                }
                
                magnitude *= magnitude;
                return score / magnitude;
            }).ToList();
        }
        else
        {
            ranked = ranked.OrderByDescending(x => x.GetActionBonus(action)).ToList();
        }

        deadnaut = ranked.FirstOrDefault();

        if (deadnaut == null)
        {
            return false;
        }

        return true;
    }
    
    protected override void FinaliseEntityGeneration()
    {
        var uio = GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
        var model = GetGameModel<DeadnautAgentGameModel>();

        // With no texture and no filename, an unused portrait is assigned and saved, and its
        // filename is stored. A linked texture without a filename matches neither branch and is
        // left as it is.
        if (uio.LinkedPortraitTexture == null && string.IsNullOrEmpty(model.PortraitFileName))
        {
            uio.AssignPortraitTexture(CharacterGenerationWorldControl.GetUnusedPortraitForDeadnaut(this), new Vector4(1f, 1f, 0f, 0f));

            var dup = false;
            model.PortraitFileName = UserResourcesManager.SaveResource(uio.LinkedPortraitTexture, out dup);
        }
        else if(string.IsNullOrEmpty(model.PortraitFileName) == false)
        {
            var filename = "";
            var rect = new Vector4(1f, 1f, 0f, 0f);
            CharacterGenerationGameState.ParsePortraitFilename(model.PortraitFileName, out filename, out rect);
            Texture2D tex;
            // If the saved file cannot be loaded, a fresh portrait replaces it and the stored
            // filename is overwritten. On success the parsed rect is applied with the texture.
            if(UserResourcesManager.LoadResource(filename, out tex) == false)
            {
                uio.AssignPortraitTexture(CharacterGenerationWorldControl.GetUnusedPortraitForDeadnaut(this), new Vector4(1f, 1f, 0f, 0f));
                var dup = false;
                model.PortraitFileName = UserResourcesManager.SaveResource(uio.LinkedPortraitTexture, out dup);
            }
            else
            {
                uio.AssignPortraitTexture(tex, rect);
            }
        }
        

        // The object stays hidden and inactive until AddDeadnautsToLocation clears the flags and
        // activates it.
        gameObject.hideFlags = HideFlags.HideInHierarchy;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Joins the buff descriptions with ", ". With no buffs it returns "No anomalous readings"
    /// without touching the shared builder.
    /// </summary>
    public string GetBuffsText()
    {
        var buffs = GetGameModel<DeadnautAgentGameModel>().Buffs;
        if (buffs.Count == 0)
        {
            return "No anomalous readings";
        }

        stringBuilder.Length = 0;

        for (var i = 0; i < buffs.Count; i++)
        {
            stringBuilder.Append(buffs[i].GetDescription());
            if (i < buffs.Count - 1)
            {
                stringBuilder.Append(", ");
            }
        }

        return stringBuilder.ToString();
    }

    public void DoActionOnTarget(GameEntity target, ActionTypes actionType)
    {
        var flag = false;
        if(actionType == ActionTypes.Primary)
        {
            if(GetEquippedField() != null)
            {
                var agent = target as AgentGameEntity;
                if(agent != null)
                {
                    var act = Activities.GetPerformingActivity<CastFieldsActivity>();

                    flag = true;

                    // Targeting itself while a cast is active cancels all fields and skips the
                    // order reaction. Targeting itself with no cast starts one on itself.
                    if (agent == this && act != null)
                    {
                        act.CancelAllFields(false);
                        flag = false;
                    }
                    else if(act == null)
                    {
                        act = new CastFieldsActivity(agent);
                        Activities.Add(act, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                    }
                    else
                    {
                        act.UpdateFieldTarget(agent);
                    }
                }
            }
        }
        // ORDER_RECEIVED goes through the hold stack and Wait, and its switch case is silent, so
        // it only feeds throttling.
        if(flag)
        {
            TriggerDirectResponse(Reactions.ORDER_RECEIVED);
        }
    }

    #endregion

    #region ICombatAttacker

    Attack ICombatAttacker.GetAttack()
    {
        // Any blast weapon takes priority over every melee decision below.
        if (HasBlastWeapon())
        {
            return CreateAttackForAgent(true, false);
        }

        ArtifactGameModel gun = GetEquippedWeapon();
        ArtifactGameModel sideArm = GetEquippedSidearm();
        ArtifactGameModel knife = GetBestMeleeWeapon();

        // Melee is chosen when both a gun and a distinct sidearm exist, the sidearm is not the
        // melee weapon, and the gun cannot draw power.
        bool useMelee = sideArm != null &&
                        gun != null &&
                        gun != sideArm &&
                        sideArm != knife &&
                        UsePowerForItem(gun) == false;

        //  Non weapon primaries always fall back to melee attacks
        var lessAttack = GetEquippedNonWeaponPrimary() != null;

        if (lessAttack)
        {
            useMelee = true;
        }

        //  With a sidearm and a melee weapon that is also the main weapon,
        //  use melee when the current target is within reach
        if (useMelee == false &&
            sideArm != null &&
            knife != null)
        {
            // When the main weapon is the melee weapon and no preferred target is remembered,
            // melee is used inside reach = 1.5 + sidearm range × 0.1. A range of 10 gives 2.5.
            if (gun == knife)
            {
                var rra = Activities.GetPerformingActivity<RememberPreferredCombatTargetActivity>();
                if (rra == null 
                    ||
                    (rra != null && rra.PreferredTarget == null))
                {
                    if (CurrentAttackTarget != null)
                    {
                        var distance = Vector3.Distance(transform.position, CurrentAttackTarget.transform.position);
                        var reach = 1.5f + (sideArm.GetRange() * .1f);
                        if (distance <= reach)
                        {
                            useMelee = true;
                        }
                    }
                }
            }
        }

        // Cleared on every call, so a reach check needs the target set again before the next
        // attack.
        CurrentAttackTarget = null;

        return CreateAttackForAgent(useMelee);
    }

    Attack ICombatAttacker.GetCloseCombatAttack()
    {
        return CreateAttackForAgent(false, true);
    }

    /// <summary>
    /// Determines whether there is a clear line of sight to the designated target.
    /// </summary>
    bool ICombatAttacker.HasLineOfSight(ICombatTarget target)
    {
        var entity = target as GameEntity;

        return CanAgentSeeEntity(entity);
    }

    /// <summary>
    /// Determines whether the designated target is in range with the currently selected attack.
    /// </summary>
    bool ICombatAttacker.IsInRange(ICombatTarget target, out float distance)
    {
        return DoAgentAttackRangeCheck(target, out distance);
    }

    /// <summary>
    /// Determines how dangerous the target is in relation to all others, to assist in weighting target selection.
    /// </summary>
    float ICombatAttacker.GetThreatAssessment(ICombatTarget target)
    {
        // The score is distance × target health. A target 5 units away with 80 health scores 400.
        var distance = Vector3.Distance(((ICombatAttacker)this).Position, target.Position);
        var stability = target.Health;
        return distance * stability;
    }
    #endregion
    #region ICombatTarget

    IEnumerable<ICombatAttacker> ICombatTarget.Attackers
    {
        // Returns the live set that AddAttacker and RemoveAttacker modify.
        get { return attackers; }
    }

    void ICombatTarget.AddAttacker(ICombatAttacker attacker)
    {
        attackers.Add(attacker);
    }

    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker)
    {
        attackers.Remove(attacker);
    }

    Defence ICombatTarget.GetDefence()
    {
        return CreateDefenceForAgent();
    }

    /// <summary>
    /// Returns false with a null surname when the entity has no model.
    /// </summary>
    public bool TryGetSurname(out string surname)
    {
        if (GetGameModel<AgentGameModel>() != null)
        {
            surname = this.Surname;
            return true;
        }

        surname = null;
        return false;
    }

    void ICombatTarget.TakeDamage(float damage)
    {
        GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().DoFlashSpecialEffect(Color.white);
        DoAgentTakeDamage(damage);
    }

    /// <summary>
    /// Records the death with the last hit's method and attacker, then finds a witness. The nearest
    /// visible entity counts only if it is a living deadnaut; an enemy nearest gives null after the
    /// cast. In that case the first other living deadnaut is used. Diseased or enhanced attackers
    /// then decide zombie queuing or capture, and Recycle runs last after activities are cleared.
    /// </summary>
    protected override void OnAgentDeath()
    {
        Kill(lastDamageMethodFromHit, lastAttackerFromHit as GameEntity, OccupiedPartition);

        var th = GetGameEntitiesVisibleTo().OrderBy(x => Vector3.Distance(x.transform.position, transform.position)).FirstOrDefault() as DeadnautAgentGameEntity;
        if (MonoBehaviourBase.IsNullOrDestroyed(th) || th.IsDead)
        {
            th = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(x => x != this && MonoBehaviourBase.IsNullOrDestroyed(x) == false && x.IsDead == false).FirstOrDefault();
        }
        if (MonoBehaviourBase.IsNullOrDestroyed(th) == false && th.IsDead == false)
        {
            th.TriggerDirectResponse(Reactions.WATCHED_DIE, this);
        }

        if (lastAttackerFromHit is EnemyAgentGameEntity && MonoBehaviourBase.IsNullOrDestroyed(lastAttackerFromHit) == false)
        {
            var diseased = (lastAttackerFromHit as EnemyAgentGameEntity).GetGameModel<AgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.DISEASED;
            var enhanced = (lastAttackerFromHit as EnemyAgentGameEntity).GetGameModel<AgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.ENHANCED;

            if (diseased)
            {
                // A diseased attacker queues the body for zombie spawning only in a partition
                // whose power is damaged.
                if (LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(OccupiedPartition))
                {
                    LocationGameEntity.CurrentLocation.QueueDeadnautToZombieSpawn(this);
                }
            }
            else if (enhanced)
            {
                LocationGameEntity.CurrentLocation.TryCaptureDeadnaut(this);
            }
        }

        LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().PlayAgentDeathAnimation(this);

        UserInterfaceManager.UnselectGameObject(gameObject);

        if (Activities != null)
        {
            Activities.Clear();
        }
        Recycle();
    }

    /// <summary>
    /// Zeroes health and recycles without a death entry, witness reaction or attacker effects.
    /// </summary>
    public void KillPostLoad()
    {
        currentHealth = 0f;
        Recycle();
    }

    /// <summary>
    /// Adds the left-on-ship death entry before zeroing health and recycling.
    /// </summary>
    public void KillAbandoned()
    {
        KillByLeaveOnShip();
        currentHealth = 0f;
        Recycle();
    }

    public void ResetStealthCache()
    {
        cachedStealth = null;
    }

    public bool DoesDeadnautPreferStealth()
    {
        if (cachedStealth != null)
        {
            return (bool)cachedStealth;
        }
        // False is cached before the checks, so a missing model or primary stays false until
        // ResetStealthCache. A primary with a PING bonus, a projection bonus or a positive melee
        // offensive bonus caches true.
        cachedStealth = false;
        var model = GetGameModel<DeadnautAgentGameModel>();

        if (model == null)
        {
            return false;
        }

        ArtifactGameModel primary;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary);

        if (primary == null)
        {
            return false;
        }

        if (primary.GetActionBonus(ActionManager.ACTIONS.PING) > 0 ||
            primary.GetProjectionBonus() > 0)
        {
            cachedStealth = true;
            return true;
        }

        int mbon = 0;
        primary.GetOffensiveDamageMethodBonuses().TryGetValue(ArtifactTemplateManager.DamageMethods.MELEE, out mbon);
        if (mbon > 0)
        {
            cachedStealth = true;
            return true;
        }

        return false;
    }
    
    public ArtifactGameModel GetEquippedNonWeaponPrimary()
    {
        if (MonoBehaviourBase.IsNullOrDestroyed(this) || IsDead)
        {
            return null;
        }

        var model = GetGameModel<DeadnautAgentGameModel>();
        if (model == null)
        {
            return null;
        }

        ArtifactGameModel primary;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary);

        // A primary with a positive ATTACK bonus counts as a weapon and yields null. Only a
        // primary with a zero or negative attack bonus is returned.
        if (primary == null || primary.GetActionBonus(ActionManager.ACTIONS.ATTACK) > 0)
        {
            return null;
        }

        return primary;
    }

    public ArtifactGameModel GetEquippedLure(out int bonus)
    {
        bonus = 0;
        if (MonoBehaviourBase.IsNullOrDestroyed(this) || IsDead)
        {
            return null;
        }

        var model = GetGameModel<DeadnautAgentGameModel>();
        if (model == null)
        {
            return null;
        }

        ArtifactGameModel primary;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary);

        if (primary == null)
        {
            return null;
        }

        // The bonus is reported even when it is 0 or less and null is returned. The early returns
        // leave it at 0.
        bonus = primary.GetProjectionBonus();
        if (bonus > 0)
        {
            return primary;
        }

        return null;
    }

    public ArtifactGameModel GetEquippedRepulsor(out int bonus)
    {
        bonus = 0;
        if (MonoBehaviourBase.IsNullOrDestroyed(this) || IsDead)
        {
            return null;
        }

        var model = GetGameModel<DeadnautAgentGameModel>();
        if (model == null)
        {
            return null;
        }

        ArtifactGameModel primary;
        model.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary);
        
        if (primary == null)
        {
            return null;
        }

        // The same rule as the lure check, applied to the repulsion bonus.
        bonus = primary.GetRepulsionBonus();
        if (bonus > 0)
        {
            return primary;
        }

        return null;
    }

    void ICombatTarget.ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile)
    {
        // Null attacks and unrecognised attack types count as MELEE. Separate model data with
        // penetrations takes the first penetration's method.
        lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.MELEE;
        if (attack != null)
        {
            if (attack.HasSeparateModelAttackData &&
                attack.ModelPenetrations != null &&
                attack.ModelPenetrations.Count > 0)
            {
                lastDamageMethodFromHit = attack.ModelPenetrations.First().Key;
            }
            else if (attack is MeleeAttack)
            {
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.MELEE;
            }
            else if (attack is BallisticAttack)
            {
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.BALLISTIC;
            }
            else if (attack is BeamAttack)
            {
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.BEAM;
            }
            else if (attack is BlastAttack)
            {
                lastDamageMethodFromHit = ArtifactTemplateManager.DamageMethods.BLAST;
            }
        }

        // The attacker comes only from a projectile, so a hit without one clears it. OnAgentDeath
        // then receives a null attacker.
        lastAttackerFromHit = null;
        if (projectile != null)
        {
            lastAttackerFromHit = projectile.Attacker;
        }

        DoAgentApplyAttackEffects(attack, effects, projectile);
    }

    float ICombatTarget.Health
    {
        get { return this.Health; }
    }

    bool ICombatAttacker.IsValidAttacker
    {
        get { return ((ICombatTarget)this).IsValidTarget; }
    }

    /// <summary>
    /// A target is invalid once destroyed, dead or no longer registered with EntityManager.
    /// Attacker validity uses the same test.
    /// </summary>
    bool ICombatTarget.IsValidTarget
    {
        get
        {
            if(MonoBehaviourBase.IsNullOrDestroyed(this))
            {
                return false;
            }
            if(IsDead)
            {
                return false;
            }
            if(EntityManager.DoesEntityExist(this) == false)
            {
                return false;
            }

            return true;
        }
    }

    Vector3 ICombatAttacker.Position
    {
        get { return transform.position; }
    }

    bool ICombatAttacker.HasAttackChanged
    {
        get { return this.AttackHasChanged; }
    }

    Vector3 ICombatTarget.Position
    {
        get { return transform.position; }
    }

    void ICombatAttacker.AcceptAttackChange()
    {
        // Clears the flag that HasAttackChanged reports.
        AttackHasChanged = false;
    }

    bool ICombatTarget.DoHitCheck(Projectile projectile)
    {
        return DoHitCheckOnAgent(projectile);
    }

    /// <summary>
    /// Every attacker is treated as hostile. IsSafeToAttack likewise accepts every target.
    /// </summary>
    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker)
    {
        return true;
    }

    bool ICombatAttacker.IsSafeToAttack(ICombatTarget target)
    {
        return true;
    }

    bool ICombatAttacker.CanAttack(Attack attack)
    {
        if (IsDead)
        {
            return false;
        }

        var item = GetWeaponForAttack(attack);
        if (item == null)
        {
            return false;
        }

        // A live agent may attack only with a weapon for the attack whose UsePowerForItem check
        // returns true.
        return UsePowerForItem(item);
    }

    void ICombatAttacker.OnPostAttack(Attack attack)
    {
        var item = GetWeaponForAttack(attack);
        if (item == null)
        {
            return;
        }

        //  Discharge weapon power source
        UsePowerForItem(item, false);
        
        PlaySoundEffectForAttack(this, attack);
    }

    public void SetReactionRule(int rule)
    {
        // 0, 1 and 2 map to Ignore, ReturnFire and ShootFirst. Any other value leaves the rule
        // unchanged.
        switch (rule)
        {
            case 0:
                reactionRule = AttackerReactionRules.Ignore;
                break;
            case 1:
                reactionRule = AttackerReactionRules.ReturnFire;
                break;
            case 2:
                reactionRule = AttackerReactionRules.ShootFirst;
                break;
        }

        // Unity's overloaded comparison makes this false once the object is destroyed. With either
        // shift key held, this agent's rule is copied to every deadnaut entity.
        if (this != null)
        {
            if (UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift))
            {
                var ents = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
                foreach (DeadnautAgentGameEntity ent in ents)
                {
                    ent.reactionRule = reactionRule;
                }
            }
        }
    }

    /// <summary>
    /// Agents start with ShootFirst until SetReactionRule or the property changes it.
    /// </summary>
    private AttackerReactionRules reactionRule = AttackerReactionRules.ShootFirst;
    public AttackerReactionRules CurrentAttackReactionRule
    {
        get { return reactionRule; }
        set { reactionRule = value; }
    }
    public static void AddDeadnautsToLocation(LocationGameEntity location)
    {
        var firstRoom = location.StartingPartition;

        // The starting partition is marked explored and every other partition unexplored.
        foreach (var room in location.Partitions.Values)
        {
            if (room != firstRoom)
            {
                room.SetExplorationState(PartitionGameEntity.ExplorationStates.Unexplored);
            }
            else
            {
                room.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
            }
        }

        var points = location.GetAvailableCellsInPartition(firstRoom).ToList();

        foreach (var ent in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
        {
            ent.transform.parent = location.EntityAnchor.transform;

            // The integer Range excludes its upper bound, so the last remaining cell is chosen
            // only when one cell is left. With two cells, index 0 is always taken. Used cells are
            // removed, so agents never share a cell, and an empty list makes the index lookup
            // fail.
            var r = UnityEngine.Random.Range(0, points.Count - 1);
            var pos = location.ModelToWorldPosition(points[r]);
            pos.y = location.EntityAnchor.transform.position.y;
            ent.transform.position = pos;
            ent.UpdateModelPosition(points[r], location);
            points.RemoveAt(r);

            // Reverses the hiding done in FinaliseEntityGeneration, then registers the agent as a
            // combat target and refreshes its power state.
            ent.gameObject.hideFlags = HideFlags.None;
            ent.gameObject.SetActive(true);

            EntityManager.RegisterCombatTarget(ent);
            ent.RefreshPowerState(true);
        }
    }

    bool ICombatAttacker.GetCurrentTarget(out ICombatTarget target)
    {
        return GetCurrentCombatTarget(out target);
    }

    #endregion

}
