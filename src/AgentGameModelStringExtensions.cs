/*
 * Turns agents into third-person pronoun strings for generated text. Every method asks the
 * ChatterBox, reached through the RootTemplateManager singleton, for one pronoun type (subject,
 * possessive, possessive adjective, object or reflexive), always with the third person and the
 * singular group. Single-agent methods pass the agent's own gender. Sequence methods pass a gender
 * only when the sequence holds exactly one agent, and Genders.NONE otherwise.
 */
using System.Collections.Generic;
using System.Linq;

public static class AgentGameModelStringExtensions
{
    public static string HeSheIt(this AgentGameModel agent)
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.SUBJECT, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }
    /// <summary>
    /// POSSESSIVE is the standalone form. HisHerIts below asks for POSSESSIVE_ADJECTIVE, the form
    /// that comes before a noun.
    /// </summary>
    public static string HisHersIts(this AgentGameModel agent)
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.POSSESSIVE, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }
    public static string HisHerIts(this AgentGameModel agent)
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.POSSESSIVE_ADJECTIVE, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }
    public static string HimHerIt(this AgentGameModel agent)
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.OBJECT, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }
    public static string HimselfHerselfItself(this AgentGameModel agent)
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agent.gender, PronounTypes.REFLEXIVE, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);
    }

    public static string HeSheItThey<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        // Count() is evaluated twice, so a lazy query runs more than once. An empty sequence gives
        // 0, takes the NONE branch and never calls First(). Two or more agents also give NONE.
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.SUBJECT, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.SINGULAR);
    }
    public static string HisHersItsTheirs<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.POSSESSIVE, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.SINGULAR);
    }

    public static string HisHerItsTheir<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.POSSESSIVE_ADJECTIVE, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.SINGULAR);
    }

    public static string HimHerItThem<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.OBJECT, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.SINGULAR);
    }

    /// <summary>
    /// With exactly one agent, this makes the same lookup as calling HimselfHerselfItself on that
    /// agent.
    /// </summary>
    public static string HimselfHerselfItselfThemselves<T>(this IEnumerable<T> agents) where T : AgentGameModel
    {
        return RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(agents.Count() == 1 ? agents.First().gender : AgentTemplate.Genders.NONE, PronounTypes.REFLEXIVE, PronounPerspectives.THIRD_PERSON, agents.Count() == 1 ? PronounGroups.SINGULAR : PronounGroups.SINGULAR);
    }
}
