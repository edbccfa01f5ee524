/// <summary>
/// Copies lurePower and always accepts the template, so every component built through
/// ComponentGameModel gets one, even with zero power.
/// </summary>
public class LureProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }
    public int lurePower { get; set; }

    public override bool FromTemplate(ComponentTemplate template)
    {
        lurePower = template.lurePower;

        return true;
    }
}
