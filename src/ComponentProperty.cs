/// <summary>
/// Base for component properties; by default FromTemplate declines every template.
/// </summary>
public abstract class ComponentProperty
{
    public virtual bool FromTemplate(ComponentTemplate template)
    {
        return false;
    }
}
