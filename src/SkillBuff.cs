/*
 * OnApply looks up the registered skill template matching the stored label and passes it to the
 * agent with the stored factor. OnRemove takes the change back through the flaw or relationship
 * removal path, chosen by FromFlaw.
 */
using System.Linq;


/// <summary>
/// A temporary change to a single skill.
/// </summary>
public class SkillBuff : BuffData
{
    private Skills affectedSkill;
    private float SkillMod;

    private bool FromFlaw;
    
    public SkillBuff(AgentGameModel agent, string description, int magnitude, float duration, Skills skill, float skillMod, bool fromFlaw)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;
        affectedSkill = skill;
        FromFlaw = fromFlaw;
        SkillMod = skillMod;
    }

    public override bool OnApply()
    {
        
        // First throws when no registered skill has the stored label, so the skill must be
        // registered before the buff is applied.
        Agent.ApplyRelationshipSkillBonusOrCurse(
            Singleton<RootTemplateManager>.Instance.backstory
                .RegisteredSkills.First(s=>s.label==affectedSkill), SkillMod);

        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        if (FromFlaw) {
            Agent.RemoveSkillBuffFromFlawEvent(affectedSkill);
        }
        else {
            Agent.RemoveSkillBuffFromRelEvent(affectedSkill);
        }
        
        return true;
    }
}
