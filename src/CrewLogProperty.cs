/// <summary>
/// Applies to any template whose name contains "crew" in any letter case; FromTemplate stores the
/// template but leaves CrewLog unset.
/// </summary>
public class CrewLogProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }
    public CrewLog CrewLog { get; set; }

    public override bool FromTemplate(ComponentTemplate template)
    {
        if (template.name.ToLower().Contains("crew"))
        {
            this.template = template;
            return true;
        }
        return false;
    }

}
