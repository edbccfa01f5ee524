/*
 * Collects per-agent combat and activity figures as float counters in a dictionary keyed by agent
 * full name. The counters are filled from saved rows, from a roster, or step by step through
 * AddToStat, SetStat and ParseCombatRecord. At campaign end, EndGameData reads the totals through
 * the query helpers and builds the headline, the asset lists and the ratings. On a win it also
 * unlocks follow-up campaigns and Steam achievements. Its constructor runs the status pass before
 * building the stat list, and both text blocks are cached on first request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class StatTracker
{
    /// <summary>
    /// Snapshot of end-of-campaign text. Each property holds one ready-made display line or block,
    /// and properties left null or empty are skipped when the status block is built.
    /// </summary>
    public class EndGameData
    {
        public string CampaignStatus { get; set; }
        public string SuccessfulMissions { get; set; }
        public string LiveAssets { get; set; }
        public string DeadAssets { get; set; }
        public string ClonedAssets { get; set; }
        public string ShipLogsRecovered { get; set; }
        public string CorpsesFound { get; set; }
        public string ThreatKnowledge { get; set; }
        public string TotalKnowledge { get; set; }
        public string FocusPortraitName { get; set; }
        public List<string> StatList { get; set; }
        public string _statListText;
        private string _statusText;
        public StatTracker statTrackerObj;

        /// <summary>
        /// Joins StatList with one entry per line. The result is cached in _statListText on the
        /// first call, so later changes to StatList, including a fresh PopulateStats, do not show
        /// while the cache is set.
        /// </summary>
        public string GetStatListAsBlock()
        {
            if (this._statListText == null)
            {
                StringBuilder sbuilder = new StringBuilder();
                foreach (string stat in this.StatList)
                {
                    sbuilder.AppendLine(stat);
                }

                this._statListText = sbuilder.ToString();
            }

            return this._statListText;
        }

        /// <summary>
        /// Builds the status block in a fixed order, skipping null or empty lines, and caches it.
        /// On a loss the rating fields stay null, so the block holds only status and asset lines.
        /// SuccessfulMissions and FocusPortraitName are not part of this block.
        /// </summary>
        public string GetStatusTextAsBlock()
        {
            if (this._statusText == null)
            {
                StringBuilder sbuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(this.CampaignStatus)) sbuilder.AppendLine(this.CampaignStatus);
                if (!string.IsNullOrEmpty(this.LiveAssets)) sbuilder.AppendLine(this.LiveAssets);
                if (!string.IsNullOrEmpty(this.DeadAssets)) sbuilder.AppendLine(this.DeadAssets);
                if (!string.IsNullOrEmpty(this.ClonedAssets)) sbuilder.AppendLine(this.ClonedAssets);
                if (!string.IsNullOrEmpty(this.ShipLogsRecovered)) sbuilder.AppendLine(this.ShipLogsRecovered);
                if (!string.IsNullOrEmpty(this.CorpsesFound)) sbuilder.AppendLine(this.CorpsesFound);
                if (!string.IsNullOrEmpty(this.ThreatKnowledge)) sbuilder.AppendLine(this.ThreatKnowledge);
                if (!string.IsNullOrEmpty(this.TotalKnowledge)) sbuilder.AppendLine(this.TotalKnowledge);
                this._statusText = sbuilder.ToString();
            }

            return this._statusText;
        }

        /// <summary>
        /// Throws on a null tracker. PopulateStatusText runs first and needs a current domain with
        /// sectors, missions and species knowledge. PopulateStats then reads only the given
        /// tracker.
        /// </summary>
        public EndGameData(StatTracker statTracker, bool gameWon)
        {
            if (statTracker == null)
            {
                throw new Exception("Stat tracker is null");
            }

            this.statTrackerObj = statTracker;
            this.PopulateStatusText(gameWon);
            this.PopulateStats();
        }

        public void PopulateStats()
        {
            StatTracker statTracker = this.statTrackerObj;
            
            this.StatList = new List<string>();

            // The max and min helpers return null when the extreme value is zero, so a line
            // appears only when some agent has a non-zero figure. For the least lines, a single
            // agent at zero hides the line altogether.
            string topDamageOnEnemyAgent = statTracker.GetAgentWithMaxOfStat(Stats.DAMAGE_ON_ENEMY, true);
            if (topDamageOnEnemyAgent != null) this.StatList.Add("Most damage dealt: " + topDamageOnEnemyAgent);

            string minDamageOnEnemyAgent = statTracker.GetAgentWithMinOfStat(Stats.DAMAGE_ON_ENEMY, true);
            if (minDamageOnEnemyAgent != null) this.StatList.Add("Least damage dealt: " + minDamageOnEnemyAgent);

            string topDamageReceivedAgent = statTracker.GetAgentWithMaxOfStat(Stats.DAMAGE_RECEIVED, true);
            if (topDamageReceivedAgent != null) this.StatList.Add("Most damage received: " + topDamageReceivedAgent);

            string minDamageReceivedAgent = statTracker.GetAgentWithMinOfStat(Stats.DAMAGE_RECEIVED, true);
            if (minDamageReceivedAgent != null) this.StatList.Add("Least damage received: " + minDamageReceivedAgent);


            // Find the most accurate agent (friendly) and least accurate agent
            float mostAccuracy = -1.0f;
            // These are starting bounds: -1 lies below any real accuracy, and 1 is the highest
            // possible. Because the test is strict, an agent at 100% can never become least
            // accurate, and ties keep the agent met first in dictionary order.
            float leastAccuracy = 1.0f;
            string mostAccurateAgent = null;
            string leastAccurateAgent = null;
            foreach (KeyValuePair<string, AgentStatTracker> kvp in statTracker.agents)
            {
                float hit = kvp.Value.agentStats[Stats.PROJECTILES_HIT];
                float missed = kvp.Value.agentStats[Stats.PROJECTILES_MISSED];
                // Agents who fired nothing are skipped. Example: 3 hits and 1 miss give 3 / 4 =
                // 0.75.
                if ((hit + missed) > 0)
                {
                    float accuracy = hit / (hit + missed);
                    if (accuracy > mostAccuracy)
                    {
                        mostAccuracy = accuracy;
                        mostAccurateAgent = kvp.Key;
                    }

                    if (accuracy < leastAccuracy)
                    {
                        leastAccuracy = accuracy;
                        leastAccurateAgent = kvp.Key;
                    }
                }
            }

            // If the same agent is the most and least accurate, don't report the least.
            if (mostAccurateAgent != null && leastAccurateAgent == mostAccurateAgent) leastAccurateAgent = null;

            if (mostAccurateAgent != null) this.StatList.Add("Most accurate: " + mostAccurateAgent);
            if (leastAccurateAgent != null) this.StatList.Add("Least accurate: " + leastAccurateAgent);

            // These totals are summed over every tracked agent and appended even when zero, so
            // these six lines are always present.
            this.StatList.Add("Threats killed: " + statTracker.GetTotalSumOfStat(Stats.ENEMIES_KILLED));

            this.StatList.Add("Sentinels destroyed: " + statTracker.GetTotalSumOfStat(Stats.SENTINELS_DESTROYED));

            this.StatList.Add("Sentinels hacked: " + statTracker.GetTotalSumOfStat(Stats.SENTINELS_CONVERTED));

            this.StatList.Add("Firewalls placed: " + statTracker.GetTotalSumOfStat(Stats.FIREWALLS_PLACED));

            this.StatList.Add("Corpses investigated: " + +statTracker.GetTotalSumOfStat(Stats.CORPSES_INVESTIGATED));

            this.StatList.Add("Stims used: " + statTracker.GetTotalSumOfStat(Stats.STIMS_USED));
        }

        /// <summary>
        /// Every First call here throws on an empty sequence. This pass therefore needs at least
        /// one alien species, one sector, one mission whose location crew has a member whose rank
        /// reports to itself, and one threat entry. The deadnaut queries stay lazy until ToList.
        /// </summary>
        public void PopulateStatusText(bool gameWon)
        {
            var knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
            var gameModel = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>();
            var deadnautsAll = gameModel.sectors.SelectMany(s => s.AllDeadnauts);
            var liveDns = deadnautsAll.Where(d => !d.IsDead).ToList();
            // Clones are living deadnauts whose Mutation is above zero, and they are also counted
            // among the live assets.
            var mutants = deadnautsAll.Where(d => !d.IsDead && ((DeadnautAgentGameModel)d).Mutation > 0.0f).ToList();
            var deadDns = deadnautsAll.Where(d => d.IsDead).ToList();

            StringBuilder statusText = new StringBuilder();
            string speciesName = knowledge.GetAlienSpeciesKnowledge().First().SpeciesName;
            string sectorName = gameModel.sectors.First().Name;
            // Picks the highest-level mission, then takes the crew member at its location who sits
            // at the top of the rank chain, meaning whose rank reports to itself.
            AlienAgentGameModel alienCaptain = knowledge.Missions.Keys.OrderByDescending(m => m.Level).First()
                .Location.Crew.First(c => c.Rank.reportsTo == c.Rank);
            string threatTemplateName = knowledge.GetThreatKnowledge().First().GetReferenceTemplate().name;

            List<string> possibleHeadlines = new List<string>
            {
                "The Mystery of " + speciesName,
                "Horror in " + sectorName,
                "Nightmare in " + sectorName,
                "Secrets of " + speciesName,
                "Tragedy of " + speciesName,
                $"{alienCaptain.SecondName}'s Gambit",
                "The Disappearance of " + $"{alienCaptain.SecondNameAndRank}",
                $"{alienCaptain.SecondNameAndRank}'s Terror",
            };

            // On a win, a headline is picked at random. The variant of the first threat entry then
            // decides which campaign configuration is unlocked at the selected difficulty.
            // Variants not listed unlock nothing and leave achievementName empty.
            if (gameWon)
            {
                statusText.AppendLine("Completed: " + possibleHeadlines.Random());
                AgentTemplate.AgentVariants threatVariant = knowledge.GetThreatKnowledge().First().GetReferenceTemplate().baseVariantType;
                string achievementName = "";
                switch (threatVariant)
                {
                    case AgentTemplate.AgentVariants.DISEASED:
                        achievementName = "DN_ZOMBIES_CAMPAIGN";
                        CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.DISEASED, CampaignConfigurationUI.SelectedDifficulty);
                        break;
                    case AgentTemplate.AgentVariants.ENHANCED:
                        achievementName = "DN_SOLDIERS_CAMPAIGN";
                        CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.ENHANCED, CampaignConfigurationUI.SelectedDifficulty);
                        break;
                    case AgentTemplate.AgentVariants.GHOST:
                        achievementName = "DN_GHOSTS_CAMPAIGN";
                        CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.SPECTRE, CampaignConfigurationUI.SelectedDifficulty);
                        break;
                    case AgentTemplate.AgentVariants.CRITTER:
                        achievementName = "DN_PORTALS_CAMPAIGN";
                        CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.PORTAL, CampaignConfigurationUI.SelectedDifficulty);
                        break;
                    case AgentTemplate.AgentVariants.POSSESSED:
                    case AgentTemplate.AgentVariants.HORROR:
                        achievementName = "DN_HORROR_CAMPAIGN";
                        CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.HORROR, CampaignConfigurationUI.SelectedDifficulty);
                        break;
                }

                // Achievements are sent only on the Steam build and never on Easy. The partitions
                // achievement requires the PARTITIONS_DESTROYED total across all agents to be
                // exactly zero.
                if (Game.Build == Game.Builds.Steam)
                {
                    if (!string.IsNullOrEmpty(achievementName) && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
                    {
                        Steam.DoAchievementAction(achievementName, Steam.AchievementActions.Complete);
                    }

                    if (knowledge.StatTracker.GetTotalSumOfStat(Stats.PARTITIONS_DESTROYED) == 0.0f && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
                    {
                        Steam.DoAchievementAction("DN_DECOMPRESS_CAMPAIGN", Steam.AchievementActions.Complete);
                    }
                }
            }
            else
            {
                statusText.AppendLine("Campaign incomplete");
                // On a loss, the squad is reported lost at the current mission's location, and the
                // rating fields below stay null.
                statusText.AppendLine("Squad lost on " + DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location.Name);
            }

            this.CampaignStatus = statusText.ToString();

            // A mission counts as successful when it is complete or at level 4, and the list is
            // kept in level order. Missions without a name add no line.
            var successfulMissions = knowledge.Missions.Where(m => m.Key.IsComplete || m.Key.Level == 4).OrderBy(m => m.Key.Level).ToList();
            StringBuilder missionNames = new StringBuilder();
            foreach (var m in successfulMissions)
            {
                if (m.Value.MissionName != null)
                {
                    missionNames.AppendLine("Successful mission: " + m.Value.MissionName);
                }
            }
            this.SuccessfulMissions = missionNames.ToString();

            // LiveAssets is always set and falls back to none. The dead and cloned lines are set
            // only when their lists are non-empty and otherwise stay null.
            this.LiveAssets = $"Live assets: {(liveDns.Any() ? liveDns.Select(d => d.FullName).JoinAsString(",", "and") : "none")}";
            if (deadDns.Any()) this.DeadAssets =
                $"Dead assets: {deadDns.Select(d => d.FullName).JoinAsString(",", "and")}";
            if (mutants.Any()) this.ClonedAssets =
                $"Cloned assets to be destroyed: {mutants.Select(d => d.FullName).JoinAsString(",", "and")}";


            if (gameWon)
            {
                // The ship log rating is the share out of four of successful missions that hold a
                // ship log. Example: 2 logs give 0.5 and "2 [average]". Any value other than the
                // four quarter steps keeps "0 [terrible]".
                int shiplogsFound = successfulMissions.Count(kvp => kvp.Value.ShipLog != null);
                float percentageShiplogs = successfulMissions.Count(kvp => kvp.Value.ShipLog != null) / 4.0f;
                string shiplogRating = "0 [terrible]";
                if (percentageShiplogs == 0.25f) shiplogRating = "1 [poor]";
                else if (percentageShiplogs == 0.5f) shiplogRating = "2 [average]";
                else if (percentageShiplogs == 0.75f) shiplogRating = "3 [excellent]";
                else if (percentageShiplogs == 1.0f) shiplogRating = "4 [perfect]";
                ShipLogsRecovered = "Ship logs recovered: " + shiplogRating;

                // Counts corpses as every artifact at a successful mission's location that has a
                // CorpseProperty. The artifact is the ToDictionary key, so ToDictionary throws if
                // the same artifact appears twice.
                float corpsesTotal = successfulMissions.Select(kvp => kvp.Key.Location.ArtifactPositions)
                    .SelectMany(kvp => kvp, (kvp, a) => new { kvp, a })
                    .Where(a => a.a.Value
                        .HasComponentProperty(typeof(CorpseProperty)))
                    .Select(a => new { corpse = a.a.Value, clues = a.a.Value.GetClues().Count }).ToDictionary(kvp => kvp.corpse, kvp => kvp.clues).Count;
                // Divides investigated corpses by that total, with a guard for a zero total.
                // Example: 2 of 3 gives 0.667, which is formatted as a percentage and rated
                // [good].
                float corpsesInvestigated = corpsesTotal > 0.0f ? (float)DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.GetTotalSumOfStat(StatTracker.Stats.CORPSES_INVESTIGATED)/corpsesTotal : 0.0f;
                string corpseString = $"{corpsesInvestigated:P}";
                string corpsesRating = "0% [terrible]";
                if (corpsesInvestigated < 0.25f) corpsesRating = corpseString + " [poor]";
                else if (corpsesInvestigated < 0.5f) corpsesRating = corpseString + " [average]";
                else if (corpsesInvestigated < 0.75f) corpsesRating = corpseString + " [good]";
                else if (corpsesInvestigated < 1.0f) corpsesRating = corpseString + " [excellent]";
                else corpsesRating = corpseString + " [perfect]";
                CorpsesFound = "Corpses investigated: " + corpsesRating;

                // SetKnown runs on each threat entry before the SpeciesName values are read below,
                // so this order must be kept.
                foreach (var species in knowledge.GetThreatKnowledge())
                {
                    species.SetKnown(null, "SpeciesName");
                }
                // This query is lazy, so Any, the loop and Average each re-run GetThreatKnowledge
                // and GetKnowledgeRatio.
                var speciesKnowledge = knowledge
                    .GetThreatKnowledge()
                    .OrderBy(m => m.GetReferenceTemplate().Morphology)
                    .Select(m => new { name = m.SpeciesName, known = m.GetKnowledgeRatio() });
                float threatScore = 0.0f;
                if (speciesKnowledge.Any())
                {
                    StringBuilder threatsText = new StringBuilder();
                    threatsText.AppendLine("Threat knowledge");
                    foreach (var kvp in speciesKnowledge)
                    {
                        threatsText.AppendLine(kvp.name + ": " + $"{kvp.known:P}");
                    }

                    // The threat score is the plain mean of the ratios. Example: 0.4 and 0.8
                    // average to 0.6, rated [good]. With no threat entries, the score stays 0 and
                    // ThreatKnowledge stays null.
                    threatScore = speciesKnowledge.Average(kvp => kvp.known);
                    string percentage = $"{threatScore:P}";

                    string threatRating = "0% [terrible]";
                    if (threatScore > 0 && threatScore < 0.25f)
                        threatRating = percentage + " [poor]";
                    else if (threatScore < 0.5f)
                        threatRating = percentage + " [average]";
                    else if (threatScore < 0.75f)
                        threatRating = percentage + " [good]";
                    else if (threatScore < 1.0f)
                        threatRating = percentage + " [excellent]";
                    else threatRating = percentage + " [perfect]";

                    threatsText.Append("Threat score: " + threatRating);
                    this.ThreatKnowledge = threatsText.ToString();
                }

                // Takes the equal-weight mean of the three parts. Example: (0.5 + 0.667 + 0.6) / 3
                // ≈ 0.589, rated [good]. A result of 0.75 or more sets excellentScore.
                float totalScore = (percentageShiplogs + corpsesInvestigated + threatScore) / 3.0f;
                string totalPercentage = $"{totalScore:P}";
                string score = "[terrible]";
                bool excellentScore = false;
                if (totalScore < 0.25f)
                    score = "[poor]";
                else if (totalScore < 0.5f)
                    score = "[average]";
                else if (totalScore < 0.75f)
                    score = "[good]";
                else if (totalScore < 1.0f)
                {
                    score = "[excellent]";
                    excellentScore = true;
                }
                else
                {
                    score = "[perfect]";
                    excellentScore = true;
                }

                if (excellentScore && Game.Build == Game.Builds.Steam && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
                {
                    Steam.DoAchievementAction("DN_EXCELLENT_CAMPAIGN", Steam.AchievementActions.Complete);
                }

                // The extreme achievement depends only on winning at Extreme difficulty on Steam,
                // not on the score.
                if (CampaignConfigurationUI.SelectedDifficulty == DomainGameEntity.DifficultyModes.Extreme && Game.Build == Game.Builds.Steam)
                {
                    Steam.DoAchievementAction("DN_EXTREME_CAMPAIGN", Steam.AchievementActions.Complete);
                }

                TotalKnowledge = "Final rating: " + totalPercentage + " " + score;
            }
        }
    }

    /// <summary>
    /// Per-agent counters keyed by full name, so two agents sharing a full name cannot both be
    /// tracked. Any lookup by the name of an unregistered agent throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, AgentStatTracker> agents = new Dictionary<string, AgentStatTracker>();
    /// <summary>
    /// Stat names are matched by text when saved rows are loaded, so renaming a member breaks
    /// loading of rows stored under the old name.
    /// </summary>
    public enum Stats
    {
        DAMAGE_ON_ENEMY,
        DAMAGE_ON_HULL,
        PROJECTILES_HIT,
        PROJECTILES_MISSED,
        SENTINELS_DESTROYED,
        SENTINELS_CONVERTED,
        ENEMIES_KILLED,
        FIREWALLS_PLACED,
        CORPSES_INVESTIGATED,
        AREA_EXPLORED,
        DAMAGE_RECEIVED,
        DEATHS,
        CLONES,
        STIMS_USED,
        FIELDS_THROWN,
        SENSOR_PINGS,
        MAJOR_GLITCHES,
        DOORS_HACKED,
        TECH_DOWNLOADS,
        CLUES_FOUND,
        PARTITIONS_DESTROYED,
    }


    /// <summary>
    /// Fill a new stats object with data from a data table
    /// </summary>
    public StatTracker(DataTable loadedStats)
    {
        // Each row supplies agent_full_name, stat_name and value. An agent's tracker is created on
        // its first row with every stat at zero. stat_name is parsed ignoring case, an unknown
        // name throws, and a repeated agent-stat pair keeps the last value.
        foreach (DataRow row in loadedStats.Rows)
        {
            string fullName = (string)row["agent_full_name"];
            if (!this.agents.ContainsKey(fullName))
            {
                this.agents.Add(fullName, new AgentStatTracker(fullName));
            }
            this.agents[fullName].agentStats[(Stats) Enum.Parse(typeof(Stats), (string) row["stat_name"], true)] = (float)Convert.ToDouble(row["value"]);
        }
    } 

    /// <summary>
    /// Registers each agent with all stats at zero. A duplicate FullName makes Dictionary.Add
    /// throw.
    /// </summary>
    public StatTracker(IEnumerable<AgentGameModel> deadnauts)
    {
        foreach (var dn in deadnauts)
        {
            this.agents.Add(dn.FullName, new AgentStatTracker(dn.FullName));
        }
    }

    /// <summary>
    /// Both setters require the agent to be registered by full name, otherwise the lookup throws.
    /// </summary>
    public void AddToStat(AgentGameModel dn, Stats stat, float adjustment)
    {
        agents[dn.FullName].agentStats[stat] += adjustment;
    }

    public void SetStat(AgentGameModel dn, Stats stat, float value)
    {
        agents[dn.FullName].agentStats[stat] = value;
    }

    /// <summary>
    /// A deadnaut attacker adds positive damage to damage on enemy whatever the target is. It also
    /// gains a kill when the target is an enemy that is already dead after this record. A deadnaut
    /// target adds damage received, so a deadnaut hitting a deadnaut updates both.
    /// </summary>
    public void ParseCombatRecord(Combat.Encounter.Log.Record record)
    {
        if (record.AttackerAsAgent != null)
        {
            if (record.AttackerAsAgent is DeadnautAgentGameEntity)
            {
                AgentStatTracker attackingAgent = agents[((DeadnautAgentGameEntity)record.AttackerAsAgent).FullName];
                if (record.Damage > 0.0f)
                {
                    attackingAgent.agentStats[Stats.DAMAGE_ON_ENEMY] += record.Damage;
                }

                if (record.TargetAsAgent != null && record.TargetAsAgent is EnemyAgentGameEntity && record.TargetAsAgent.IsDead)
                {
                    attackingAgent.agentStats[Stats.ENEMIES_KILLED]++;
                }
            }
        }

        if (record.TargetAsAgent != null)
        {
            if (record.TargetAsAgent is DeadnautAgentGameEntity)
            {
                AgentStatTracker attackedAgent = agents[((DeadnautAgentGameEntity)record.TargetAsAgent).FullName];
                if (record.Damage > 0.0f)
                {
                    attackedAgent.agentStats[Stats.DAMAGE_RECEIVED] += record.Damage;
                }
            }
        }
    }

    /// <summary>
    /// Max throws on an empty roster. A zero maximum returns null, and on ties the first agent in
    /// dictionary order wins.
    /// </summary>
    public string GetAgentWithMaxOfStat(Stats stat, bool nullIfZero = true)
    {
        float max = agents.Values.Max(agent => agent.agentStats[stat]);
        if (max == 0.0f) return null;
        return agents.First(kvp => kvp.Value.agentStats[stat] == max).Key;
    }

    /// <summary>
    /// Follows the same rules as the max helper: a zero minimum returns null and ties go to the
    /// first match.
    /// </summary>
    public string GetAgentWithMinOfStat(Stats stat, bool nullIfZero)
    {
        var min = agents.Values.Min(agent => agent.agentStats[stat]);
        if (min == 0.0f) return null;
        return agents.First(kvp => kvp.Value.agentStats[stat] == min).Key;
    }

    /// <summary>
    /// Averages over all agents and throws if none are tracked.
    /// </summary>
    public float GetAverageOfStat(Stats stat)
    {
        return agents.Values.Average(agent => agent.agentStats[stat]);
    }

    public float GetTotalSumOfStat(Stats stat)
    {
        return agents.Values.Sum(agent => agent.agentStats[stat]);
    }

    /// <summary>
    /// Returns the live dictionary rather than a copy, so edits made by callers change this
    /// tracker.
    /// </summary>
    public Dictionary<string, AgentStatTracker> GetRawStats()
    {
        return this.agents;
    }

    /// <summary>
    /// Holds one float for each Stats member. All are seeded to zero at construction, so increments
    /// and reads never miss a key.
    /// </summary>
    public class AgentStatTracker
    {
        private String fullName;

        public AgentStatTracker(AgentGameModel deadnaut)
        {
            this.fullName = deadnaut.FullName;
            foreach (var stat in (Stats[]) Enum.GetValues(typeof(Stats)))
                this.agentStats.Add(stat, 0.0f);
        }

        public AgentStatTracker(String deadnautName)
        {
            this.fullName = deadnautName;
            foreach (var stat in (Stats[]) Enum.GetValues(typeof(Stats)))
                this.agentStats.Add(stat, 0.0f);
        }

        public Dictionary<Stats, Single> agentStats = new Dictionary<Stats, Single>();
    }
}
