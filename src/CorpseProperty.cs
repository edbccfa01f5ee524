/// <summary>
/// Marks a component as a corpse when the template's isCorpse flag is set, keeping that template;
/// FromTemplate leaves referenceAgent unset.
/// </summary>
public class CorpseProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }
    public AgentGameModel referenceAgent { get; set; }

    public override bool FromTemplate(ComponentTemplate template)
    {
        if (!template.isCorpse)
        {
            return false;
        }
        this.template = template;

        return true;
    }
}
