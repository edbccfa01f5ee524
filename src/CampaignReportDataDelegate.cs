/*
 * Builds the text and portrait for an end-of-campaign report from the current domain's stat
 * tracker and knowledge manager. InitialiseDataDelegates registers named string producers, and
 * each one reads the statistics again whenever it is invoked. The end-game summary is built lazily
 * and cached until ClearEndGameData drops it. SetMVP must run before mvpNote or GetMVPPortrait can
 * show an agent, and the tactical and cyber reports share one StringBuilder that each resets
 * before writing.
 */
using System;
using System.Linq;
using UnityEngine;
using UserResources;

public class CampaignReportDataDelegate : DataDelegate
{
    /// <summary>
    /// Resolved through CurrentDomain on every access, so values come from whichever domain is
    /// current when a delegate runs.
    /// </summary>
    private StatTracker statTracker {
        get {
            return DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker;
        }
    }

    private DeadnautAgentGameModel mvp;
    private StatTracker.EndGameData endData;
    /// <summary>
    /// Built on first read and reused afterwards, so the status block reflects the stats at that
    /// first read until ClearEndGameData is called.
    /// </summary>
    private StatTracker.EndGameData endGameData {
        get {
            if (endData == null) {
                endData = new StatTracker.EndGameData(statTracker, true);
            }
            return endData;
        }
    }
    /// <summary>
    /// Clearing the cache makes the next read of endGameData rebuild the summary from the current
    /// stats.
    /// </summary>
    public void ClearEndGameData() {
        endData = null;
    }

    private KnowledgeManager knowledge {
        get {
            return DomainGameEntity.CurrentDomain.KnowledgeManager;
        }
    }

    public override void InitialiseDataDelegates()
    {
        CreateDataDelegate("finalLogAndOverallStats", () => {
            var text1 = Clean(endGameData.GetStatusTextAsBlock());

            // Keeps missions whose key is complete or at level 4 and sorts them ascending by
            // level, so Last() is a highest-level one.
            var missionsCompleted = knowledge.Missions
                .Where(m => m.Key.IsComplete || m.Key.Level == 4)
                .OrderBy(m => m.Key.Level)
                .ToList();
            var text2 = "";
            if (missionsCompleted.Count > 0) {
                // The chosen mission's ship log is passed to SetKnown before its text is read.
                missionsCompleted.Last().Value.SetKnown(null, "ShipLog");
                text2 = Clean(missionsCompleted.Last().Value.ShipLog);
            }
            // When no mission qualifies or its log is empty, only the status block is returned,
            // with no separator line.
            if (!string.IsNullOrEmpty(text2)) {
                return text1 + "\n\n---------------------------\n\n" + text2;
            }
            return text1;
        });
        
        CreateDataDelegate("sentinelsHacked",           () => {
            var stat = statTracker.GetTotalSumOfStat(StatTracker.Stats.SENTINELS_CONVERTED);
            // Wording depends on the count: 0 gives "No Sentinels Hacked", 1 gives "1 Sentinel
            // Hacked", and 3 gives "3 Sentinels Hacked". The sibling delegates below use the same
            // pattern.
            if (stat == 0) return string.Format("No Sentinels Hacked", stat);
            if (stat == 1) return string.Format("{0} Sentinel Hacked", stat);
            return string.Format("{0} Sentinels Hacked", stat);
        });
        CreateDataDelegate("sentinelsDestroyed",        () => {
            var stat = statTracker.GetTotalSumOfStat(StatTracker.Stats.SENTINELS_DESTROYED);
            if (stat == 0) return string.Format("No Sentinels Destroyed", stat);
            if (stat == 1) return string.Format("{0} Sentinel Destroyed", stat);
            return string.Format("{0} Sentinels Destroyed", stat);
        });
        CreateDataDelegate("deadnautsKilled",           () => {
            var stat = statTracker.GetTotalSumOfStat(StatTracker.Stats.DEATHS);
            if (stat == 0) return string.Format("No Deadnauts Killed", stat);
            if (stat == 1) return string.Format("{0} Deadnaut Killed", stat);
            return string.Format("{0} Deadnauts Killed", stat);
        });
        CreateDataDelegate("deadnautsCloned",           () => {
            var stat = statTracker.GetTotalSumOfStat(StatTracker.Stats.CLONES);
            if (stat == 0) return string.Format("No Deadnauts Cloned", stat);
            if (stat == 1) return string.Format("{0} Deadnaut Cloned", stat);
            return string.Format("{0} Deadnauts Cloned", stat);
        });
        // The KN suffix uses a rich-text size tag, so the label reads correctly only where rich
        // text is rendered.
        CreateDataDelegate<string>("knowledgeEarned",     () => string.Format("Earned: {0}<size=1.3>KN</size>", knowledge.KnowledgeEarned));
        CreateDataDelegate<string>("knowledgeSpent",      () => string.Format("Spent: {0}<size=1.3>KN</size>", knowledge.KnowledgeSpent));

		CreateDataDelegate<string>("techDownloads",       () => string.Format("Tech Downloads: {0}", statTracker.GetTotalSumOfStat(StatTracker.Stats.TECH_DOWNLOADS)));
        CreateDataDelegate<string>("cluesFound",          () => string.Format("Clues investigated: {0}", statTracker.GetTotalSumOfStat(StatTracker.Stats.CLUES_FOUND)));

        CreateDataDelegate("tactialReport", () => {
            // Resets the shared builder; without this, text from the previous report would be left
            // at the front.
            sb.Length = 0;
            // The {1:0} and {2:0} formats round the damage totals to whole numbers.
            sb.AppendFormat("Your crew eliminated {0} threats, inflicting a total of {1:0} damage while receiving {2:0} damage.\n\n",
                statTracker.GetTotalSumOfStat(StatTracker.Stats.ENEMIES_KILLED),
                statTracker.GetTotalSumOfStat(StatTracker.Stats.DAMAGE_ON_ENEMY),
                statTracker.GetTotalSumOfStat(StatTracker.Stats.DAMAGE_RECEIVED)
            );
            sb.AppendFormat("Damage to structural integrity caused by assets across all missions was {0:0}.\n\n",
                statTracker.GetTotalSumOfStat(StatTracker.Stats.DAMAGE_ON_HULL)
            );
            sb.AppendFormat("{0} was the most proficient in combat. {1}, on the other hand, was often a liability.",
                statTracker.GetAgentWithMaxOfStat(StatTracker.Stats.DAMAGE_ON_ENEMY),
                statTracker.GetAgentWithMaxOfStat(StatTracker.Stats.DAMAGE_RECEIVED)
            );
            // Trim removes the trailing blank lines that the paragraph separators leave behind.
            return sb.ToString().Trim();
        });

        CreateDataDelegate("cyberReport", () => {
            // If no agent is returned, the credit clause is dropped and the sentence ends right
            // after "networks".
            var hacker = statTracker.GetAgentWithMaxOfStat(StatTracker.Stats.DOORS_HACKED, true);
            
            sb.Length = 0;
            sb.AppendFormat("A total of {0} doors were hacked via networks{1}. {2} firewalls helped prevent Watchers from interfering with your activities.\n\n",
                statTracker.GetTotalSumOfStat(StatTracker.Stats.DOORS_HACKED),
                hacker != null ? ", with " + hacker + " performing the lion's share of work" : "",
                statTracker.GetTotalSumOfStat(StatTracker.Stats.FIREWALLS_PLACED)
            );
            sb.AppendFormat("However, Watchers did cause {0} critical disruptions to your ship's data, video and audio signals.\n\n",
                statTracker.GetTotalSumOfStat(StatTracker.Stats.MAJOR_GLITCHES)
            );
            var pings = statTracker.GetTotalSumOfStat(StatTracker.Stats.SENSOR_PINGS);
            // Fewer than 10 pings selects the low-use sentence, and zero prints as "no". For
            // example, 4 gives "with 4 pings", and 12 gives the good-use sentence.
            if (pings < 10f)
            {
                sb.AppendFormat("It appears scanning wasn't a priority, with {0} pings used to reveal location and threat data.\n\n",
                    pings == 0f ? "no" : pings.ToString()
                );
            }
            else
            {    
                sb.AppendFormat("Your crew made good use of scanning equipment, pinging {0} times while aboard derelicts.",
                    pings
                );
            }
            return sb.ToString().Trim();
        });
        
        // mvp stays null until SetMVP finds an eligible agent, and in that case the fallback
        // sentence is returned.
        CreateDataDelegate("mvpNote", () => 
            mvp != null ? 
            string.Format("In recognition of {0} efforts, {1} has been granted permission to return to Earth. All previous records - criminal or otherwise - have been expunged.",
                mvp.HisHerIts().ToLower(),
                mvp.FullName
            )
            :
            "No one on your crew caught the eye of Earth. All will remain Deadnauts assigned to your command... for the time being."
        );
    }
    /// <summary>
    /// Trims surrounding whitespace and converts CRLF line endings to LF so the joined report uses
    /// a single line-break style.
    /// </summary>
    string Clean(string text)
    {
        text = text.Trim().Replace("\r\n", "\n");
        
        return text;
    }

    public void SetMVP()
    {
        // The candidate is the agent named for the highest DAMAGE_ON_ENEMY total. A matching agent
        // must be found by FullName in every sector, still alive and with zero Mutation, and the
        // first match is used when names repeat. An early return leaves any earlier mvp unchanged.
        var hero = statTracker.GetAgentWithMaxOfStat(StatTracker.Stats.DAMAGE_ON_ENEMY, true);
        if (hero == null) return;
        
        var agents = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().sectors
            .SelectMany(s => s.AllDeadnauts)
            .Where(x => x.FullName == hero && !x.IsDead && (x as DeadnautAgentGameModel).Mutation == 0f);
        
        if (!agents.Any()) return;
        mvp = agents.First() as DeadnautAgentGameModel;
    }

    /// <summary>
    /// Returns null with imageData set to zero when there is no MVP. If the resource fails to load,
    /// the result is null, but imageData keeps the values parsed from the portrait filename.
    /// </summary>
    public Texture2D GetMVPPortrait(out Vector4 imageData)
    {
        string resource;
        imageData = Vector4.zero;
        if (mvp == null) return null;
        
        CharacterGenerationGameState.ParsePortraitFilename(mvp.PortraitFileName, out resource, out imageData);
        Texture2D tex;
        if (UserResourcesManager.LoadResource<Texture2D>(resource, out tex)) {
            return tex;
        }
        
        return null;
    }
    
    /// <summary>
    /// Shared by tactialReport and cyberReport, each of which resets it before appending.
    /// </summary>
    private System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
}
